/*
 * Spawns one effect on each cell that the booster marks for its first target, loading the prefab
 * named by GetFxName from the content registry; subclasses change only that name. The view stops
 * once every spawned effect has reported OnFinished, and OnStopped destroys it.
 */
using System.Collections.Generic;
using Assets.game.modelsView.content;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class ClearStunAnimationView : BoosterAnimationView
    {

        private int _counter;

        private List<match3.model.Match3Cell> _cells;

        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            string effectName = GetFxName();
            // An empty name skips loading and spawning entirely, which leaves _cells null and
            // nothing to count.
            if (string.IsNullOrEmpty(effectName))
                return;
            ContentView tileDescription = _stateManager.Views.ContentsView[effectName];
            Object particlePref = Assets.AssetLib.AssetManager.LoadAsset(tileDescription.Prefab,
                tileDescription.Path, tileDescription.Extension, tileDescription.Source,
                typeof(GameObject), (Object obj) => { });
            _cells = _booster.GetCellsForView(_targetCells[0]);

            foreach (match3.model.Match3Cell cell in _cells)
            {
                GameObject particlePrefab = particlePref as GameObject;
                AnimationView view =
                    NGUITools.AddChild(_fieldView.ElementsRoot, particlePrefab).GetComponent<AnimationView>();
                view.Init(_stateManager, new Dictionary<string, object> { { "field_view", _fieldView } });
                // Each effect is placed at the current local position of the element view for that
                // cell id.
                view.transform.localPosition = _fieldView[cell.Id].transform.localPosition;
                view.Play();
                view.OnFinished += (AnimationView sender) => OnFinishedAnimation();
            }

        }

        protected virtual string GetFxName()
        {
            return "fx_item_clear_stun";
        }

        private void OnFinishedAnimation()
        {
            _counter++;
            // Stop runs exactly when the last of the _cells.Count effects finishes, for example on
            // the third OnFinished with 3 cells, and the equality test fires it only once.
            if (_counter == _cells.Count)
            {
                Stop();
            }
        }

        protected override void OnStopped()
        {
            DoDestroy();
        }

    }
}
