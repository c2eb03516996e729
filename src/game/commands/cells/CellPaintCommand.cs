/*
 * Sends the cell taken with GetSelf together with its current paint id as "decal", and reports no
 * analytics event.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.cells;
using System.Collections.Generic;

namespace Assets.game.commands.cells {
  public class CellPaintCommand : ICommand {
    public CellPaintCommand(CoreParams cp, IModelParams modelParams) {
      Cell cell = cp.stack.GetSelf<Cell>();

      Value = new Dictionary<string, object> {
        {"cell", cell.Id},
        {"decal", cell.GetPaintId()}
      };
    }

    public Dictionary<string, object> Value { get; private set; }
  }
}
