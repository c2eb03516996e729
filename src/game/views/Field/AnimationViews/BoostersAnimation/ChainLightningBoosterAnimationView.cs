/*
 * Draws a chain of lightning bolts between the element views on the booster's cells. Init turns
 * the cell list into ThunderboltNode links, each from the previous distinct view to the next, with
 * each delay 0.1 s later than the one before. Animate first plays a pooled point-damage effect on
 * the targets and hands it back to the pool when it asks to be destroyed. It then spawns one
 * stretched and rotated bolt per link, calls OnFinishing once the last delay has passed, and stops
 * 1 s later.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.AssetLib;
using Assets.game.modelsView.content;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using Assets.game.views.Field.ElementsViews;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class ChainLightningBoosterAnimationView : BoosterAnimationView
    {
        #region ThunderboltNode

        struct ThunderboltNode
        {
            public ElementView FromView;
            public ElementView ToView;
            public float Delay;
        }

        #endregion

        private readonly List<ThunderboltNode> _chainTargets = new List<ThunderboltNode>();

        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            var cells = _booster.GetCellsForView(_targetCells[0]);
            float delay = 0f;
            // The chain starts at the first cell's view, and consecutive cells that share one
            // element view are skipped. For example, views A, A, B, C give the links A→B at 0 s
            // and B→C at 0.1 s.
            var lastView = _fieldView.Elements[cells[0].Element];
            foreach (var cell in cells)
            {
                if (_fieldView.Elements.ContainsKey(cell.Element))
                {
                    var elementView = _fieldView.Elements[cell.Element];
                    if (lastView == elementView)
                        continue;
                    _chainTargets.Add(new ThunderboltNode()
                    {
                        Delay = delay,
                        FromView = lastView,
                        ToView = elementView,
                    });
                    lastView = elementView;
                    delay += 0.1f;
                }
            }
        }

        protected override IEnumerator Animate()
        {
            var fx = _fieldView.Pool.AddChild(_fieldView.ElementsRoot, "fx_point_damage").GetComponent<AnimationView>();
            fx.Init(_stateManager, new Dictionary<string, object> { { "field_view", _fieldView }, { "target_cells", _targetCells } });
            fx.OnCallDestroy += DamageOnFinished;
            fx.Play();

            yield return new WaitForSeconds(0.15f);
            ContentView tileDescription = _stateManager.Views.ContentsView["fx_thunderbolt_node"];
            var viewPrefab = AssetManager.LoadAsset(
                tileDescription.Prefab,
                tileDescription.Path,
                tileDescription.Extension,
                tileDescription.Source,
                typeof(GameObject), (Object obj) => { }) as GameObject;

            foreach (var target in _chainTargets)
            {
                fx = NGUITools.AddChild(_fieldView.ElementsRoot, viewPrefab).GetComponent<AnimationView>();
                fx.Init(_stateManager, new Dictionary<string, object> { { "delay", target.Delay } });
                fx.transform.localPosition = target.FromView.transform.localPosition;
                var direction = target.FromView.transform.localPosition - target.ToView.transform.localPosition;
                // Length is counted in units of 195, and the width grows more slowly than the
                // length. A length of 1 or less keeps width 1, a length of 2 gives 1.5, and a
                // length of 4 gives 1+3/3 = 2. So a 390-unit gap gives scale (3, 2, 1) and a
                // 780-unit gap gives (4, 4, 1).
                var lengh = direction.magnitude / 195;
                float lenghToX = lengh <= 1 ? 1 : (lengh < 3 ? (1 + (lengh - 1) / 2) : (1 + (lengh - 1) / 3));
                fx.transform.localScale = new Vector3(lenghToX * 2f, lengh, 1f);
                // direction points from ToView back to FromView, so a target straight to the right
                // gives atan2 = 180° and a rotation of 270°.
                var angle = 180 / Mathf.PI * Mathf.Atan2(direction.y, direction.x);
                fx.transform.localRotation = Quaternion.Euler(0f, 0f, angle + 90);
                fx.Play();
            }

            PlaySound();
            // A wait of count × 0.1 s covers the last link's delay plus 0.1 s; for example, 3
            // links with delays 0, 0.1 and 0.2 wait 0.3 s.
            yield return new WaitForSeconds(_chainTargets.Count * 0.1f);
            OnFinishing();
            yield return new WaitForSeconds(1f);

            Stop();
        }

        private void DamageOnFinished(AnimationView sender)
        {
            sender.OnCallDestroy -= DamageOnFinished;
            if (_fieldView != null)//бывает вслпывает и приводит crash
                _fieldView.Pool.MoveToPool(sender.gameObject);
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }
    }
}
