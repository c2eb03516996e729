/*
 * Resolves a swap of two shifting elements by hitting the whole board at once. After the swap, the
 * element in cell fires its activate-and-destroy event and the map's interact event, and both
 * cells are cleared. Every non-bonus cell is then activated 1 s after the element's start, plus a
 * delay that grows with distance from cell. Buildings are damaged once per element, and empty
 * cells fire their triggers. Bonus cells are activated in a second pass, no earlier than the same
 * schedule.
 */
using System;
using System.Collections.Generic;
using UniLinq;
using Assets.game.match3.model.elements.behaviours.building;
using assets.framework.core.repositories;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.InteractionVariants
{
	public class ShiftingShiftingInteractionOther : InteractionBase
	{
		#region Constructor
		public ShiftingShiftingInteractionOther (
			string id,
			RawNode rawNode,
			Match3Map map
		) : base (
            id,
            rawNode,
            map
		)
		{
            // Building damage before modifiers; 5 if the node has no key.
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

            return Map.IsTypeOf(cell, "shifting") && Map.IsTypeOf(cellActivator, "shifting");
        }

		public override void Process (Match3Cell cell, Match3Cell cellActivator){
			base.Process(cell, cellActivator);

            Map.UncheckNew();
			ElementBase buffer = cell.Element;
			cell.SetElement(cellActivator.Element);
			cellActivator.SetElement(buffer);

            // Every target waits at least 1 s after the swapped-in element's start before its
            // distance delay.
            float time = cell.Element.StartTime + 1f;
			// Taken from the element now in cell, after the swap, and applied to every building
			// hit.
			int damageModifier = cell.Element.DamageModifier * Map.GlobalDamageModifer;

            Map.Event.Call(
                Map.Match3MapEvent.interact,
                Map,
                new InteractionParams(this, ActionType.Interact, cell.Element.StartTime)
            );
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
            cellActivator.ClearElement(null, true, "nothing");

            List<Match3Cell> cells = Map.GetAllCells().ToList();

			List<ElementBase> damaged = new List<ElementBase>();
            foreach (var target in cells) {
                // A building spanning several cells is skipped after its first cell is hit, so it
                // is damaged and activated once.
                if (Map.IsBonus(target) || damaged.Contains(target.Element)) {
                    continue;
                }

                float startTime = time + GetDelay(cell, target);

                if (!target.IsEmpty) {
                    target.Element.StartTime = startTime;
                    if (Map.IsAnyBuilding(target)) {
                        damaged.Add(target.Element);
                        BuildingElementBase.DamageBuilding(Map, target.Id, Damage * damageModifier, target.Element.StartTime);
                    }
                    target.ActivateElement();
                    continue;
                }
                else {
                    // Empty cells are only pushed later, never earlier, before their trigger
                    // fires.
                    if (target.StartTime < startTime) {
                        target.StartTime = startTime;
                    }
                    target.ActivateTrigger();
                    continue;
                }
            }
            // Bonuses are handled after every other cell so their start is at least time plus
            // their distance delay.
            foreach (var target in cells) {
                if (!Map.IsBonus(target)) {
                    continue;
                }
                if (target.Element.StartTime < time + GetDelay(cell, target)) {
                    target.Element.StartTime = time + GetDelay(cell, target);
                }
                target.ActivateElement();
            }

            Map.SetMaxTimeAllCells();
		}

        /// <summary>
        /// Distance in cells times 0.05 s, e.g. a target 3 columns and 4 rows away waits 0.25 s.
        /// </summary>
        private float GetDelay(Match3Cell cell, Match3Cell targetCell) {
			var cellPos = new UnityEngine.Vector2(cell.Col, cell.Row);
			var targetPos = new UnityEngine.Vector2(targetCell.Col, targetCell.Row);
			return (targetPos - cellPos).magnitude * 0.05f;
        }
        #endregion Logick
	}
}
