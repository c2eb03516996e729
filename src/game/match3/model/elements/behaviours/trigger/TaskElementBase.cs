/*
 * Base for task elements kept under board cells. It turns off move, switch and cooldown, sets
 * destroy duration to zero, and its default Process raises a destroy event with no follow-up
 * action and clears the cell's task element. Subclasses override Process to add conditions.
 */
using assets.framework.core.events;
using Assets.game.match3.model.events.modelParams;

using assets.framework.core.repositories;
using Assets.game.match3.model.events;

namespace Assets.game.match3.model.elements.behaviours.trigger
{
    public abstract class TaskElementBase : ElementBase
    {
        protected TaskElementBase(string id,
                        RawNode rawNode,
                        ElementEvent elementEvent,
                        RawNode param,
                        Match3Map map,
                        Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            BaseRules[ActionType.Move] = false;
            BaseRules[ActionType.Switch] = false;
            BaseRules[ActionType.Cooldown] = false;
            DestroyDuration = 0;
        }

        protected override void Process()
        {
            // The event is raised before ClearTaskElement, so handlers can still see the task
            // element.
            Event.Call(CurrentCategory, this, new ElementTargetParams(this, ActionType.Destroy, ActionType.None), null);
            Cell.ClearTaskElement();
        }
    }
}
