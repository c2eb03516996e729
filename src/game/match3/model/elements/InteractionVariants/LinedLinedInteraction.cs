/*
 * Resolves a swap of two lined elements into a cross-shaped blast through the activator cell.
 * Process swaps the elements, fires the activate event on cell's element and clears both cells. It
 * records every cell of the cross under the chain's root activator and raises the map's interact
 * event. DamageLine then runs once horizontally and once vertically. GetTargetCells groups the
 * line by distance, DamageNotBonusTargets damages buildings and activates plain targets, and
 * DamageBonuses activates bonus cells afterwards, all staggered by GetDelay. DamageModifier is
 * shared state that Process must set before either line is damaged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using assets.framework.core.repositories;
using Assets.game.match3.model.events.modelParams;
using Assets.game.match3.model.elements.behaviours.building;

namespace Assets.game.match3.model.elements.InteractionVariants
{
	public class LinedLinedInteraction : InteractionBase
	{
		#region Constructor
		public LinedLinedInteraction (
			string id,
			RawNode rawNode,
			Match3Map map
		) : base (
            id,
            rawNode,
            map
		)
		{
            // Defaults apply when the node lacks a key: each side of a line starts at 3 damage and
            // loses 1 after each building it hits.
            Damage = rawNode.GetInt("damage", 3);
            ReduceDamage = rawNode.GetInt("reduce_damage", 1);

            // Used both as the minimum destroy duration handed to each target and as the amount
            // the activator cell's start time is pushed back.
            ActivateDuration = rawNode.GetFloat("activate_duration", 0.5f);
        }
		#endregion Constructor
		#region Properties
        public int Damage {
            get;
            protected set;
        }
        public int ReduceDamage {
            get;
            protected set;
        }
        public float ActivateDuration {
            get;
            protected set;
        }
		#endregion Properties
		#region Logick

        /// <summary>
        /// Product of the original cell element's modifier and the map-wide modifier, written by
        /// Process and read when buildings are damaged.
        /// </summary>
        protected int DamageModifier;

		public override bool Check (Match3Cell cell, Match3Cell cellActivator) {

            if (!base.Check(cell, cellActivator))
            {
                return false;
            }

            // Both cells must hold lined elements; order does not matter since the test is
            // symmetric.
            return Map.IsTypeOf(cell, "lined") && Map.IsTypeOf(cellActivator, "lined");
        }

		public override void Process (Match3Cell cell, Match3Cell cellActivator){

			base.Process(cell, cellActivator);

            ElementBase element = cell.Element;
            // Read before the swap, so it uses the element that was in cell, not the one moved in
            // from cellActivator.
            DamageModifier = element.DamageModifier * Map.GlobalDamageModifer;

            cell.SetElement (cellActivator.Element);
            cellActivator.SetElement (element);

            // Captured before the cells are cleared so the interact event and both lines share one
            // start time.
            float time = cell.StartTime;

            cell.Element.Event.Call(
                cell.Element.CurrentCategory,
                cell.Element,
                new ElementTargetParams(
                    cell.Element,
                    ActionType.Activate,
                    ActionType.Destroy,
                    null,
                    -1,
                    true
                )
            );
			cell.ClearElement(null, false, string.Empty, true);
			cellActivator.ClearElement (null, true, "nothing");
			// Pushes the activator cell's own next start back by ActivateDuration.
			cellActivator.StartTime += ActivateDuration;

            // Taking each row's entry at the activator's column collects the whole column, and
            // each column's entry at its row collects the whole row, so the list is the cross with
            // the activator's id in it twice.
            List<int> targetIds = new List<int>();
            foreach (int[] targetIdsRow in Map.Rows) {
                targetIds.Add(targetIdsRow[cellActivator.Col]);
            }
            foreach (int[] targetIdsCol in Map.Cols) {
                targetIds.Add(targetIdsCol[cellActivator.Row]);
            }

			// If the activator was itself triggered by another cell, the cross is credited to that
			// root cell, so chained activations always point back to the first source.
			if (cellActivator.ActivatorCell != -1) {
				Map [cellActivator.ActivatorCell].ActivatedCells.AddRange (targetIds);
				foreach (int targetId in targetIds) {
					Map[targetId].ActivatorCell = cellActivator.ActivatorCell;
				}
			} else {
				cellActivator.ActivatedCells.AddRange (targetIds);
				foreach (int targetId in targetIds) {
					Map[targetId].ActivatorCell = cellActivator.Id;
				}
			}

            Map.Event.Call(
                Map.Match3MapEvent.interact,
                Map,
                new InteractionParams(this, ActionType.Interact, time)
            );

            // The two directions damage independently; a building on both the row and the column
            // can be hit once by each.
            DamageLine(cellActivator, time, "h");
            DamageLine(cellActivator, time, "v");
		}

        protected void DamageLine(Match3Cell cell, float startTime, string direction) {

            var targets = GetTargetCells(cell, direction);

            DamageNotBonusTargets(cell, targets, startTime);

            DamageBonuses(cell, targets, startTime);
        }

        private float GetDelay(Match3Cell targetCell, Match3Cell cell) {
            var c = new Vector2(targetCell.Col, targetCell.Row);
            var a = new Vector2(cell.Col, cell.Row);
            var d = c - a;
            return d.magnitude * 0.05f;
        }

        /// <summary>
        /// Keys are whole-cell distances from cell, sorted nearest first; each holds at most one
        /// cell per side, true for cells to the right or below, false for cells to the left or
        /// above and for cell itself.
        /// </summary>
        private SortedDictionary<int, Dictionary<bool, Match3Cell>> GetTargetCells(Match3Cell cell, string direction) {
            var result = new SortedDictionary<int, Dictionary<bool, Match3Cell>>();
            var targetIds = direction == "h" ? Map.Rows[cell.Row] : Map.Cols[cell.Col];


            foreach (var targetId in targetIds) {
                var targetCell = Map[targetId];
                var p2 = new Vector2(targetCell.Col, targetCell.Row);
                var p1 = new Vector2(cell.Col, cell.Row);
                var isDirect = direction == "h" ? targetCell.Col > cell.Col : targetCell.Row > cell.Row;
                // Within a row or column the distance is exact, e.g. a cell two columns away gets
                // key 2.
                var key = (int)(p2 - p1).magnitude;

                if (!result.ContainsKey(key)) {
                    result[key] = new Dictionary<bool, Match3Cell>();
                }
                result[key][isDirect] = Map[targetId];
            }

            return result;
        }

        private void DamageNotBonusTargets(Match3Cell cell, SortedDictionary<int, Dictionary<bool, Match3Cell>> targets, float startTime) {
            // Each side of the line keeps its own damage budget, so blocking buildings on one side
            // do not weaken the other.
            int damageOne = Damage;
            int damageTwo = Damage;

            var elements = new List<ElementBase>();

            foreach (var screenTargets in targets) {
                foreach (var targetData in screenTargets.Value) {
                    if (Map.IsBonus(targetData.Value)) {
                        continue;
                    }

                    var delay = GetDelay(targetData.Value, cell);

                    if (Map.IsAnyBuilding(targetData.Value)) {
                        // The activator's own cell has key false, so it draws on the same budget
                        // as the left or upper side.
                        int damageOfCell = targetData.Key ? damageOne : damageTwo;
                        // A building spanning several cells shares one element, so the list stops
                        // it being hit again by a farther cell on this line; a budget worn down to
                        // zero stops further building damage on that side.
                        if (!elements.Contains(targetData.Value.Element) && damageOfCell > 0) {
                            bool isDamaged = BuildingElementBase.DamageBuilding(
                                Map,
                                targetData.Value.Id,
                                damageOfCell * DamageModifier,
                                startTime + 0.2f + delay
                            );

                            // The budget drops only when DamageBuilding reports a hit. With the
                            // defaults, three buildings on one side take 3, 2 and 1 times
                            // DamageModifier; a fourth takes nothing.
                            if (isDamaged) {
                                if (targetData.Key) {
                                    damageOne -= ReduceDamage;
                                }
                                else {
                                    damageTwo -= ReduceDamage;
                                }

                                elements.Add(targetData.Value.Element);
                            }
                        }
                    }

                    // Every non-bonus target is activated, whether or not it was a building or was
                    // damaged.
                    ActivateTargetElement(targetData.Value, startTime, delay);
                }
            }
        }

        private void DamageBonuses(Match3Cell cell, SortedDictionary<int, Dictionary<bool, Match3Cell>> targets, float startTime) {
            foreach (var screenTargets in targets) {
                foreach (var targetData in screenTargets.Value) {
                    if (!Map.IsBonus(targetData.Value)) {
                        continue;
                    }
                    // Bonuses run after all plain targets of the line, using the same
                    // distance-based delay.
                    var delay = GetDelay(targetData.Value, cell);
                    ActivateTargetElement(targetData.Value, startTime, delay);
                }
            }
        }

        /// <summary>
        /// Schedules a target to react at time + 0.2 + delay, activating its element or, on an
        /// empty cell, its trigger.
        /// </summary>
        private void ActivateTargetElement(Match3Cell targetCell, float time, float delay) {
            if (!targetCell.IsEmpty) {
                if (!Map.IsBonus(targetCell)) {
                    targetCell.Element.AnimationTarget = null;
                }
                // Destroy duration only grows, e.g. ActivateDuration 0.5 and delay 0.1 give at
                // least 0.2.
                targetCell.Element.DestroyDuration = Math.Max(ActivateDuration - 0.2f - delay, 
                                                              targetCell.Element.DestroyDuration);
                targetCell.Element.DestroyDelay = 0;
                // Start times are only moved later, never earlier, so an element already scheduled
                // after this blast keeps its time.
                if (targetCell.Element.StartTime < time + 0.2f + delay) {
                    targetCell.Element.StartTime = time + 0.2f + delay;
                }
                targetCell.ActivateElement();
            }
            else {
                if (targetCell.StartTime < time + 0.2f + delay) {
                    targetCell.StartTime = time + 0.2f + delay;
                }
                targetCell.ActivateTrigger();
            }

        }


		#endregion Logick
	}
}
