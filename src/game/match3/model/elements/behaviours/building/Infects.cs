/*
 * An infection element and a static routine that spreads infection to one new cell. InfectsId and
 * IsAvailable are static, so every instance shares them. The most recently built instance sets the
 * id and marks infection available, and any instance that dies clears availability.
 * ProcessInfections tries random infected cells until one of them can infect a neighbour.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Infects : BuildingElementBase
    {
        public static string InfectsId { get; private set; }
        public static bool IsAvailable;

        public Infects(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) :
            base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseInfects;
            InfectsId = id;
            IsAvailable = true;
        }

        protected override void Process()
        {
            // The element stays on the board until its hit points reach zero.
            if (Hp > 0) return;
            IsAvailable = false;
            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.GetDamage,
                ActionType.None));
            Cell.ClearElement(null, true, string.Empty, true);
        }

        public static void ProcessInfections(Match3Map map, RawNode rawNode, List<Match3Cell> infects)
        {
            // There are as many attempts as infected cells. A source that fails is removed, so the
            // loop ends once every source has been tried, without picking from an empty list.
            var infectionsCount = infects.Count;

            var cells = new List<Match3Cell>(infects);

            while (infectionsCount > 0)
            {
                infectionsCount--;
                var randomSquera = map.FrameworkRandom.FromRange(cells.Count - 1, 0);

                // A value of -1 among the cross links means there is no neighbour in that
                // direction.
                var targetCells = cells[randomSquera].GetCrossLinks();
                foreach (var cell in targetCells)
                {
                    if (cell == -1) continue;
                    // A cell is skipped when it is neither simple nor bonus, or when it cannot be
                    // damaged.
                    if (!map.IsSimple(map[cell]) && !map.IsBonus(map[cell]) || !map.CanBeDamaged(map[cell])) continue;
                    if (map[cell].Element != null && map[cell].Element.CurrentEffect != null && map[cell].Element.CurrentEffect.Id == "root") continue;
                    map[cell].SetElement("infects", rawNode, null, map);
                    // Returns after the first successful infection, so each call spreads to at
                    // most one cell.
                    return;
                }

                cells.RemoveAt(randomSquera);
            }
        }
    }
}
