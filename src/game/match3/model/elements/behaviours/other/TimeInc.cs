/*
 * An element whose sprite comes from its friend id. Process clears it from its cell with the
 * visual flag and raises no event of its own.
 */
using Assets.game.match3.model.elements.behaviours.simple;
using Assets.game.match3.model.events;

using assets.framework.core.repositories;

namespace Assets.game.match3.model.elements.behaviours.other
{
    public class TimeInc : ElementBase
    {
        public TimeInc(string id,
                         RawNode rawNode,
                         ElementEvent elementEvent,
                         RawNode param,
                         Match3Map map,
                         Match3Cell cell) : base(id, rawNode, elementEvent, param, map, cell)
        {
            BaseRules[ActionType.Cooldown] = false;

            // GetString is called with no default, so a missing "friendId" is passed on as
            // whatever GetString returns.
            FriendId = param.GetString("friendId");
            SpriteKey = FriendId;

            CurrentCategory = elementEvent.oUseTimeInc;
        }

        protected override void Process()
        {
            Cell.ClearElement(visually: true);
        }
    }
}
