/*
 * Plays a particle effect set just below an element and sorted by the element's row. Init places
 * the view at the cell's position plus an offset, sets up each particle layer and raises the
 * sorting order of every renderer. Animate plays the main particle until it stops, then stops the
 * view; OnStopped destroys it.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.game.Components;
    using Assets.game.stateManager;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class ParticlesElementAnimationView : ElementAnimationView
    {
        public ParticleSystem Particle;
        public List<ParticleSystemLayer> ParticleLayer = new List<ParticleSystemLayer>();

        /// <summary>
        /// Maps each renderer to the sorting order it had when recorded, so the row offset is added
        /// to that base value.
        /// </summary>
        protected Dictionary<Renderer, int> Renderers = new Dictionary<Renderer, int>();

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            // The horizontal offset is 140 per Center unit, and the vertical offset is a fixed 68
            // units down.
            Vector3 offsetPos = new Vector3(140 * _model.Center[0], -68f, 0);
            Vector3 pos = ElementView.TransformIndexToPosition(_model.Cell.Id) + offsetPos;
            transform.localPosition = pos;

            foreach (ParticleSystemLayer p in ParticleLayer)
            {
                p.Init();
            }

            float row = ElementView.GetRowPosition(pos);

            var renderers = GetComponentsInChildren<Renderer>(true);
            // 51 × 50 = 2550 extra orders, added on top of the row offset.
            const int additionalLayer = 51 * 50;

            foreach (Renderer o in renderers)
            {
                Renderers[o] = o.sortingOrder;
            }

            foreach (var o in Renderers)
            {
                // For example, if SpriteOffset × row is 300.7 and the original order is 5, the
                // cast truncates to 300 and the order becomes 300 + 5 + 2550 = 2855.
                o.Key.sortingOrder = (int)(ElementView.SpriteOffset * row) + o.Value + additionalLayer;
            }
        }

        protected override IEnumerator Animate()
        {
            Particle.gameObject.SetActive(true);
            Particle.Play();
            while (Particle.isPlaying)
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
    }
}
