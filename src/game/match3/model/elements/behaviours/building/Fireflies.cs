/*
 * On each cooldown, applies the configured effect to cells in the building's column whose id is
 * lower than its own. It skips empty cells, buildings and cells that already have an effect. Each
 * hit cell is staggered in time and recorded in TargetCells and in the animation target's damage
 * lists before the activate event is raised.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Fireflies : CooldownBuildingBase
    {
        public Fireflies(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
        }

        protected override void OnCooldown()
        {
            base.OnCooldown();
            TargetCells.Clear();
            AnimationTarget = new ElementBase.AnimateTarget();
            var shift = 0;
            // shift counts every cell visited so far, skipped or not, so the delay shrinks along
            // the column. Example: a column of 8 gives 0.8 + 8 * 0.04 = 1.12 seconds for the first
            // cell and 0.8 + 5 * 0.04 = 1.0 for the fourth.
            var size = Map.Cols[Cell.Col].Count();
            foreach (var cellId in Map.Cols[Cell.Col])
            {
                if (Cell.Id <= cellId || Map[cellId].IsEmpty || Map.IsAnyBuilding(Map[cellId]) ||
                    Map.IsHasEffect(Map[cellId]))
                {
                    shift++;
                    continue;
                }
                Map[cellId].Element.StartTime += 0.8f + (size - shift) * 0.04f;
                Map[cellId].Element.SetEffect(SettedEffectId,
                    Map.Match3Repository.GetNode("effects/" + SettedEffectId, '/'), this);
                AnimationTarget.DamageCells.Add(cellId);
                AnimationTarget.DamageElements.Add(Map[cellId].Element);
                TargetCells.Add(cellId);
                shift++;
            }
            // Raised even when no cell was hit.
            Event.Call(CurrentCategory, this,
                new ElementTargetParams(this, ActionType.Activate));
        }

        protected override List<int> GetTargetCells()
        {
            var data = new List<int>();
            foreach (var cellId in Map.Cols[Cell.Col])
            {
                // Same filter as OnCooldown, except that empty cells are not excluded.
                if (Cell.Id <= cellId || Map.IsAnyBuilding(Map[cellId]) || Map.IsHasEffect(Map[cellId]))
                {
                    continue;
                }
                data.Add(cellId);
            }
            return data;
        }

        public override List<int> GetTargetsForView()
        {
            return Map.GetAllCells(cell => cell.Col == Cell.Col && cell.Row < Cell.Row).Select(cell => cell.Id).ToList();
        }
    }
}
