/*
 * Picks a random target cell for a watch-tower style building. It favours cells of the dropdown
 * type and their targetable neighbours, and falls back to every targetable cell on the board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class CanonTower : WatchTower
    {
        public CanonTower(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map,
            Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
            ActivateDuration = 0.3f;
        }

        protected override Match3Cell GetTarget()
        {
            var cells = new List<Match3Cell>();
            var dropDownCells = Map.GetAllCells(IsDropDownCell).ToList();
            foreach (var dropDownCell in dropDownCells)
            {
                cells.Add(dropDownCell);
                // Neighbours come from ElementsLinks and are added only if targetable and not
                // already listed; the dropdown cells themselves are added without that check.
                foreach (var link in dropDownCell.ElementsLinks)
                {
                    if (link == -1 || !Map.CanBeATarget(Map[link]) || cells.Contains(Map[link]))
                    {
                        continue;
                    }
                    cells.Add(Map[link]);
                }
            }
            // With no dropdown cells the pool becomes every cell that can be targeted; if that is
            // empty too, null is returned.
            if (cells.Count == 0)
            {
                cells = Map.GetAllCells(Map.CanBeATarget).ToList();
            }
            if (cells.Count > 0)
            {
                return cells[Map.FrameworkRandom.FromRange(cells.Count() - 1)];
            }
            return null;
        }

        private bool IsDropDownCell(Match3Cell tcell)
        {
            return Map.IsTypeOf(tcell, "dropdown");
        }
    }
}
