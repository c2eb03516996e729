/*
 * Spawns a rain effect on each cell that the booster marks for its first target and counts their
 * OnFinished reports in _counter, stopping once all have arrived. OnStopped destroys the view.
 */
using System.Collections.Generic;
using Assets.game.modelsView.content;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class ExtinguisherAnimationView : BoosterAnimationView
    {
        private int _counter;

        private List<match3.model.Match3Cell> _cells;

        public override void Init(stateManager.StateManager stateManager, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            // The prefab is loaded once through its content registry entry and instantiated per
            // cell under the field's element root.
            ContentView tileDescription = _stateManager.Views.ContentsView["fx_rain"];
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
                // Each effect sits at the current local position of the element view for that cell
                // id.
                view.transform.localPosition = _fieldView[cell.Id].transform.localPosition;
                view.Play();
                view.OnFinished += (AnimationView sender) => OnFinishedAnimation();
            }

            // With zero cells no OnFinished report ever arrives, so Stop is called here.
            if (_cells.Count == 0)
            {
                Stop();
            }
        }

        private void OnFinishedAnimation()
        {
            // For example, with 4 cells Stop runs on the fourth finish, and the equality test
            // fires it only once.
            _counter++;
            // With no cells, Init calls Stop instead.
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
