/*
 * Resolves a swap of two shifting elements by splitting the board between them. After the swap,
 * the element now in cell takes every non-empty even-row cell, in id order. The other takes every
 * non-empty odd-row cell, scanned right to left. Each shifting element's activation is lengthened
 * to fit its target count. Its targets are credited to the chain's root activator, and both
 * elements fire their activate events and clear their cells with their target ids. Plain targets
 * then activate on two staggered clocks, with each building damaged at most once across both.
 * Bonus targets follow on each clock.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours.bonus;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.InteractionVariants
{
	public class ShiftingShiftingInteraction : InteractionBase
	{
		#region Constructor
		public ShiftingShiftingInteraction (
			string id,
			RawNode rawNode,
			Match3Map map
		) : base (
            id,
            rawNode,
            map
		)
		{
            // Building damage per hit before the shifting element's and the map's modifiers; 5 if
            // the node has no key.
            Damage = rawNode.GetInt("damage", 5);
        }
		#endregion Constructor
		#region Properties
        public int Damage
        {
            get;
            protected set;
        }
		#endregion Properties
		#region Logick
		public override bool Check (Match3Cell cell, Match3Cell cellActivator) {

            if (!base.Check(cell, cellActivator))
            {
                return false;
            }

            // Both cells must hold shifting elements.
            return Map.IsTypeOf(cell, "shifting") && Map.IsTypeOf(cellActivator, "shifting");
        }

		public override void Process (Match3Cell cell, Match3Cell cellActivator){

            base.Process(cell, cellActivator);

            Map.UncheckNew();

         ElementBase buffer = cell.Element;
            cell.SetElement (cellActivator.Element);
			cellActivator.SetElement (buffer);

            // Read after the swap, from the element now in cell; both target sets count their
            // delays from this time.
            float activateTime = cell.Element.StartTime;
			// The element now in cell takes the even-row targets, and the element in the base
			// class's CellActivator takes the odd-row ones.
			Shifting cellActivatorShifting = cell.Element as Shifting;
			Shifting cellShifting = CellActivator.Element as Shifting;

            // Both swap cells are left out of either set, so neither shifting element targets
            // itself or its partner.
            var cells = Map.GetAllCells(
				tcell => {
					return tcell.Row % 2 == 0 &&
						   !tcell.IsEmpty &&
                           tcell != cell &&
                           tcell != cellActivator;
				}
			).ToList();

            // Sorting by id fixes the order in which even-row targets are staggered.
            cells.Sort((cell1, cell2) => cell1.Id.CompareTo(cell2.Id));

            List<Match3Cell> restCells = new List<Match3Cell>();
            // Scans each row right to left, covering every row up to Height, so each odd row
            // joins the odd-row set.
            for (int row = 0; row < Match3Map.Height; ++row) {
                for (int col = Match3Map.Width - 1; col >= 0; --col) {
                    int id = Map.KeysMassive[row, col];
                    Match3Cell buf = Map[id];
                    if (buf.Row % 2 == 0 || buf.IsEmpty ||
                        buf == cell || buf == cellActivator) {
                        continue;
                    }
                    restCells.Add(buf);
                }
            }

            List<int> targetIds = new List<int>();
			foreach (var target in cells) {
				targetIds.Add(target.Id);
				cellActivatorShifting.BonusTargets.Add(target.Element);
			}

            List<ElementBase> damaged = new List<ElementBase>();
            List<int> restIds = new List<int>();
            foreach (var target in restCells) {
                restIds.Add(target.Id);
                cellShifting.BonusTargets.Add(target.Element);
            }

            // Activation must last one DamagePeriod per target plus 0.2 s; e.g. 10 targets at 0.1
            // need 1.2 s, so an ActivateDuration of 1.0 becomes 1.2 and ActivateDelay grows by
            // 0.2.
            float durationShiftingActivator = cellActivatorShifting.BonusTargets.Count * 
                                                cellActivatorShifting.DamagePeriod + 0.2f;
            if (durationShiftingActivator > cellActivatorShifting.ActivateDuration) {
                float delay = durationShiftingActivator - cellActivatorShifting.ActivateDuration;
                cellActivatorShifting.ActivateDuration = durationShiftingActivator;
                cellActivatorShifting.ActivateDelay += delay;
            }
            // Targets are credited to the root of the activation chain if there is one, otherwise
            // to this shifting element's cell.
            if (cellActivatorShifting.Cell.ActivatorCell != -1) {
                foreach (var targetId in targetIds) {
                    Map[cellActivatorShifting.Cell.ActivatorCell].ActivatedCells.Add(targetId);
                    Map[targetId].ActivatorCell = cellActivatorShifting.Cell.ActivatorCell;
                }
            } else {
                foreach (var targetId in targetIds) {
                    cellActivatorShifting.Cell.ActivatedCells.Add(targetId);
                    Map[targetId].ActivatorCell = cellActivatorShifting.Cell.Id;
                }
            }
            
            // Same lengthening rule for the odd-row element, based on its own target count and
            // period.
            float durationShiftingSelected = cellShifting.BonusTargets.Count * 
                                             cellShifting.DamagePeriod + 0.2f;
            if (durationShiftingSelected > cellShifting.ActivateDuration) {
                float delay = durationShiftingSelected - cellShifting.ActivateDuration;
                cellShifting.ActivateDuration = durationShiftingSelected;
                cellShifting.ActivateDelay += delay;
            }
            if (cellShifting.Cell.ActivatorCell != -1) {
                foreach (var targetId in restIds) {
                    Map[cellShifting.Cell.ActivatorCell].ActivatedCells.Add(targetId);
                    Map[targetId].ActivatorCell = cellShifting.Cell.ActivatorCell;
                }
            } else {
                foreach (var targetId in restIds) {
                    cellShifting.Cell.ActivatedCells.Add(targetId);
                    Map[targetId].ActivatorCell = cellShifting.Cell.Id;
                }
            }

			cellActivatorShifting.Event.Call(
				cellActivatorShifting.CurrentCategory,
				cellActivatorShifting,
				new ElementTargetParams(
					cellActivatorShifting,
					ActionType.Activate,
					ActionType.None,
					null,
					-1,
					false
				)
			);
			cellShifting.Event.Call(
				cellShifting.CurrentCategory,
				cellShifting,
				new ElementTargetParams(
					cellShifting,
					ActionType.Activate,
					ActionType.None,
					null,
					-1,
					false
				)
			);

            // Each cell is cleared with the ids of its own target set.
            cellActivatorShifting.Cell.ClearElement(targetIds, true);
            cellShifting.Cell.ClearElement(restIds, true);

            // Each shifting element keeps its own clock starting 0.2 s after activateTime, so the
            // two sets fire in parallel.
            float timeBufer = 0.2f;

            foreach (var element in cellActivatorShifting.BonusTargets) {
                // The damaged list is shared by both loops, so a building already hit through one
                // set is skipped entirely in the other, neither rescheduled nor activated again.
                if (element == null || element is BonusElementBase || damaged.Contains(element)) {
                    continue;
                }
                element.StartTime = activateTime + timeBufer;
                timeBufer = timeBufer + cellActivatorShifting.DamagePeriod;
                if (Map.IsAnyBuilding(element.Cell)) {
                    damaged.Add(element);
                    // Damage scales by the modifier of the shifting element whose set holds the
                    // building, times the map-wide modifier.
                    int damage = Damage * cellActivatorShifting.DamageModifier * Map.GlobalDamageModifer;
                    BuildingElementBase.DamageBuilding(Map, element.Cell.Id, damage, element.StartTime);
                }
                element.Cell.ActivateElement();
            }

            float timeBuferSelected = 0.2f;

            foreach (var element in cellShifting.BonusTargets) {
                if (element == null || element is BonusElementBase || damaged.Contains(element)) {
                    continue;
                }
                element.StartTime = activateTime + timeBuferSelected;
                timeBuferSelected = timeBuferSelected + cellShifting.DamagePeriod;
                if (Map.IsAnyBuilding(element.Cell)) {
                    damaged.Add(element);
                    int damage = Damage * cellShifting.DamageModifier * Map.GlobalDamageModifer;
                    BuildingElementBase.DamageBuilding(Map, element.Cell.Id, damage, element.StartTime);
                }
                element.Cell.ActivateElement();
            }

            // Bonus targets continue on their element's clock after all of its plain targets.
            // Their start times only move later.
            foreach (var element in cellActivatorShifting.BonusTargets) {
                if (element == null || !Map.IsBonus(element.Cell)) {
                    continue;
                }
                if (element.StartTime < activateTime + timeBufer) {
                    element.StartTime = activateTime + timeBufer;
                }
                element.Cell.ActivateElement();
                timeBufer = timeBufer + cellActivatorShifting.DamagePeriod;
            }
            foreach (var element in cellShifting.BonusTargets) {
                if (element == null || !Map.IsBonus(element.Cell)) {
                    continue;
                }
                if (element.StartTime < activateTime + timeBuferSelected) {
                    element.StartTime = activateTime + timeBuferSelected;
                }
                element.Cell.ActivateElement();
                timeBuferSelected = timeBuferSelected + cellShifting.DamagePeriod;
            }
        }
        #endregion Logick
	}
}
