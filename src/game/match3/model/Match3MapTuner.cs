/*
 * Builds a match-3 map's starting state from its battle view in two passes. TuneMapFirstPass sets
 * the step or time limit and the victory and game-over conditions from the battle type, then picks
 * a game type from the tasks. It also sets per-cell flags and teleports, places triggers, and
 * places the elements that belong to the first pass. TuneMapSecondPass places every other element
 * over whatever its cell holds, keeps the record pointing at the replacement, applies later
 * effects, and returns the cells it filled. Both passes split elements with the same two lists, so
 * each element named in the view is placed by exactly one of them.
 */
namespace Assets.game.match3.model
{
    using System;
    using System.Collections.Generic;

    using assets.framework.core.repositories;

    using game.match3.model.elements;
    using game.match3.model.elements.behaviours.building;
    using game.models.tasks;
    using game.models.tasks.behaviours;
    using game.modelsView.pve_maps.zones.battles.cells;

    using UniLinq;

    public class Match3MapTuner
    {
        /// <summary>
        /// Element categories, read from the "category" string of the element's repository node,
        /// that are placed in the first pass.
        /// </summary>
        private readonly List<string> _firstElementsSet = new List<string>
            {
                "building", 
                "defence_building", 
                "boarding", 
                "fence", 
                "infects", 
                "empty",
                "spec_building"
            };

        /// <summary>
        /// Effect ids that pull an element into the first pass and are applied there.
        /// </summary>
        private readonly List<string> _firstEffectsSet = new List<string>
            {
                "root", 
                "stun", 
                "sleep", 
                "frozen"
            };

        public Match3MapTuner()
        {
        }

