/*
 * Subscribes one listener to the map's event hub and turns element, bonus, building, trigger,
 * effect and cell events into score updates, task progress and entries in the map's record. The
 * constructor attaches the map-level handlers at once. Task completion handlers are attached
 * separately through AttachToTaskEvents, because they hang on each task's own event source.
 * Scoring goes through _map.SetElementScore and task progress through IncTask. Cell set and clear
 * handlers return early unless their params mark the change as visual. DetachEvent removes the
 * task handlers first and then the map handlers it lists.
 */
using Assets.game.match3.model.elements;
using assets.framework.core.collections;
using Assets.game.match3.model.elements.behaviours.building;

namespace Assets.game.match3.model
{
    using assets.framework.core.events;
    using Assets.game.match3.model.elements.behaviours.bonus;
    using Assets.game.match3.model.elements.behaviours.other;
    using Assets.game.match3.model.elements.behaviours.simple;
    using Assets.game.match3.model.elements.behaviours.trigger;
    using Assets.game.match3.model.events.modelParams;
    using Assets.game.models.tasks;
    using UniLinq;

    public class Match3MapEventListener
    {
        /// <summary>
        /// The map whose event hub, record, tasks, scoring and harvesting every handler works
        /// through.
        /// </summary>
        private readonly Match3Map _map;

        public Match3MapEventListener(Match3Map map)
        {
            _map = map;
            // Handlers go live as soon as the listener is constructed, so the map must already
            // expose its Event hub and Match3MapEvent tree.
            AttachEvents();
        }

