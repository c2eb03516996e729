/*
 * A task element under a board cell that is removed once its cell has been emptied. It picks a
 * light or dark sprite by its board square, and Process raises a destroy event and clears the task
 * element.
 */
using Assets.game.match3.model.events;
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;

using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.trigger
{
    public class IceTrigger : TaskElementBase
    {
        public IceTrigger(string id,
                             RawNode rawNode,
                             ElementEvent elementEvent,
                             RawNode param,
                             Match3Map map,
                             Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            // Dark when row and column have the same parity: (2, 4) and (1, 3) are dark, while (2,
            // 3) is light.
            var isDark = !((Cell.Row % 2 == 0 && Cell.Col % 2 == 1 ||
                            Cell.Row % 2 == 1 && Cell.Col % 2 == 0));

            SpriteKey = string.Format("element_{0}" + (isDark ? "_dark" : string.Empty), Id);
            CurrentCategory = elementEvent.tUseIceTrigger;
        }

        protected override void Process()
        {
            // Runs only when the cell is empty and no activator is set.
            if (!Cell.IsEmpty || Activator != null) return;
            // Because of the return above, Activator is null here, so this takes the cell's start
            // time.
            StartTime = Activator != null ? Activator.StartTime : Cell.StartTime;
            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.Destroy, ActionType.None), null);
            Cell.ClearTaskElement();
        }
    }
}
