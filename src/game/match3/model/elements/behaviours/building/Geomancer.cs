/*
 * Runs a cooldown ability that turns the cells above this building in its own column into one
 * shared geomancer effect and marks a band of cells in the two neighbouring columns.
 * GetTargetCells picks the column cells, and OnCooldown fills them. The first target gets a newly
 * created effect element, and every later target receives that same instance, so a single effect
 * object spans the whole line. After that, matching cells in the side columns get the configured
 * effect, and one activation event is raised.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using UniLinq;
using modelParams = Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Geomancer : CooldownBuildingBase
    {
        public Geomancer(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell) :
            base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
        }

        protected override void OnCooldown()
        {
            base.OnCooldown();

            // TargetCells is rebuilt on every cooldown, so cells from an earlier activation never
            // carry over.
            TargetCells.Clear();
            var geomancerEffect = default(other.GeomancerEffect);
            var targets = GetTargetCells();
            // Returning here also keeps TargetCells.Min() below from running on an empty list.
            if (targets.Count == 0) return;

            var id = -1;
            foreach (var target in targets)
            {
                if (geomancerEffect == null)
                {
                    Map[target].SetElement("geomancer_effect", Map.Match3Repository.GetNode("elements/geomancer_effect"), null, Map);
                    geomancerEffect = Map[target].Element as other.GeomancerEffect;
                }
                else
                {
                    // Later targets have their own element cleared before the shared effect
                    // instance is placed into them.
                    Map[target].ClearElement(null, true, "nothing", true);
                    Map[target].SetElement(geomancerEffect, true, false);
                }

                // Tracks the largest cell id among the targets. The effect is anchored to that
                // cell after the loop.
                if (id < target) id = target;

                TargetCells.Add(target);

                if (geomancerEffect != null) geomancerEffect.LinedCells.Add(target);
            }

            if (geomancerEffect != null && id != -1) geomancerEffect.Cell = Map[id];

            // The row of the lowest-id target is the lower bound for the side columns. A side cell
            // is marked only if its row is at least this and below the building's row.
            var minId = TargetCells.Min();
            var row = Map[minId].Row;

            // The bounds checks stop a building on the first or last column from indexing a column
            // that does not exist.
            if (Cell.Col - 1 >= 0)
                foreach (var cellId in Map.Cols[Cell.Col - 1])
                    if (Cell.Row > Map[cellId].Row && row <= Map[cellId].Row && Map.CanBeATarget(Map[cellId]))
                        Map[cellId].Element.SetEffect(SettedEffectId, Map.Match3Repository.GetNode("effects/" + SettedEffectId), this);

            if (Cell.Col + 1 < Match3Map.Width)
                foreach (var cellId in Map.Cols[Cell.Col + 1])
                    if (Cell.Row > Map[cellId].Row && row <= Map[cellId].Row && Map.CanBeATarget(Map[cellId]))
                        Map[cellId].Element.SetEffect(SettedEffectId, Map.Match3Repository.GetNode("effects/" + SettedEffectId), this);

            Event.Call(CurrentCategory, this, new modelParams.ElementTargetParams(this, ActionType.Activate, ActionType.None));
        }

        /// <summary>
        /// Walks the building's column and keeps only cells with a smaller row. A building, an
        /// empty cell or a root effect drops everything gathered so far. So only the cells after
        /// the last blocker, in the column's iteration order, survive. For example, cells A, then a
        /// building, then C gives [C].
        /// </summary>
        protected override List<int> GetTargetCells()
        {
            var targetCells = new List<int>();
            foreach (var cellId in Map.Cols[Cell.Col])
            {
                if (Map[cellId].Row >= Cell.Row) continue;
                if (Map.IsAnyBuilding(Map[cellId]) || Map.IsCategoryOf(Map[cellId], "empty") ||
                    Map.IsHasEffect(Map[cellId]) && Map[cellId].Element.CurrentEffect.Id == "root")
                {
                    targetCells.Clear();
                    continue;
                }
                targetCells.Add(cellId);
            }
            return targetCells;
        }

        public override List<int> GetTargetsForView()
        {
            // Unlike GetTargetCells, this ignores blockers and returns every cell above the
            // building in its column.
            return Map.GetAllCells(cell => cell.Col == Cell.Col && cell.Row < Cell.Row).Select(cell => cell.Id).ToList();
        }
    }
}
