/*
 * Plays the start of the increase-damage booster. Init looks up the booster's view data and
 * registers this view in the field's booster table unless that booster already has an entry.
 * Animate switches the music to a looping theme and keeps the track that was playing before in
 * _clip, so OnStopped can cross-fade back to it.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.match3.model.boosters;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class IncreaseDamageBoosterAnimationView : InitBoosterAnimationView
    {
        /// <summary>
        /// Holds the main clip captured in Animate; it stays null if Animate never ran, and then
        /// OnStopped leaves the music unchanged.
        /// </summary>
        private AudioClip _clip;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            var field = GetParam<FieldView>("field_view");
            var booster = GetParam<BoosterMatch3>("booster_match3");
            _boosterView = _stateManager.Views.Match3View.BoosterMatch3View[booster.Id];
            if (!field.Boosters.ContainsKey(booster))
            {
                field.Boosters[booster] = this;
            }
        }

        protected override IEnumerator Animate()
        {
            transform.localPosition = Vector3.zero;
            _animator.SetTrigger(StartTrigger);
            _clip = _stateManager.SoundManager.GetMainClipPlay();
            _stateManager.SoundManager.CrossFadePlaySound("totemrush_theme", LoopType.Simple, 0.5f);
            // OnFinishing is signalled after 0.5 s; the theme keeps looping until OnStopped swaps
            // the saved clip back in.
            yield return new WaitForSeconds(0.5f);
            OnFinishing();
        }

        protected override void OnStopped()
        {
            if (_clip != null)
            {
                _stateManager.SoundManager.CrossFadePlaySound(_clip, LoopType.CrossFade, 1f);
            }
            base.OnStopped();
        }
    }
}
