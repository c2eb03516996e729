/*
 * On each cooldown, pulls a random element from elsewhere on the board into a random free
 * neighbour of the tower and puts the configured effect on it. A neighbour qualifies if it is
 * empty, or if it holds no root effect and no building. An element already in the chosen neighbour
 * is cleared first. The source cell is chosen from targetable cells outside the candidate
 * neighbours, so an element is never pulled from one neighbour into another.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.effects;
using Assets.game.match3.model.events;
using UniLinq;
using modelParams = Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class HookTower : CooldownBuildingBase
    {
        public HookTower(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            CurrentCategory = _elementEvent.buUseSpecialBuilding;
        }

        protected override void OnCooldown()
        {
            base.OnCooldown();

            TargetCells.Clear();
            var squareCellIds = Cell.GetSquareLinks();
            var cells = new List<int>();

            foreach (var cellId in squareCellIds)
                if (Map[cellId].Element == null || !(Map[cellId].Element.CurrentEffect is RootEffect) && !(Map[cellId].Element is BuildingElementBase))
                    cells.Add(cellId);

            if (cells.Count == 0) return;
            var cell = Map[cells[Map.FrameworkRandom.FromRange(cells.Count - 1, 0)]];
            if (cell.Element != null) cell.ClearElement(null, true, string.Empty, true);

            var moveCell = Map.GetAllCells(Map.CanBeATarget).ToList();
            foreach (var cellId in cells)
            {
                var cellClear = Map[cellId];
                // Removes every candidate neighbour, not only the chosen one, from the pool of
                // source cells.
                if (moveCell.Contains(cellClear)) moveCell.Remove(cellClear);
            }

            var wandererCell = moveCell[Map.FrameworkRandom.FromRange(moveCell.Count() - 1, 0)];

            // The move is recorded before the element changes cells.
            Map.Record.MoveFromTo(wandererCell.Element, wandererCell.Id, cell.Id);
            Map[cell.Id].SetElement(wandererCell.Element, true, true);
            wandererCell.ClearElement(null, false, string.Empty, true);

            Map[cell.Id].Element.SetEffect(SettedEffectId, Map.Match3Repository.GetNode("effects/" + SettedEffectId), this);
            // Delays the effect's appearance by 0.4 so it shows after the move.
            Map[cell.Id].Element.CurrentEffect.CreateDelay = 0.4f;

            // TargetCells holds the source cell the element left, not the cell it landed in.
            TargetCells.Add(wandererCell.Id);

            Event.Call(CurrentCategory, this, new modelParams.ElementTargetParams(this, ActionType.Activate,
                ActionType.None));
        }
    }
}
