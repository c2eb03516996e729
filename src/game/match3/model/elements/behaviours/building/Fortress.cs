/*
 * A building spanning several cells. The constructor places this element on every cell of its
 * width-by-height block and keeps the first cell as its anchor. Priority cells are the cross
 * neighbours outside the block. When Hp runs out, Process raises the activate event, aligns the
 * start times of all block cells, clears them and then fires their triggers.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.behaviours.building
{
    public class Fortress : Building
    {
        public Fortress(string id, RawNode rawNode, ElementEvent elementEvent, RawNode param, Match3Map map, Match3Cell cell)
            : base(id, rawNode, elementEvent, param, map, cell)
        {
            // Holds the anchor cell, not an id; Cell is set back to it after the element is placed
            // on the block.
            var cellId = Cell;
            BaseRules[ActionType.Cooldown] = true;
            CurrentCategory = _elementEvent.buUseFortress;
            var size = rawNode.GetNode("size", '/');
            if (size != RawNode.emptyNode)
            {
                Width = size.GetInt("width", 1);
                Height = size.GetInt("height", 1);
            }
            for (int i = 0; i < Width; i++)
            {
                for (int j = 0; j < Height; j++)
                {
                    // The block extends to lower rows and higher columns. Example: a 2 by 2 block
                    // at row 5, column 3 covers (5,3), (4,3), (5,4) and (4,4).
                    LinkedCells.Add(Map.KeysMassive[Cell.Row - j, Cell.Col + i]);
                }
            }
            foreach (var physicalCell in LinkedCells)
            {
                Map[physicalCell].SetElement(this, false, false);
            }
            Cell = cellId;
        }

        public override List<Match3Cell> GetPriorityCells()
        {
            var cells = new List<Match3Cell>();
            foreach (var cell in LinkedCells)
            {
                foreach (var link in Map[cell].GetCrossLinks())
                {
                    // A neighbour touching two block cells is added once for each.
                    if (LinkedCells.Contains(link))
                    {
                        continue;
                    }
                    cells.Add(Map[link]);
                }
            }
            return cells;
        }

        protected override void Process()
        {
            if (Hp > 0)
            {
                return;
            }
            Event.Call(CurrentCategory, this,
                new ElementTargetParams(this, ActionType.Activate));
            // All block cells take the latest start time among them, so they clear together.
            var longestAnimation = 0f;
            foreach (var linkedCell in this.LinkedCells)
            {
                if (longestAnimation < Map[linkedCell].StartTime)
                {
                    longestAnimation = Map[linkedCell].StartTime;
                }
            }
            foreach (var linkedCell in this.LinkedCells)
            {
                Map[linkedCell].StartTime = longestAnimation;
            }
            foreach (var linkedCell in this.LinkedCells)
            {
                // Only the anchor cell passes true as the second argument.
                Map[linkedCell].ClearElement(LinkedCells, linkedCell == Cell.Id, string.Empty, false);
            }
            foreach (var linkedCell in this.LinkedCells)
            {
                // Triggers run only after every block cell has been cleared.
                Map[linkedCell].ActivateTrigger();
            }
        }
    }
}
