/*
 * Attaches an effect animation to an element and plays its in, out and default sounds from the
 * Match3 effects table entry named by Effect. Init places the effect at the element's position,
 * shifted 140 units per model Center[0] and by Offset. It records each child renderer's original
 * sortingOrder and lifts it according to the element's row. While playing, Update follows the
 * element when IsUpdatePosition is set and re-sorts whenever the row changes. Animate plays
 * "Effect_In", or "Effect_Default" when the "immediately" parameter is set, and OnStopped fires
 * the "EffectOut" trigger.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.modelsView.match3;
using Assets.game.match3.model;
using Assets.game.modelsView;
using Assets.game.modelsView.match3.effects;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    public class EffectAnimationView : ElementAnimationView
    {
        public UnityEngine.Vector3 Offset = new UnityEngine.Vector3(0, -20);
        public string Effect = "root";
        /// <summary>
        /// When false, the effect stays where Init placed it, but its sort order still follows the
        /// element's row.
        /// </summary>
        public bool IsUpdatePosition = false;

        protected float PrevY;
        protected UnityEngine.Vector3 OffsetCenter;
        protected int _offsetLayer;

        /// <summary>
        /// Original sortingOrder of each renderer, used as the base for every recomputation so
        /// shifts do not pile up.
        /// </summary>
        protected Dictionary<Renderer, int> Renderers = new Dictionary<Renderer, int>();
        private bool _isImmediately;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _isImmediately = GetParam<bool>("immediately");
            // Horizontal shift of 140 units per Center[0]; for example, Center[0] of 1 gives 140.
            OffsetCenter = new UnityEngine.Vector3(140*_model.Center[0], 0f);
            transform.localPosition = _elementView.transform.localPosition + OffsetCenter + Offset;
            PrevY = ElementView.GetRowPosition(_elementView.transform.localPosition);
            _offsetLayer = 2550;

            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            foreach (var r in renderers)
            {
                Renderers[r] = r.sortingOrder;
            }

            foreach (var r in Renderers)
            {
                // The order is the truncated SpriteOffset*row term, plus the original order, plus
                // 50, plus 2550. With a row term of 400 and an original order of 3, that gives
                // 3003.
                r.Key.sortingOrder = (int)(ElementView.SpriteOffset * PrevY) + r.Value + 50 + _offsetLayer;
            }
        }

        protected override IEnumerator Animate()
        {
            if (_animator != null)
            {
                if (_isImmediately)
                {
                    _animator.Play("Effect_Default");
                }
                else
                {
                    EffectView viewEffect = _stateManager.Views.Match3View.EffectsView[Effect];
                    // The in-sound plays only when EffectInSoundFx has an entry for this effect
                    // name; a non-string value becomes null through "as" and is skipped as well.
                    string soundName = viewEffect.EffectInSoundFx.ContainsKey(Effect) ? viewEffect.EffectInSoundFx[Effect] as string : string.Empty;
                    if (!string.IsNullOrEmpty(soundName))
                    {
                        _stateManager.SoundManager.PlayFxSound(soundName, Components.ChannelType.Center);
                    }

                    _animator.Play("Effect_In");
                }

                
            }
           

            yield break; 
        }
        protected override void OnStopped()
        {
            base.OnStopped();
            if (_animator != null)
            {
                if (IsPlaySound)
                {
                    EffectView viewEffect = _stateManager.Views.Match3View.EffectsView[Effect];
                    if (!string.IsNullOrEmpty(viewEffect.EffectOutSoundFx))
                    {
                        _stateManager.SoundManager.PlayFxSound(viewEffect.EffectOutSoundFx, Components.ChannelType.Center);
                    }
                }

                // A trigger is set rather than a state played directly, so the animator controller
                // decides when the out transition runs.
                _animator.SetTrigger("EffectOut");
            }
        }

        public void PlayDefaultSound()
        {
            if (!IsPlaySound)
            {
                return;
            }

            EffectView viewEffect = _stateManager.Views.Match3View.EffectsView[Effect];

            if (!string.IsNullOrEmpty(viewEffect.EffectDefaultSoundFx))
            {
                _stateManager.SoundManager.PlayFxSound(viewEffect.EffectDefaultSoundFx, Components.ChannelType.Center);
            }
        }

        private void Update()
        {
            // Repositioning and re-sorting happen only while the animation plays and the element
            // view is still set.
            if (!IsPlaying || _elementView == null)
                return;

            if (IsUpdatePosition)
                transform.localPosition = _elementView.transform.localPosition + OffsetCenter + Offset;

            float rowPosition = ElementView.GetRowPosition(_elementView.transform.localPosition);
            // Re-sorting happens only when the row value changes, and PrevY is kept so the next
            // frame compares against it.
            if (rowPosition != PrevY)
            {
                foreach (var r in Renderers)
                    r.Key.sortingOrder = (int)(ElementView.SpriteOffset * rowPosition) + r.Value + 50 + _offsetLayer;
                PrevY = rowPosition;
            }
        }
    }
}
