/*
 * Sends a firefly particle effect from an element toward a point on a target cell. The dictionary
 * Init takes the cell from the model's animation target, uses index 0 and shows the particles at
 * once. The explicit Init takes the cell and the index, hides the particles and raises every
 * renderer's sorting order by index × 1000, so later copies draw above earlier ones. Animate
 * delays the start by 0.1 s per index and stops early if the model has left the field. Otherwise
 * it aims ParticleHeal, plays the particles until they die out, then stops. OnStopped destroys the
 * view.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.match3.model.elements;
    using Assets.game.stateManager;
    using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class FireflyItemAnimationView : ElementAnimationView
    {
        private int _index;
        private int _cellId;
        public ParticleSystem Particles;
        public ParticleFirefly ParticleHeal;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            transform.localPosition = this._elementView.transform.localPosition;
            Particles.gameObject.SetActive(true);

            _cellId = _model.AnimationTarget.TargetCell.Id;
            _index = 0;
        }

        public void Init(StateManager stateManager, FieldView fieldView, ElementView elementView, int index, int cellId, ElementBase targetElement)
        {
            base.Init(stateManager, new Dictionary<string, object>()
            {
                {"field_view", fieldView},
                {"element_view",elementView}
            });
            transform.localPosition = elementView.transform.localPosition;
            Particles.gameObject.SetActive(false);

            _cellId = cellId;
            _index = index;
            // The true flag also picks up inactive children, such as the hidden particle object.
            var renderers = GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                // For example, index 2 adds 2000 to each renderer's order.
                renderer.sortingOrder += index * 1000;
            }
        }

        protected override IEnumerator Animate()
        {
            if (_index != 0)
            {
                // For example, index 3 waits 0.3 s.
                yield return new WaitForSeconds(0.1f * _index);
            }

            // The element may have been removed during the delay, so the view ends without aiming
            // or playing.
            if (!_fieldView.Elements.ContainsKey(_model))
            {
                Stop();
                DoDestroy();
                yield break;
            }

            DamageAnimation();
            Particles.gameObject.SetActive(true);
            Particles.Play();
            // IsAlive(true) also checks child systems, so this polls once per fixed update until
            // every particle is gone.
            while (Particles.IsAlive(true) || Particles.isPlaying)
            {
                yield return new WaitForFixedUpdate();
            }
            Stop();
        }

        public void DamageAnimation()
        {
            // Center scaled by 140 gives a local offset in the cell, which TransformPoint turns
            // into a world point; for example Center (1, 0) gives (140, 0, 0).
            var vector = new Vector3(140 * _model.Center[0], 140 * _model.Center[1]);
            ParticleHeal.Aim = _fieldView[_cellId].transform.TransformPoint(vector);
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
