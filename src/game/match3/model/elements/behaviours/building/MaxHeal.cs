/*
 * Acts when the building's hit points reach zero. It restores every other building and fence to
 * full health and records how much each one gained. After that it always removes itself, whether
 * or not the activation ran. The activation time grows with the number of buildings healed.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using UniLinq;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class MaxHeal : BuildingElementBase
    {
        /// <summary>
        /// Maps each healed building to its anchor cell id and the amount of health restored, for
        /// example { 12, 3 } for a building at cell 12 that gained 3 hit points.
        /// </summary>
        public Dictionary<ElementBase, int[]> HealTargets = new Dictionary<ElementBase, int[]>();

        public MaxHeal(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) :
            base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
        }

        protected override void Process()
        {
            if (Hp > 0) return;
            if (CanAction(ActionType.Activate))
            {
                TargetCells.Clear();
                TargetCells = GetTargetCells();

                foreach (var cell in TargetCells)
                {
                    var building = Map[cell].Element as BuildingElementBase;
                    // The gap is read before Heal changes Hp, so the stored amount is the health
                    // actually restored.
                    var heal = building.MaxHp - building.Hp;
                    building.Heal(building.MaxHp - building.Hp);
                    HealTargets[building] = new[] { Map[cell].Element.Cell.Id, heal };
                    // Adds 0.2 per target on top of a fixed 1.2, so 3 targets add 1.8 to
                    // ActivateDuration.
                    ActivateDuration = ActivateDuration + 0.2f;
                }

                ActivateDuration = ActivateDuration + 1.2f;

                Map.SetMaxTimeAllCells();
                Map.Record.RecordAction(new ElementTargetParams(this, ActionType.Activate, ActionType.None, TargetCells));
                Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.Activate, ActionType.None));
            }
            // The cell is cleared even when CanAction refuses activation.
            Cell.ClearElement(null, true, string.Empty, true);
        }

        protected override List<int> GetTargetCells()
        {
            var targetCells = new List<int>();
            var cells = Map.GetAllCells(cell => Map.IsBuilding(cell) || Map.IsCategoryOf(cell, "fence"));
            foreach (var cell in cells)
            {
                var building = cell.Element as BuildingElementBase;
                // A building covering several cells is listed once, under its anchor cell, and the
                // healer itself is excluded.
                if (building != this && !targetCells.Contains(building.Cell.Id))
                    targetCells.Add(building.Cell.Id);
            }

            return targetCells;
        }

        /// <summary>
        /// Unlike GetTargetCells, this lists every building and fence cell, including the healer
        /// and each cell of a multi-cell building.
        /// </summary>
        public override List<int> GetTargetsForView()
        {
            return Map.GetAllCells(cell => Map.IsBuilding(cell) || Map.IsCategoryOf(cell, "fence"))
                .Select(cell => cell.Id).ToList();
        }
    }
}