        private void AttachEvents()
        {
            // Each Attach pairs an event key from the map's event tree with a handler, plus a
            // label string passed to the hub.
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.sUseSimple, OnUseSimple, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.bUseLined, OnUseLined, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.bUseBomb, OnUseBomb, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.bUseShifting, OnUseShifting, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.boosterUse, OnUseBooster, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.interact, OnInteract, "*Match3MapEventListener -> AttachEvents");
            // Four building events share one handler, which chooses between recording and scoring
            // from the element's Damage and Hp.
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.buUseBuilding, OnUseSpecialBuilding, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.buUseFortress, OnUseSpecialBuilding, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.buUseInfects, OnUseSpecialBuilding, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.buUseSpecialBuilding, OnUseSpecialBuilding, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.onPrepare, OnPrepare, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.oUseTimeInc, OnUseTimeInc, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.oUseDropdown, OnUseDropdown, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.oUseBonusChest, OnUseBonusChest, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.oUseElement, OnUseElement, "*Match3MapEventListener -> AttachEvents");

            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.tUseIceTrigger, OnUseIceTrigger, "*Match3MapEventListener -> AttachEvents");

            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.createEffectElement, OnCreateEffectElement, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.Element.destroyEffectElement, OnDestroyEffectElement, "*Match3MapEventListener -> AttachEvents");

            // Element changes (eSet/eClear) and trigger changes (tSet/tClear) on a cell have
            // separate handlers.
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.eSet, OnElementSet, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.eClear, OnElementClear, "*Match3MapEventListener -> AttachEvents");

            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.tSet, OnTriggerSet, "*Match3MapEventListener -> AttachEvents");
            _map.Event.Attach(_map.Match3MapEvent.Match3Cell.tClear, OnTriggerClear, "*Match3MapEventListener -> AttachEvents");
        }

        /// <summary>
        /// Match3MapTuner calls this for "pvp" battles. It subscribes only the tasks present in
        /// _map.Tasks at call time.
        /// </summary>
        public void AttachToTaskEvents()
        {
            foreach (var task in _map.Tasks)
            {
                task.Event.Attach(task.TaskEvent.completed, OnTaskCompleted, "Match3MapEventListener -> AttachEvents");
            }
        }

        /// <summary>
        /// Each completed task adds a "stars" action with value -1 to the game log, except in PvE
        /// battles where nothing is logged.
        /// </summary>
        private void OnTaskCompleted(CoreParams cparam, IModelParams mparam)
        {
            var task = cparam.stack.GetSelf<TaskModel>();

            if (_map.BattleType != GameTypes.PvEBattle)
            {
                _map.AddActionInGameLog("stars", new[] { -1 });
            }
        }

        /// <summary>
        /// Offers the element to every task, and each task whose Check accepts it adds count. One
        /// element can therefore advance several tasks: if two tasks accept a simple element, one
        /// call with the default count raises each by 1.
        /// </summary>
        public void IncTask(ElementBase element, int count = 1)
        {
            foreach (var task in _map.Tasks)
            {
                if (task.Check(element))
                {
                    task.Inc(count, element);
                }
            }
        }

        #region event handlers

        #region simple handlers

        /// <summary>
        /// The score is skipped when the element's cell is already harvested, but the element still
        /// counts toward tasks in both cases.
        /// </summary>
        private void OnUseSimple(CoreParams cparam, IModelParams mparam)
        {
            var simple = cparam.stack.GetSelf<Simple>();
            if (!simple.Cell.IsHarvested)
            {
                _map.SetElementScore("simple", simple, ActionType.Destroy);
            }
            IncTask(simple, 1);
        }

        #endregion

        #region bonus handlers

        /// <summary>
        /// Bonus handlers record the action params and score the element under a fixed key. They do
        /// not advance tasks.
        /// </summary>
        private void OnUseLined(CoreParams param, IModelParams mparam)
        {
            var element = param.stack.GetSelf<Lined>();
            _map.Record.RecordAction(mparam);
            _map.SetElementScore("lined", element, ActionType.Destroy);
        }

        private void OnUseBomb(CoreParams param, IModelParams mparam)
        {
            var element = param.stack.GetSelf<Bomb>();
            _map.Record.RecordAction(mparam);
            _map.SetElementScore("bomb", element, ActionType.Destroy);
        }

        private void OnUseShifting(CoreParams param, IModelParams mparam)
        {
            var element = param.stack.GetSelf<Shifting>();
            _map.Record.RecordAction(mparam);
            _map.SetElementScore("shifting", element, ActionType.Destroy);
        }

        #endregion

        private void OnInteract(CoreParams cp, IModelParams param)
        {
            _map.Record.RecordInteraction(param);
        }

        private void OnUseBooster(CoreParams cp, IModelParams param)
        {
            _map.Record.RecordBooster(param);
        }

        #region building handlers

        /// <summary>
        /// Scores a destroyed building under its own Id, then counts it toward tasks.
        /// OnUseSpecialBuilding is its only caller.
        /// </summary>
        private void TryIncBuildingsTask(ElementBase building)
        {
            _map.SetElementScore(building.Id, building, ActionType.Destroy);
            IncTask(building, 1);
        }

        /// <summary>
        /// A hit with positive Damage, or one that leaves Hp above zero, is only recorded. When
        /// Damage is zero or less and Hp is zero or less, the building is scored and counted
        /// instead, and that path records nothing. For example, Damage 0 with Hp 2 records the
        /// action; Damage 0 with Hp 0 scores the building and advances its tasks.
        /// </summary>
        private void OnUseSpecialBuilding(CoreParams param, IModelParams modelParams)
        {
            var element = param.stack.GetSelf<BuildingElementBase>();
            if (element.Damage > 0)
            {
                _map.Record.RecordAction(modelParams);
            }
            else
            {
                if (element.Hp > 0)
                {
                    _map.Record.RecordAction(modelParams);
                }
                else TryIncBuildingsTask(element);
            }
        }

        #endregion

        private void OnPrepare(CoreParams param, IModelParams mparam)
        {
            var element = param.stack.GetSelf<ElementBase>();
            // The record gets the prepared element with an empty second argument.
            _map.Record.RecordPreparing(element, string.Empty);
        }

        #region other handlers

        private void OnUseElement(CoreParams param, IModelParams mparam)
        {
            _map.Record.RecordAction(mparam);
        }

        /// <summary>
        /// The body is empty, so oUseTimeInc events change nothing here.
        /// </summary>
        private void OnUseTimeInc(CoreParams param, IModelParams mparam)
        {
        }

        /// <summary>
        /// Dropdown uses are both recorded and counted toward tasks.
        /// </summary>
        private void OnUseDropdown(CoreParams param, IModelParams mparam)
        {
            var element = param.stack.GetSelf<Dropdown>();
            _map.Record.RecordAction(mparam);

            IncTask(element, 1);
        }

        /// <summary>
        /// The chest is read as a BuildingElementBase. Positive Damage only records the action.
        /// With no Damage, the action is recorded and counted only when Hp is exactly 0, so Hp 1 or
        /// Hp -1 leads to nothing.
        /// </summary>
        private void OnUseBonusChest(CoreParams param, IModelParams modelParams)
        {
            var element = param.stack.GetSelf<BuildingElementBase>();
            if (element.Damage > 0)
            {
                _map.Record.RecordAction(modelParams);
            }
            else
            {
                if (element.Hp == 0)
                {
                    _map.Record.RecordAction(modelParams);
                    IncTask(element, 1);
                }
            }
        }

        #endregion

        #region trigger handlers

        /// <summary>
        /// Ice trigger uses are scored under "ice" and counted toward tasks, with no record entry.
        /// </summary>
        private void OnUseIceTrigger(CoreParams param, IModelParams mparam)
        {
            var trigger = param.stack.GetSelf<IceTrigger>();
            _map.SetElementScore("ice", trigger, ActionType.Destroy);
            IncTask(trigger, 1);
        }

        #endregion

        #region efiect element handlers

        private void OnElementSet(CoreParams param, IModelParams mparam)
        {
            // A direct cast, so any params type other than SetElementParams throws
            // InvalidCastException here.
            var tmp = (SetElementParams)mparam;
            if (!tmp.Visually)
            {
                return;
            }
            _map.Record.RecordElCreating(mparam);
            // Creating a visual "infects" element raises the first "infects" task by 1 through
            // IncValue directly, bypassing each task's Check.
            if (tmp.Element.Id == "infects" && _map.TasksExist("infects").Count > 0)
            {
                var taskModel = _map.TasksExist("infects")[0];
                if (taskModel != null) taskModel.IncValue(1);
            }
        }

        private void OnCreateEffectElement(CoreParams param, IModelParams mparam)
        {
            // The as-test drops params of other types silently, unlike the direct casts in the set
            // and clear handlers.
            if (mparam as ElementEffectParams != null)
            {
                _map.Record.RecordEffectCreating(mparam);
            }
        }

        private void OnDestroyEffectElement(CoreParams param, IModelParams mparam)
        {
            if (mparam as ElementEffectParams != null)
            {
                var tmp = mparam as ElementEffectParams;
                // The effect is scored under the effect's own Id against the element that carried
                // it, with ActionType.DestroyEffect, before the record entry is written.
                _map.SetElementScore(tmp.Effect.Id, tmp.Element, ActionType.DestroyEffect);
                _map.Record.RecordEffectDestroying(mparam);
            }
        }

        private void OnElementClear(CoreParams param, IModelParams mparam)
        {
            var tmp = (ClearElementParams)mparam;
            if (!tmp.Visually)
            {
                return;
            }
            // The cell that raised the clear comes from the event stack.
            var cell = param.stack.GetSelf<Match3Cell>();
            // cell.Element is read before HarvestElement runs, so crushed buildings are collected
            // from the element being cleared.
            if (cell.Element is BuildingElementBase)
            {
                _map.CrushedBuildings.Add(cell.Element.BaseElement);
            }
            
            _map.HarvestElement(cell.Element);
            // The harvest is recorded after the map has harvested the element.
            _map.Record.RecordElHarvesting(mparam);
        }

        #endregion

        #region trigger element handlers

        private void OnTriggerSet(CoreParams param, IModelParams mparam)
        {
            // Trigger set and clear handlers only write record entries, and only for visual
            // changes.
            var tmp = (SetElementParams)mparam;
            if (!tmp.Visually)
            {
                return;
            }
            _map.Record.RecordElCreating(mparam);
        }

        private void OnTriggerClear(CoreParams param, IModelParams mparam)
        {
            var tmp = (ClearElementParams)mparam;
            if (!tmp.Visually)
            {
                return;
            }
            _map.Record.RecordElHarvesting(mparam);
        }

        #endregion

        #endregion

        public void DetachEvent()
        {
            // Task handlers are detached first, with the same loop AttachToTaskEvents uses.
            DetachTaskEvents();
            // Detach matches on the same event key and handler that were attached.
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.sUseSimple, OnUseSimple);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.bUseLined, OnUseLined);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.bUseBomb, OnUseBomb);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.bUseShifting, OnUseShifting);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.buUseBuilding, OnUseSpecialBuilding);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.buUseFortress, OnUseSpecialBuilding);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.buUseInfects, OnUseSpecialBuilding);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.buUseSpecialBuilding, OnUseSpecialBuilding);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.onPrepare, OnPrepare);
            _map.Event.Detach(_map.Match3MapEvent.boosterUse, OnUseBooster);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.oUseTimeInc, OnUseTimeInc);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.oUseDropdown, OnUseDropdown);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.oUseBonusChest, OnUseBonusChest);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.oUseElement, OnUseElement);

            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.tUseIceTrigger, OnUseIceTrigger);

            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.createEffectElement, OnCreateEffectElement);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.Element.destroyEffectElement, OnDestroyEffectElement);

            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.eSet, OnElementSet);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.eClear, OnElementClear);

            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.tSet, OnTriggerSet);
            _map.Event.Detach(_map.Match3MapEvent.Match3Cell.tClear, OnTriggerClear);
        }

        public void DetachTaskEvents()
        {
            // This walks the current _map.Tasks, so it matches AttachToTaskEvents only if the task
            // list has not changed since then.
            foreach (var task in _map.Tasks)
            {
                task.Event.Detach(task.TaskEvent.completed, OnTaskCompleted);
            }
        }
    }
}
