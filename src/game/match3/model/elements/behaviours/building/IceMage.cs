/*
 * Gives the fire-mage behaviour a different target rule and a 0.04 effect delay. It aims at
 * targetable cells above the mage in its column, and only the cells past the last building in the
 * column's iteration order count.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class IceMage : FireMage
    {
        public IceMage(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            EffectDelay = 0.04f;
        }

        protected override List<int> GetTargetCells()
        {
            var targetCells = new List<int>();
            foreach (var cellId in Map.Cols[Cell.Col])
            {
                if (Map[cellId].Row >= Cell.Row) continue;
                // A building resets the list but, unlike the geomancer rule, empty or rooted cells
                // do not. The building itself is still added if CanBeATarget accepts it.
                if (Map.IsAnyBuilding(Map[cellId])) targetCells.Clear();

                if (Map.CanBeATarget(Map[cellId]))
                    targetCells.Add(cellId);
            }

            return targetCells;
        }
    }
}
