/*
 * Marks cells whose element still has an unfinished task while few steps remain. After each field
 * animation finishes and the map's Steps is below 6, it spawns an "fx_crosshair_task" child view
 * for every such cell. At the start of the next turn all those views are stopped and the lists
 * cleared. OnStopped destroys the view after detaching.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.game.match3.model;
using Assets.game.stateManager;
using UniLinq;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    public class TargetsTaskAnimationView : AnimationView
    {
        private FieldView _fieldView;
        private Match3Map _map;

        /// <summary>
        /// Holds the ids of the cells marked this turn, while _animations holds the crosshair views
        /// spawned for them; OnStartTurn empties both.
        /// </summary>
        private List<int> _targetCell = new List<int>();
        private List<AnimationView> _animations = new List<AnimationView>();

        public override void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            base.Init(stateManager, parameters);

            _fieldView = GetParam<FieldView>("field_view");
            _map = _fieldView.Model;
            _fieldView.OnFinishAnimation += OnTurn;
            _map.Event.Attach(_map.Match3MapEvent.startTurn, OnStartTurn, "TargetsTaskAnimationView -> Init");
        }

        private void OnTurn()
        {
            // With Steps below 6, such as 5, every non-empty cell is scanned; at 6 or more nothing
            // is marked.
            if (_map.Steps < 6)
            {
                var cells = _map.GetAllCells(_map.NotEmpty);
                foreach (var cell in cells)
                {
                    var tasks = _map.TasksExist(cell.Element);
                    // Only the first task returned for the element is checked for completion.
                    if (tasks.Count > 0 && !tasks[0].IsComplete)
                    {
                        _targetCell.Add(cell.Id);
                    }
                    
                }
                foreach (var cell in _targetCell)
                {
                    var view = _stateManager.Display.AddChild(gameObject, "fx_crosshair_task").GetComponent<AnimationView>();
                    _animations.Add(view);
                    view.Init(_stateManager, new Dictionary<string, object>
                    {
                        {"target_cell", cell}
                    });
                    view.Play();
                }
            }
        }

        private void OnStartTurn(CoreParams cp, IModelParams param)
        {
            _targetCell.Clear();
            foreach (var view in _animations)
            {
                view.Stop();
            }
            _animations.Clear();
        }

        protected override void OnStopped()
        {
            // Both the map event and the OnFinishAnimation subscription from Init are detached.
            _fieldView.OnFinishAnimation -= OnTurn;
            _map.Event.Detach(_map.Match3MapEvent.startTurn, OnStartTurn);
            
            DoDestroy();
        }
    }
}
