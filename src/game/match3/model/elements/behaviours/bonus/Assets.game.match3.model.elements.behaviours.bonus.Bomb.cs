/*
 * Bomb bonus behaviour: when Destroy and Activate are both allowed, it hits the ring of cells
 * around its own cell and damages each adjacent building once. It schedules every hit cell to
 * activate 0.6 seconds after the bomb's start time. Process queues target ids in the inherited
 * _targets list and records which cell started the chain. It then raises the use event, empties
 * the bomb's cell and drains the queue through ActivateTargetElement. Without Activate the bomb
 * only clears itself visually.
 */
namespace Assets.game.match3.model.elements.behaviours.bonus
{
    using System.Collections.Generic;

    using Assets.game.match3.model.elements.behaviours.building;
    using Assets.game.match3.model.events;
    using Assets.game.match3.model.events.modelParams;

    using assets.framework.core.models;
    using assets.framework.core.repositories;
    using assets.framework.models.users;

    using UnityEngine;

    public class Bomb : BonusElementBase
    {
        #region Constructors

        /// <summary>
        /// Sprite key and colour come from the param node, so friendId "a" gives "element_a_b". The
        /// durations set here replace the defaults set in BonusElementBase.
        /// </summary>
        public Bomb(
            string id,
            RawNode rawNode,
            ElementEvent elementEvent,
            RawNode param,
            Match3Map map,
            Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            this.BaseRules[ActionType.Cooldown] = false;
            this.CurrentCategory = this._elementEvent.bUseBomb;
            this.FriendId = param.GetString("friendId", string.Empty);
            this.SpriteKey = string.Format("element_{0}_b", this.FriendId);
            this.ColorName = param.GetString("color", string.Empty);
            this.ActivateDuration = 0.8f;
            this.DestroyDuration = 1f;
            this.CreateDuration = 0.3f;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Targets are queued in three passes, so _targets holds the simple cells first, then one
        /// cell per damaged building, then every other non-building cell. ActivateTargetElement
        /// later runs in that order.
        /// </summary>
        protected override void Process()
        {
            if (!this.CanAction(ActionType.Destroy))
            {
                return;
            }

            if (this.CanAction(ActionType.Activate))
            {
                // These are the radius-1 square links. The bomb's own id is removed so it does not
                // target itself, and each pass skips -1 entries.
                var cells = this.Cell.GetAnySquareLinks(1, this.Map);
                cells.Remove(this.Cell.Id);
                foreach (var cell in cells)
                {
                    if (cell == -1)
                    {
                        continue;
                    }

                    if (!this.Map.IsSimple(this.Map[cell]))
                    {
                        continue;
                    }

                    this.ActivateTarget(cell);
                }

                // The dictionary is keyed by cell but deduplicated by element, so a building
                // covering several neighbours is damaged and queued once, through the first of its
                // cells met. Without Damage it stays empty, and building cells are not queued at
                // all because the last pass skips buildings.
                var buildiengs = new Dictionary<int, ElementBase>();
                if (this.CanAction(ActionType.Damage))
                {
                    foreach (var cell in cells)
                    {
                        if (cell == -1)
                        {
                            continue;
                        }

                        if (!this.Map.IsAnyBuilding(this.Map[cell]))
                        {
                            continue;
                        }

                        if (this.Map.IsSimple(this.Map[cell]))
                        {
                            continue;
                        }

                        if (buildiengs.ContainsValue(this.Map[cell].Element))
                        {
                            continue;
                        }

                        buildiengs[cell] = this.Map[cell].Element;
                    }
                }

                foreach (var cell in buildiengs)
                {
                    // Damage lands at StartTime + ActivateDuration, for example 2.0 + 0.8 = 2.8.
                    BuildingElementBase.DamageBuilding(this.Map, cell.Key, this.GetDamageValue(), this.StartTime + this.ActivateDuration);
                    this.ActivateTarget(cell.Key);
                }

                // Remaining non-building cells go into the queue too; simple cells are already in
                // it from the first pass.
                foreach (var cell in cells)
                {
                    if (cell == -1)
                    {
                        continue;
                    }

                    if (this.Map.IsAnyBuilding(this.Map[cell]) || this.Map.IsSimple(this.Map[cell]))
                    {
                        continue;
                    }

                    this.ActivateTarget(cell);
                }

                // If another cell activated this bomb, the hit cells are credited to that original
                // activator, so the whole chain shares one root. Otherwise the bomb's cell becomes
                // the root.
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

                // The start time is read before the event is raised and the cell is cleared, and
                // every queued target is timed from it.
                var startTime = this.StartTime;
                this.Event.Call(
                    this.CurrentCategory,
                    this,
                    new ElementTargetParams(this, ActionType.Activate, ActionType.Destroy, cells),
                    null);
                this.Cell.ClearElement(visually: false);
                this.Cell.ActivateTrigger();
                foreach (var cell in this._targets)
                {
                    this.ActivateTargetElement(cell, startTime);
                }
                // Emptying the queue keeps targets from carrying over into the next Process call.
                this._targets.Clear();
            }
            else
            {
                this.Cell.ClearElement(visually: true);
            }
        }

        private void ActivateTarget(int cellId)
        {
            this._targets.Add(cellId);
        }

        /// <summary>
        /// A non-empty target loses its animation target unless it is a bonus and gets no destroy
        /// delay. Its destroy duration is at least ActivateDuration - 0.6, which is 0.2 here, and
        /// its start time is raised, never lowered, to time + 0.6, so time 2.0 gives 2.6. The bomb
        /// is passed as activator. An empty cell gets the same start-time floor and fires its
        /// trigger.
        /// </summary>
        private void ActivateTargetElement(int cellId, float time)
        {
            var targetCell = this.Map[cellId];
            if (!targetCell.IsEmpty)
            {
                if (!this.Map.IsBonus(targetCell))
                {
                     targetCell.Element.AnimationTarget = null;
                }

                targetCell.Element.DestroyDelay = 0f;
                targetCell.Element.DestroyDuration = Mathf.Max(targetCell.Element.DestroyDuration, this.ActivateDuration - 0.6f);
                if (targetCell.Element.StartTime < time + 0.6f)
                {
                    targetCell.Element.StartTime = time + 0.6f;
                }

                targetCell.ActivateElement(this);
            }
            else
            {
                if (targetCell.StartTime < time + 0.6f)
                {
                    targetCell.StartTime = time + 0.6f;
                }

                targetCell.ActivateTrigger();
            }
        }

        #endregion
    }
}
