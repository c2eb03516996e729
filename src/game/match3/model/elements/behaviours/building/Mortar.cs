/*
 * A cooldown building that shells one random cell that is either targetable or empty. It raises
 * the activation event with the target, removes whatever element was there and places a crater
 * element in its place. AttackTarget then records the crater, the cell and the removed element as
 * the damaged one, so views can animate the hit.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using UniLinq;
using ElementAttackTarget = Assets.game.match3.model.elements.ElementBase.AnimateTarget;
using modelParams = Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Mortar : CooldownBuildingBase
    {
        public Mortar(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
            ActivateDuration = 1.5f;
        }

        protected override void OnCooldown()
        {
            base.OnCooldown();
            // GetTargetCells also assigns AttackTarget, but that value is replaced once the crater
            // is placed.
            TargetCells = GetTargetCells();
            if (TargetCells.Count == 0) return;
            Event.Call(CurrentCategory, this, new modelParams.ElementTargetParams(this, ActionType.Activate,
                    ActionType.None, TargetCells));

            // The event is raised before the cell changes, so its listeners see the original
            // element.
            var targetId = TargetCells[0];
            var element = Map[targetId].Element;

            // The element is taken out before SetElement places the crater, and the reference kept
            // in element is reported in DamageElements.
            Map[targetId].ClearElement(null, false, string.Empty, true);
            var targetCrater = Map[targetId].SetElement("m_crater",
                Map.Match3Repository.GetNode("elements/m_crater"),
                null, Map, false);
            AttackTarget = new ElementAttackTarget
            {
                TargetElement = targetCrater,
                TargetCell = Map[targetId],
                DamageElements = new List<ElementBase> { element }
            };
        }

        protected override List<int> GetTargetCells()
        {
            var cells = Map.GetAllCells(cellSearch => Map.CanBeATarget(cellSearch) || cellSearch.IsEmpty).ToList();
            var cell = cells[Map.FrameworkRandom.FromRange(cells.Count, 0)];

            AttackTarget = new ElementAttackTarget { TargetElement = cell.Element };
            // For an occupied cell, the element's own anchor cell is returned, which can differ
            // from the cell picked in a multi-cell element.
            return cell.Element != null ? new List<int> { cell.Element.Cell.Id } : new List<int> { cell.Id };
        }

        public override List<int> GetTargetsForView()
        {
            // The view range covers every cell that is neither a building nor empty.
            return Map.GetAllCells(cell => !Map.IsAnyBuilding(cell) && !Map.IsCategoryOf(cell, "empty")).Select(cell => cell.Id).ToList();
        }
    }
}
