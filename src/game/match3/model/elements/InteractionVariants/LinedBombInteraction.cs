/*
 * Combines a bomb with a "lined" element swapped in either order. Damage values default to 4 with
 * a reduction of 1 and a 0.5 s activation time. Processing swaps the elements, reads the lined
 * element's direction and removes both. It then records the activator cell's whole row and column
 * as activated cells and raises an interact event. Finally it damages three adjacent lines through
 * the activator cell with DamageLine.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.game.match3.model.elements.behaviours.bonus;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.elements.InteractionVariants {
    public class LinedBombInteraction : LinedLinedInteraction {

        public string Direction { get; protected set; }

        public LinedBombInteraction(string id, RawNode rawNode, Match3Map map)
            : base(id, rawNode, map) {
            Damage = rawNode.GetInt("damage", 4);
            ReduceDamage = rawNode.GetInt("reduce_damage", 1);
            ActivateDuration = rawNode.GetFloat("activate_duration", 0.5f);
        }

        public override bool Check(Match3Cell cell, Match3Cell cellActivator) {
            // The base cell tests minus the CanActivate requirement, followed by the bomb/lined
            // type test.
            var basrResult = cell.IsCanSwitch() && cellActivator.IsCanSwitch() && cell.IsCanMove() && cellActivator.IsCanMove() && cell.UnderTheDomeId == cellActivator.UnderTheDomeId;
            if (!basrResult)
                return false;
            return (Map.IsTypeOf(cell, "bomb") && Map.IsTypeOf(cellActivator, "lined"))
                   || (Map.IsTypeOf(cellActivator, "bomb") && Map.IsTypeOf(cell, "lined"));
        }

        public override void Process(Match3Cell cell, Match3Cell cellActivator) {
            Cell = cell;
            CellActivator = cellActivator;
            var tempElement = cell.Element;
            
            // Taken from the element first in cell, before the swap, times the map's global
            // modifier. For example, 2 × 3 gives 6.
            DamageModifier = tempElement.DamageModifier * Map.GlobalDamageModifer;
            cell.SetElement(cellActivator.Element, true, false);
            cellActivator.SetElement(tempElement, true, false);
            // The swapped cell's StartTime is used as the single timing for the interact event and
            // every DamageLine call.
            float activationCellTimer = cell.StartTime;

            // Direction must be read before the lined element is cleared. The lined element gets
            // an Activate/Destroy target event first, and the bomb's cell is cleared with
            // "nothing" as its effect argument.
            if (Map.IsTypeOf(cell, "lined")) {
                Direction = (cell.Element as Lined).Direction;
                cell.Element.Event.Call(cell.Element.CurrentCategory, cell.Element,
                    new ElementTargetParams(cell.Element, ActionType.Activate, ActionType.Destroy));
                cell.ClearElement();
                cellActivator.ClearElement(null, true, "nothing");
            }
            else {
                Direction = (cellActivator.Element as Lined).Direction;
                cellActivator.Element.Event.Call(cellActivator.Element.CurrentCategory, cellActivator.Element,
                    new ElementTargetParams(cellActivator.Element, ActionType.Activate, ActionType.Destroy));
                cellActivator.ClearElement();
                cell.ClearElement(null, true, "nothing");
            }
            // Each row supplies the id at the activator's column, and each column supplies the id
            // at its row. The result is the full column, then the full row, with the activator's
            // own id appearing twice.
            List<int> cellsId = new List<int>();
            foreach (int[] cells in Map.Rows) {
                cellsId.Add(cells[cellActivator.Col]);
            }
            foreach (int[] cells in Map.Cols) {
                cellsId.Add(cells[cellActivator.Row]);
            }
            // If the activator was itself set off by another cell, the new cells join that
            // origin's list and point to it, so a whole chain shares one origin. Otherwise the
            // activator becomes the origin.
            if (cellActivator.ActivatorCell != -1) {
                Map[cellActivator.ActivatorCell].ActivatedCells.AddRange(cellsId);
                foreach (int i in cellsId) {
                    Map[i].ActivatorCell = cellActivator.ActivatorCell;
                }
            }
            else {
                cellActivator.ActivatedCells.AddRange(cellsId);
                foreach (int i in cellsId)
                {
                    Map[i].ActivatorCell = cellActivator.Id;
                }
            }
            Map.Event.Call(Map.Match3MapEvent.interact, Map, new InteractionParams(this, ActionType.Interact, activationCellTimer));
            // "h" damages the activator's line plus the lines through neighbour links 1 and 6. Any
            // other direction is treated as vertical and uses links 3 and 4. A link of -1 means
            // there is no neighbour, and that line is skipped.
            if (Direction == "h") {
                DamageLine(cellActivator, activationCellTimer, "h");
                int neighborId = cellActivator.ElementsLinks[1];
                if (neighborId != -1) {
                    DamageLine(Map[neighborId], activationCellTimer, "h");
                }
                neighborId = cellActivator.ElementsLinks[6];
                if (neighborId != -1) {
                    DamageLine(Map[neighborId], activationCellTimer, "h");
                }
            }
            else {
                DamageLine(cellActivator, activationCellTimer, "v");
                int neighborId = cellActivator.ElementsLinks[3];
                if (neighborId != -1) {
                    DamageLine(Map[neighborId], activationCellTimer, "v");
                }
                neighborId = cellActivator.ElementsLinks[4];
                if (neighborId != -1) {
                    DamageLine(Map[neighborId], activationCellTimer, "v");
                }
            }
        }
    }
}
