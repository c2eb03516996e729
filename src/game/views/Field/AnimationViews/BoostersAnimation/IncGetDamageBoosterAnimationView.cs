/*
 * Shows a booster icon over the targeted element that fades in when played and fades out when
 * stopped. Init checks the targets with CheckActivate, attaches the view to the element as an
 * effect and registers it in the field's booster map; otherwise it stops. Fade runs AnimateAlpha
 * as the only alpha coroutine, and a finished fade-out destroys the view.
 */
using System.Collections;
using Assets.game.match3.model;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using Assets.game.views.Field.ElementControllers;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class IncGetDamageBoosterAnimationView : BoosterAnimationView
    {
        
        public SpriteRenderer Icon;

        private SpriteRenderer[] _renderers;

        private float _alpha;

        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            if (_targetCells.Count > 0)
            {
                if (_booster.CheckActivate(_targetCells))
                {
                    Icon.sprite = _stateManager.Display.GetSpriteFromSpriteAtlas(_boosterView.Icon + "_sprite");
                    Match3Cell cell = _fieldView.Model[_targetCells[0]];
                    UpdatePosition(cell.Element, cell.Element.Cell.Id);
                    ElementView element = _fieldView.Elements[cell.Element];
                    element.AddEffect(this);
                    // The first view registered for this booster stays in the map, and later ones
                    // are not stored.
                    if (!_fieldView.Boosters.ContainsKey(_booster))
                    {
                        _fieldView.Boosters[_booster] = this;
                    }
                }
                else
                {
                    Stop();
                }
            }
            else
            {
                Stop();
            }

            // The renderers include inactive children and start fully transparent, so the icon
            // stays invisible until Animate fades it in.
            _renderers = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
            _alpha = 0;
            SetAlpha();
        }

        public void UpdatePosition(match3.model.elements.ElementBase element, int cellId)
        {
            // The offset is 140 units per unit of the element's Center, lowered by 20; a Center of
            // (0.5, 0.5) gives (70, 50).
            Vector3 offset = new Vector3(
                140f * element.Center[0],
                140f * element.Center[1] - 20
            );

            transform.localPosition = ElementView.TransformIndexToPosition(cellId) + offset;
        }

        private void SetAlpha()
        {
            foreach (var renderer1 in _renderers)
            {
                Color color = renderer1.color;
                color.a = _alpha;
                renderer1.color = color;
            }
        }

        private IEnumerator AnimateAlpha(bool isUp, bool destroy = true)
        {
            yield return new WaitForSeconds(0.3f);

            // At 2 alpha units per second, a full fade takes about 0.5 s after the 0.3 s delay.
            // The loop condition groups as (isUp && _alpha < 1) || (!isUp && _alpha > 0), and
            // clamping keeps alpha within 0 to 1.
            float delta = 2f;
            if (!isUp)
                delta *= -1;
            while (isUp && _alpha < 1f || (!isUp && _alpha > 0f))
            {
                _alpha += delta*Time.deltaTime;
                if (_alpha > 1f)
                    _alpha = 1f;
                if (_alpha < 0f)
                    _alpha = 0f;
                SetAlpha();
                yield return new WaitForEndOfFrame();
            }

            // The view is destroyed only after a fade-out that reached 0 with destroy set.
            if (!isUp)
            {
                if (_alpha == 0f)
                {
                    if (destroy)
                        DoDestroy();
                }
            }
        }

        public void Fade(bool isUp, bool destroy = true)
        {
            // StopAllCoroutines cancels any fade in progress, and any other coroutine on this
            // component, before the new one starts.
            StopAllCoroutines();
            StartCoroutine(AnimateAlpha(isUp, destroy));
        }

        protected override IEnumerator Animate()
        {
	        _animator.SetTrigger("Start");
            OnFinishing();
            PlaySound();
            Fade(true);
            yield break;
        }

        protected override void OnStopped()
        {
            Fade(false);
        }
    }
}
