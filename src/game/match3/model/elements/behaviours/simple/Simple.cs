/*
 * The normal match piece. Process raises one destroy event for the whole matched chain, or for its
 * own cell alone, and then clears the board. The CombineElement check decides between clearing all
 * target cells at once and clearing only its own cell and firing the trigger.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;

using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.simple
{
    public class Simple : ElementBase
    {
        public Simple(string id,
                      RawNode rawNode,
                      ElementEvent elementEvent,
                      RawNode param,
                      Match3Map map,
                      Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            // In replay battles the sprite key gets an "_evil" suffix; for example Id 3 gives
            // "element_3_evil", otherwise "element_3".
            SpriteKey = string.Format("element_{0}" + (Map.BattleType == GameTypes.ReplayBattle ? "_evil" : string.Empty), Id);
            BaseRules[ActionType.Cooldown] = false;
            CurrentCategory = elementEvent.sUseSimple;
        }

        protected override void Process()
        {
            // Pieces whose destroy rule is off are left on the board.
            if (!CanAction(ActionType.Destroy)) return;
            var targetCells = new List<int>();

            // A non-empty Chain stands for the whole match; with no chain the piece destroys only
            // its own cell.
            if (Chain != null && Chain.Count > 0)
                targetCells.AddRange(Chain);
            else
                targetCells.Add(Cell.Id);

            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.Destroy, ActionType.Destroy, targetCells));

            if (CombineElement == null)
            {
                // Without a combine element, every cell in the target list is cleared in one call.
                Cell.ClearElement(targetCells, true);
            }
            else
            {
                // With a combine element, only this cell is cleared and its trigger fired; the
                // other chain cells are not cleared here.
                Cell.ClearElement();
                Cell.ActivateTrigger();
            }
        }
    }
}
