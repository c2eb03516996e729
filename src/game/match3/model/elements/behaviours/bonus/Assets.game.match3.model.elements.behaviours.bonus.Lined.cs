/*
 * Line bonus: on activation it clears a full row or column through its cell, hitting cells outward
 * from the centre with a delay that grows with distance. Process collects the line's cell ids for
 * chain bookkeeping and the use event, empties its own cell, then calls DamageLine. DamageLine
 * groups the line by distance and side and handles ordinary elements and buildings before bonuses.
 * Buildings on each side share a damage budget that shrinks after every successful hit.
 */
namespace Assets.game.match3.model.elements.behaviours.bonus
{
    using System;
    using System.Collections.Generic;

    using Assets.game.match3.model.elements.behaviours.building;
    using Assets.game.match3.model.events;
    using Assets.game.match3.model.events.modelParams;

    using assets.framework.core.models;
    using assets.framework.core.repositories;
    using assets.framework.models.users;

    using UnityEngine;

    public class Lined : BonusElementBase
    {
        #region Constructors

        #region Fields

        /// <summary>
        /// This amount is subtracted from a side's remaining damage after each building it damages.
        /// With Damage 3, buildings on one side get 3, 2 and 1, and a fourth gets nothing because
        /// zero damage is skipped.
        /// </summary>
        public int ReduceDamage = 1;

        #endregion

        private readonly List<ElementBase> _damageBuildings = new List<ElementBase>();

        public Lined(
            string id,
            RawNode rawNode,
            ElementEvent elementEvent,
            RawNode param,
            Match3Map map,
            Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            this.BaseRules[ActionType.Cooldown] = false;
            this.CurrentCategory = this._elementEvent.bUseLined;
            this.FriendId = param.GetString("friendId", string.Empty);
            this.Direction = param.GetString("direction", string.Empty);
            this.DirectionCreate = param.GetString("create_direction", string.Empty);
            this.ColorName = param.GetString("color", string.Empty);
            // Friend id "a" with direction "h" gives "element_a_h", or "element_a_h_evil" in a
            // replay battle.
            this.SpriteKey = string.Format("element_{0}_{1}" + (this.Map.BattleType != GameTypes.ReplayBattle ? string.Empty : "_evil"), this.FriendId, this.Direction);
            this.ActivateDuration = 0.5f;
            this.CreateDuration = 0.3f;
            this._damageBuildings.Clear();
        }

        #endregion

        #region Protected methods

        protected override void Process()
        {
            this._damageBuildings.Clear();

            if (!this.CanAction(ActionType.Destroy))
            {
                return;
            }

            if (this.CanAction(ActionType.Activate))
            {
                var cells = new List<int>();
                // Only "v" selects the column, and any other value collects the row. Each loop
                // takes one cell per line, and the bonus's own cell stays in the list.
                if (this.Direction == "v")
                {
                    foreach (var row in this.Map.Rows)
                    {
                        cells.Add(row[this.Cell.Col]);
                    }
                }
                else
                {
                    foreach (var col in this.Map.Cols)
                    {
                        cells.Add(col[this.Cell.Row]);
                    }
                }

                // This is the same chain bookkeeping as Bomb: cells are credited to the original
                // activator when there is one, otherwise to this cell.
                if (this.Cell.ActivatorCell != -1)
                {
                    this.Map[this.Cell.ActivatorCell].ActivatedCells.AddRange(cells);
                    foreach (var cell in cells)
                    {
                        this.Map[cell].ActivatorCell = this.Cell.ActivatorCell;
                    }
                }
                else
                {
                    this.Cell.ActivatedCells.AddRange(cells);
                    foreach (var cell in cells)
                    {
                        this.Map[cell].ActivatorCell = this.Cell.Id;
                    }
                }

                // The start time is read before the cell is cleared and becomes the base time for
                // every hit on the line.
                var startTime = this.StartTime;
                this.Event.Call(
                    this.CurrentCategory,
                    this,
                    new ElementTargetParams(this, ActionType.Activate, ActionType.Destroy, cells),
                    null);
                this.Cell.ClearElement(visually: false);
                this.Cell.ActivateTrigger();
                this.DamageLine(this.Cell, startTime, this.Direction);

            }
            else
            {
                this.Cell.ClearElement(visually: true);
            }
        }

        /// <summary>
        /// Ordinary elements and buildings along the whole line are handled before any bonus. Here
        /// only "h" means a row, and any other value walks the column.
        /// </summary>
        protected void DamageLine(Match3Cell cell, float startTime, string direction)
        {
            var targets = this.GetTargetCells(cell, direction);
            this.DamageNotBonusTargets(cell, targets, startTime);
            this.DamageBonuses(cell, targets, startTime);
        }

        /// <summary>
        /// The delay is the Euclidean distance in cells times 0.05 seconds, so a cell 4 columns
        /// away waits 0.2 s.
        /// </summary>
        private float GetDelay(Match3Cell targetCell, Match3Cell cell)
        {
            var target = new Vector2(targetCell.Col, targetCell.Row);
            var c = new Vector2(cell.Col, cell.Row);
            return (target - c).magnitude * 0.05f;
        }

