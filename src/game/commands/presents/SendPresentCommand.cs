/*
 * Builds the payload for sending a present, which holds the present id and the target user, from
 * the Present on cp.stack, then reports the send to GameAnalyticsManager.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.presents;

namespace Assets.game.commands.presents
{
    public class SendPresentCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public SendPresentCommand(CoreParams cp, IModelParams modelParams)
        {
            var presentParams = (PresentParams) modelParams;
            var present = cp.stack.GetSelf<Present>();

            // Unlike the receive payload, no time entry is included.
            Value = new Dictionary<string, object>
            {
                {"present", present.Id},
                {"friend", presentParams.TargetUserId},
            };
            
            GameAnalyticsManager.Instance.SendCrystalsUpdate("present_send", present.Id);
        }
    }
}
