/*
 * On each cooldown, applies the configured effect to a downward cone of cells below the building.
 * GetCryptLinks builds the cone and GetTargetCells sizes it with Power. OnCooldown filters out
 * buildings, cells that already have an effect and empty cells, records the rest in TargetCells
 * and raises the activate event. The view shows the whole cone.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Crypt : CooldownBuildingBase
    {
        private const int Power = 3;

        public Crypt(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
        }

        protected override void OnCooldown()
        {
            base.OnCooldown();
            TargetCells.Clear();
            var dropDown = GetTargetCells();
            // If the cone is empty, no event is raised; otherwise the event is raised even when
            // every cell was filtered out.
            if (dropDown.Count == 0)
            {
                return;
            }
            foreach (var cellId in dropDown)
            {
                if (Map.IsAnyBuilding(Map[cellId]) ||
                    Map.IsHasEffect(Map[cellId]) ||
                    Map[cellId].IsEmpty)
                {
                    continue;
                }
                Map[cellId].Element.SetEffect(SettedEffectId,
                    Map.Match3Repository.GetNode("effects/" + SettedEffectId, '/'), this);
                TargetCells.Add(cellId);
            }
            Event.Call(CurrentCategory, this,
                new ElementTargetParams(this, ActionType.Activate));
        }

        public List<int> GetCryptLinks(int size, Match3Map map)
        {
            // The cone starts at the cell directly below, taken from ElementsLinks; with no such
            // cell it is empty.
            var downLink = Cell.ElementsLinks[(int) LinkDirection.Down];
            var cells = new List<int>();
            if (downLink == -1)
            {
                return cells;
            }
            cells.Add(downLink);
            var directions = new List<LinkDirection> {LinkDirection.Down, LinkDirection.DownLeft, LinkDirection.DownRight};
            // Runs size - 1 expansion rounds. Each round first collects the Down, DownLeft and
            // DownRight links of every cell gathered so far, then appends the new ones. With size
            // 3 this means two rounds, so the cone reaches three rows below the building.
            for (int k = 0; k < size - 1; k++)
            {
                var listOfLinks = new List<List<int>>();
                foreach (var link in cells)
                {
                    listOfLinks.Add(Match3Cell.GetLinks(map[link], directions));
                }
                foreach (var link in listOfLinks)
                {
                    foreach (var l in link)
                    {
                        if (!cells.Contains(l))
                        {
                            cells.Add(l);
                        }
                    }
                }
            }
            return cells;
        }

        protected override List<int> GetTargetCells()
        {
            return GetCryptLinks(Power, Map);
        }

        public override List<int> GetTargetsForView()
        {
            return GetTargetCells();
        }
    }
}
