/*
 * Plays a lightning effect on each cell the booster reports for the first target cell. The view
 * stops itself once every one of those effects has finished, and stopping destroys it. All the
 * setup happens in Init.
 */
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class SimpleAnimationView : BoosterAnimationView
    {
        /// <summary>
        /// Counts finished lightning effects and is compared with _cells.Count to know when all are
        /// done.
        /// </summary>
        private int _counter;
        private List<Match3Cell> _cells;

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);
            var viewDescription = _stateManager.Views.ContentsView["fx_lighting"];
            var viewPrefab = AssetLib.AssetManager.LoadAsset(viewDescription.Prefab, viewDescription.Path, viewDescription.Extension, viewDescription.Source, typeof(GameObject), delegate(Object sender) { }) as GameObject;
            _cells = _booster.GetCellsForView(_targetCells[0]);
            // Each effect is placed at the field view of its cell. With an empty cell list no
            // effect is created, so this counter never triggers Stop.
            _cells.ForEach(c =>
            {
                var view = NGUITools.AddChild(_fieldView.ElementsRoot, viewPrefab).GetComponent<AnimationView>();
                view.Init(_stateManager, new Dictionary<string, object> { { "field_view", _fieldView } });
                view.transform.localPosition = _fieldView[c.Id].transform.localPosition;
                view.OnFinished += sender => OnFinishedAnimation();
                view.Play();
            });
        }

        private void OnFinishedAnimation()
        {
            _counter++;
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
