/*
 * Draws chain lightning from a shifting bonus element to each of its targets. Init casts the model
 * to Shifting and builds one node per target that still has a view, with delays 0, P, 2P and so
 * on, where P is DamagePeriod. Animate loads the "fx_thunderbolt_node" prefab and places one copy
 * per node under NodePlace, starting at the source element. Each copy is scaled and rotated to
 * span to its target and plays after its delay. Animate then waits for the whole chain and stops,
 * and OnStopped destroys the view.
 */
namespace Assets.game.views.Field.AnimationViews.ElementsAnimation
{
    using Assets.AssetLib;
    using Assets.game.match3.model.elements;
    using Assets.game.match3.model.elements.behaviours.bonus;
    using Assets.game.stateManager;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class ThunderboltAnimationView : ElementAnimationView
    {
        /// <summary>
        /// One lightning segment: the source view, the target view and its start delay.
        /// </summary>
        private struct ThunderboltNode
        {
            public ElementView FromView;
            public ElementView ToView;
            public float Delay;
        }

        private Shifting _shifting;
        /// <summary>
        /// Filled by SetNodes during Init and read by Animate.
        /// </summary>
        private readonly List<ThunderboltNode> _chainTargets = new List<ThunderboltNode>();

        public GameObject NodePlace;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            _shifting = _model as Shifting;
            SetNodes();
        }

        protected override IEnumerator Animate()
        {
            var tileDescription = _stateManager.Views.ContentsView["fx_thunderbolt_node"];
            var viewPrefab = AssetManager.LoadAsset(tileDescription.Prefab, tileDescription.Path, tileDescription.Extension, tileDescription.Source, typeof(GameObject), delegate { }) as GameObject;
            foreach (ThunderboltNode target in _chainTargets)
            {
                var fx = NGUITools.AddChild(NodePlace, viewPrefab).GetComponent<AnimationView>();
                fx.Init(_stateManager, new Dictionary<string, object>
                {
                    { "delay",target.Delay }
                });
                fx.transform.localPosition = target.FromView.transform.localPosition;
                // The vector runs from the target to the source; the base segment length is 195
                // units.
                Vector3 direction = target.FromView.transform.localPosition - target.ToView.transform.localPosition;
                float lengh = direction.magnitude / 195;
                float lenghToX = 1;
                if (lengh > 1)
                {
                    // Width grows more slowly than length: a length of 2 gives a width of 1.5, a
                    // length of 4 gives 2, and any length up to 1 keeps a width of 1.
                    lenghToX = lengh < 3 ? 1 + (lengh - 1) / 2 : 1 + (lengh - 1) / 3;
                }
                fx.transform.localScale = new Vector3(lenghToX, lengh, 1);
                float angle = Mathf.Rad2Deg * Mathf.Atan2(direction.y, direction.x);
                // For example, a target 390 units straight above the source gives direction (0,
                // -390), angle -90 and a rotation of 0, with length 2 along y.
                fx.transform.localRotation = Quaternion.Euler(0, 0, angle + 90);
                fx.Play();
            }

            // Counts every bonus target, including skipped ones; for example, 3 targets with
            // period 0.1 wait 0.7 s.
            yield return new WaitForSeconds((_shifting.BonusTargets.Count * _shifting.DamagePeriod) + 0.4f);

            Stop();
        }

        private void SetNodes()
        {
            var period = 0f;// damage animation cd
            foreach (ElementBase element in _shifting.BonusTargets)
            {
                // Targets with no view are skipped and do not use up a delay step.
                if (!_fieldView.Elements.ContainsKey(element))
                    continue;

                _chainTargets.Add(new ThunderboltNode
                {
                    FromView = _elementView,
                    ToView = _fieldView.Elements[element],
                    Delay = period
                });

                period += _shifting.DamagePeriod;
            }
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