        public void TuneMapFirstPass(Match3Map map)
        {
            switch (map.BattleView.TypeOfBattle)
            {
                // GameValue sets both TimeLimit and Steps. The game ends only when TimeLimit
                // reaches zero or below, and steps are not checked.
                case "on_time":
                    {
                        map.TimeLimit = map.BattleView.GameValue;
                        map.Steps = map.BattleView.GameValue;
                        map.GameType = GameTypes.Time;
                        map.VictoryCondition = match3Map => match3Map.Tasks.All(task => task.IsComplete);
                        map.GameOverCondition = match3Map => match3Map.TimeLimit <= 0;
                        break;
                    }
                // PvP attaches task completion handlers, wins when any task is complete, and ends
                // when steps run out or all tasks are complete. GameType is not set in this
                // branch.
                case "pvp":
                    {
                        map.MapEvents.AttachToTaskEvents();
                        map.Steps = map.BattleView.GameValue;
                        map.VictoryCondition = match3Map => match3Map.Tasks.Any(task => task.IsComplete);
                        map.GameOverCondition = match3Map => match3Map.Steps <= 0 || match3Map.Tasks.All(task => task.IsComplete);
                        break;
                    }
                case "balloon":
                    {
                        map.Steps = map.BattleView.GameValue;
                        map.VictoryCondition = match3Map => match3Map.Tasks.All(task => task.IsComplete);
                        // Besides running out of steps or winning, the balloon game ends once no
                        // cell holds an "ice" trigger and no cell holds a "bonus_chest".
                        map.GameOverCondition = match3Map => match3Map.Steps <= 0 || map.VictoryCondition(map) ||
                                                    (!map.GetAllCells(cell => map.IsTrigger(cell, "ice")).Any() &&
                                                     !map.GetAllCells(cell => map.IsCompareId(cell, "bonus_chest")).Any());
                        break;
                    }
                default:
                    {
                        map.Steps = map.BattleView.GameValue;
                        map.VictoryCondition = match3Map => match3Map.Tasks.All(task => task.IsComplete);
                        // Meeting the victory condition ends the game only when NeedSpendMoves is
                        // false. Otherwise play continues until Steps is zero or below.
                        map.GameOverCondition = match3Map => match3Map.Steps <= 0 || (!map.BattleView.NeedSpendMoves && map.VictoryCondition(map));
                        break;
                    }
            }

            // These checks run in sequence and each may overwrite GameType. A map with both a
            // dropdown task and a bonus_chest task therefore ends up as FindChest.
            var anExist = map.TasksExist("dropdown");
            if (anExist.Count > 0)
            {
                map.GameType = GameTypes.DropDown;
            }

            var boardingTasks = map.TasksExist("boarding");
            if (boardingTasks.Count > 0)
            {
                map.GameType = GameTypes.Boarding;
                // One boarding element is created per unit of the first boarding task's Value. For
                // example, Value 3 adds three elements to BoardingElements, and other boarding
                // tasks are ignored.
                for (int i = 0; i < boardingTasks[0].Value; i++)
                {
                    map.BoardingElements.Add(ElementBase.CreateElementBase(
                        "boarding",
                        map.Match3Repository.GetNode("elements/boarding", '/'),
                        new RawNode(),
                        map));
                }
            }
            foreach (var task in map.Tasks)
            {
                var tmpTask = task as ElementTask;
                if (tmpTask != null && tmpTask.ElementId == "bonus_chest")
                {
                    map.GameType = GameTypes.FindChest;
                    break;
                }
            }

            // View cells are keyed by the index as a string, from "0" up to Width*Height-1. Keys
            // missing from the view are skipped.
            for (int i = 0; i < Match3Map.Width * Match3Map.Height; i++)
            {
                var k = i.ToString();
                if (!map.BattleView.MapCells.Exist(k))
                {
                    continue;
                }
                var cv = map.BattleView.MapCells[k];

                if (cv.IsCreater)
                {
                    map[k].IsCreator = true;
                }

                if (cv.IsDropdown)
                {
                    map[k].IsDropdown = true;
                }

                // A TeleportOut of -1 means no teleport. Otherwise the current cell is linked as
                // the entry to the cell at that index.
                if (cv.TeleportOut != -1)
                {
                    map[k].SetAsTeleportIn(map[cv.TeleportOut]);
                }

                // Triggers are always placed in the first pass, with the final argument false.
                if (this.NotEmpty(cv.Trigger))
                {
                    map[k].SetTaskElement(cv.Trigger, map.Match3Repository.GetNode("elements/" + cv.Trigger, '/'), map, false);
                }

                if (this.NotEmpty(cv.Element))
                {
                    var jn = map.Match3Repository.GetNode("elements/" + cv.Element, '/');
                    // An element goes into this pass if its category is listed, or if it carries a
                    // listed effect, whatever its category.
                    if (this._firstElementsSet.Contains(jn.GetString("category", string.Empty)) ||
                        (this.NotEmpty(cv.Effect) && this._firstEffectsSet.Contains(cv.Effect)))
                    {
                        // Masking is turned off only for "emptycell" and "blocked_cell".
                        var needMasking = !(cv.Element == "emptycell" || cv.Element == "blocked_cell");

                        RawNode value = null;
                        // Only lined, bomb and shifting element types receive the cell's Params,
                        // and every other type gets null.
                        switch (jn.GetString("type", string.Empty))
                        {
                            case "lined":
                            case "bomb":
                            case "shifting":
                                {
                                    value = cv.Params;
                                    break;
                                }
                        }

                        var element = map[k].SetElement(cv.Element, jn, value, map, needMasking);

                        element.IsPvpBuildingTask = cv.IsPvpBuildingTask;
                        element.IsNew = false;

                        // In PvP and replay battles, an infects building starts with one extra Hp.
                        if (map.BattleType == GameTypes.PvpBattle || map.BattleType == GameTypes.ReplayBattle)
                        {
                            if (map.IsTypeOf(map[k], "infects"))
                            {
                                var tmpEl = (BuildingElementBase) element;
                                tmpEl.SetHp(tmpEl.Hp + 1);
                            }
                        }

                        if (this.NotEmpty(cv.Effect) && this._firstEffectsSet.Contains(cv.Effect))
                        {
                            element.SetEffect(cv.Effect, map.Match3Repository.GetNode("effects/" + cv.Effect, '/'), null, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The element check here is the exact negation of the first pass's. An element is placed
        /// here only if its category is unlisted and its effect is empty or unlisted.
        /// </summary>
        public List<Match3Cell> TuneMapSecondPass(Match3Map map)
        {
            var upCells = new List<Match3Cell>();
            for (int i = 0; i < Match3Map.Width * Match3Map.Height; i++)
            {
                var k = i.ToString();
                if (!map.BattleView.MapCells.Exist(k))
                {
                    continue;
                }
                var cv = map.BattleView.MapCells[k];

                if (this.NotEmpty(cv.Element))
                {
                    var jn = map.Match3Repository.GetNode("elements/" + cv.Element, '/');
                    if (!this._firstElementsSet.Contains(jn.GetString("category", string.Empty)))
                    {
                        if (!this.NotEmpty(cv.Effect) || !this._firstEffectsSet.Contains(cv.Effect))
                        {
                            // Holds the UniqueId of the element being replaced, so record entries
                            // can be moved to the new element. -1 means the cell was empty.
                            int uniqueId = -1;
                            if (!map[k].IsEmpty)
                            {
                                uniqueId = map[k].Element.UniqueId;
                            }

                            RawNode value = null;
                            switch (jn.GetString("type", string.Empty))
                            {
                                case "lined":
                                case "bomb":
                                case "shifting":
                                    {
                                        value = cv.Params;
                                        break;
                                    }
                            }
                            var element = map[k].SetElement(cv.Element, jn, value, map, false);
                            element.IsNew = false;

                            if (uniqueId != -1)
                            {
                                map.ChangeElementInRecord(uniqueId, element);
                            }

                            // By this point the effect is empty or unlisted, so this applies any
                            // non-empty effect from the view.
                            if (this.NotEmpty(cv.Effect) && !this._firstEffectsSet.Contains(cv.Effect))
                            {
                                element.SetEffect(cv.Effect, map.Match3Repository.GetNode("effects/" + cv.Effect, '/'), null, true);
                            }

                            // Every cell that received an element in this pass is returned to the
                            // caller.
                            upCells.Add(map[k]);
                        }
                    }
                }
                else if (this.NotEmpty(cv.Effect) && !this._firstEffectsSet.Contains(cv.Effect))
                {
                    // When the view names no element but a later effect, the effect goes onto the
                    // cell's existing element, only if the cell has one and it has no effect yet.
                    if (!map[k].IsEmpty && !map.IsHasEffect(map[k]))
                    {
                        map[k].Element.SetEffect(cv.Effect, map.Match3Repository.GetNode("effects/" + cv.Effect, '/'), null, true);
                    }
                }
            }

            return upCells;
        }

        /// <summary>
        /// True when the string is neither null nor empty.
        /// </summary>
        private bool NotEmpty(string str)
        {
            return !string.IsNullOrEmpty(str);
        }
    }
}