        /// <summary>
        /// Cells are bucketed by integer distance in a SortedDictionary, so iteration runs from the
        /// centre outward. Within a bucket the key is true for a higher column (h) or higher row,
        /// and false otherwise. The centre cell sits at distance 0 under false.
        /// </summary>
        private SortedDictionary<int, Dictionary<bool, Match3Cell>> GetTargetCells(Match3Cell cell, string direction)
        {
            var targets = new SortedDictionary<int, Dictionary<bool, Match3Cell>>();
            var targetCells = direction == "h" ? this.Map.Rows[cell.Row] : this.Map.Cols[cell.Col];
            foreach (var targetCell in targetCells)
            {
                var tc = this.Map[targetCell];
                var tPos = new Vector2(tc.Col, tc.Row);
                var pos = new Vector2(cell.Col, cell.Row);
                var isRightOrTop = false;
                if (direction == "h")
                {
                    isRightOrTop = tc.Col > cell.Col;
                }
                else
                {
                    isRightOrTop = tc.Row > cell.Row;
                }

                var index = (int)(tPos - pos).magnitude;
                if (!targets.ContainsKey(index))
                {
                    targets[index] = new Dictionary<bool, Match3Cell>();
                }

                targets[index][isRightOrTop] = this.Map[targetCell];
            }

            return targets;
        }

        /// <summary>
        /// restDamage serves the true side, and restLeftDamage serves the false side, which
        /// includes the centre. A building is damaged at most once even if several line cells
        /// belong to it, and a side's budget shrinks only when DamageBuilding returns true. Bonus
        /// cells are skipped here, and every other cell is activated whether or not it was damaged.
        /// </summary>
        private void DamageNotBonusTargets(Match3Cell cell, SortedDictionary<int, Dictionary<bool, Match3Cell>> targets, float startTime)
        {
            var restDamage = this.Damage;
            var restLeftDamage = this.Damage;
            var damagedBuildings = new List<ElementBase>();
            foreach (var targetPair in targets)
            {
                foreach (var target in targetPair.Value)
                {
                    var targetCell = target.Value;
                    if (this.Map.IsBonus(targetCell))
                    {
                        continue;
                    }

                    var delay = this.GetDelay(targetCell, cell);

                    if (this.Map.IsAnyBuilding(targetCell))
                    {
                        var damage = !target.Key ? restLeftDamage : restDamage;
                        if (!damagedBuildings.Contains(targetCell.Element) && damage > 0)
                        {
                            // Damage is scaled by the element and map modifiers and lands 0.2 s
                            // plus the distance delay after startTime.
                            var result = BuildingElementBase.DamageBuilding(this.Map, targetCell.Id, damage * this.DamageModifier * this.Map.GlobalDamageModifer, startTime + 0.2f + delay);
                            if (result)
                            {
                                if (target.Key)
                                {
                                    restDamage -= this.ReduceDamage;
                                }
                                else
                                {
                                    restLeftDamage -= this.ReduceDamage;
                                }

                                damagedBuildings.Add(targetCell.Element);
                            }
                        }
                    }

                    this.ActivateTargetElement(targetCell, startTime, delay);
                }
            }
        }

        private void DamageBonuses(Match3Cell cell, SortedDictionary<int, Dictionary<bool, Match3Cell>> targets, float startTime)
        {
            foreach (var targetPair in targets)
            {
                foreach (var target in targetPair.Value)
                {
                    var targetCell = target.Value;
                    if (!this.Map.IsBonus(targetCell))
                    {
                        continue;
                    }

                    var delay = this.GetDelay(targetCell, cell);

                    this.ActivateTargetElement(targetCell, startTime, delay);
                }
            }
        }

        /// <summary>
        /// The start time is raised, never lowered, to at least time + 0.2 + delay, so time 1.0
        /// with delay 0.1 gives 1.3. The destroy duration becomes at least ActivateDuration - 0.2 -
        /// delay. An empty cell gets the same floor on its own start time and fires its trigger.
        /// </summary>
        private void ActivateTargetElement(Match3Cell targetCell, float time, float delay)
        {
            if (!targetCell.IsEmpty)
            {
                if (!this.Map.IsBonus(targetCell))
                {
                    targetCell.Element.AnimationTarget = null;
                }

                targetCell.Element.DestroyDuration = Math.Max(this.ActivateDuration - 0.2f - delay, targetCell.Element.DestroyDuration);
                targetCell.Element.DestroyDelay = 0f;
                if (targetCell.Element.StartTime < time + 0.2f + delay)
                {
                    targetCell.Element.StartTime = time + 0.2f + delay;
                }

                targetCell.ActivateElement();
            }
            else
            {
                if (targetCell.StartTime < time + 0.2f + delay)
                {
                    targetCell.StartTime = time + 0.2f + delay;
                }

                targetCell.ActivateTrigger();
            }
        }

        #endregion
    }
}
