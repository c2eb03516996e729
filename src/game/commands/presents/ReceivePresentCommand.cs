/*
 * Builds the request payload for a received present from the Present on cp.stack and the
 * PresentParams, exposes it as Value, then reports the event to GameAnalyticsManager.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.presents;

namespace Assets.game.commands.presents
{
    public class ReceivePresentCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public ReceivePresentCommand(CoreParams cp, IModelParams modelParams)
        {
            // A direct cast, so params of any other type throw InvalidCastException before Value
            // is set.
            var receivePresentParams = (PresentParams) modelParams;
            var present = cp.stack.GetSelf<Present>();

            Value = new Dictionary<string, object>
            {
                {"present", present.Id},
                {"friend", receivePresentParams.TargetUserId},
                {"time", receivePresentParams.PresentTs},
            };
            
            GameAnalyticsManager.Instance.SendCrystalsUpdate("present_receive", present.Id);
        }
    }
}
