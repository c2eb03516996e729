/*
 * Launches a fireball particle from an element toward a target element, staggered by index. The
 * five-argument Init builds the parameter dictionary for the base Init, stores the index and
 * target, and lifts sort order by 1000 per index so later fireballs draw over earlier ones.
 * Animate waits 0.2 s per index, plays the fly sound, and aims ParticleFireball through
 * DamageAnimation. It stops once the particles are gone, and OnStopped then destroys the view.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.modelsView.match3.elements;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    public class FireballAnimationView : ElementAnimationView
    {
        public ParticleSystem Particles;
        public ParticleFireball ParticleFireball;

        private int _index;
        private ElementBase _targetModel;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            transform.localPosition = _elementView.transform.localPosition;
            Particles.gameObject.SetActive(false);
            // This overload assigns no target; only the five-argument Init sets _targetModel.
            _index = 0;
        }

        public void Init(StateManager stateManager, FieldView fieldView, ElementView elementView, int index, ElementBase targetModel)
        {
            // base.Init runs ElementAnimationView's Init, not this class's override, so the
            // position and particle setup are repeated below.
            base.Init(stateManager, new Dictionary<string, object>()
            {
                {"field_view", fieldView},
                {"element_view",elementView}
            });
            transform.localPosition = elementView.transform.localPosition;
            Particles.gameObject.SetActive(false);
            _index = index;
            _targetModel = targetModel;

            var childRenderers = GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in childRenderers)
                renderer.sortingOrder += index * 1000;
        }

        protected override IEnumerator Animate()
        {
            // Index 3, for example, waits 0.6 s; index 0 starts at once.
            if (_index != 0)
                yield return new WaitForSeconds(0.2f * _index);
            _stateManager.SoundManager.PlayFxSound("basic_fireball_fly", Components.ChannelType.Center);
            DamageAnimation();
            Particles.gameObject.SetActive(true);
            Particles.Play();
            // IsAlive(true) also counts child systems; together with isPlaying, the loop lasts
            // until emission has ended and every particle is gone.
            while (Particles.IsAlive(true) || Particles.isPlaying)
            {
                yield return new WaitForFixedUpdate();
            }
            Stop();
        }

        protected override void OnStopped()
        {
            base.OnStopped();
            DoDestroy();
        }

        public void DamageAnimation()
        {
            // Cell centre offset of 140 units per Center step on both axes; for example, Center
            // (1, 0) gives (140, 0).
            var posOffset = new Vector3(140*_targetModel.Center[0], 140 *_targetModel.Center[1]);
            // An existing target view contributes its current position; otherwise the position is
            // computed from the target's cell id.
            if (_fieldView.Elements.ContainsKey(_targetModel))
            {
                var targetView = _fieldView.Elements[_targetModel];
                posOffset += targetView.gameObject.transform.localPosition;
            }
            else
            {
                posOffset += ElementView.TransformIndexToPosition(_targetModel.Cell.Id);
            }

            // Aim is set in world space: the offset is converted from ElementsRoot's local space
            // into world space.
            ParticleFireball.Aim = _fieldView.ElementsRoot.transform.TransformPoint(posOffset);
        }
    }
}
