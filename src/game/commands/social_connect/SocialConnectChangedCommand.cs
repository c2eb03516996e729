/*
 * Sends a social connect change as fixed key and value entries, so unlike the token command the
 * Key is carried as data rather than used as a dictionary key.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.social_connect;

namespace Assets.game.commands.social_connect
{
    public class SocialConnectChangedCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public SocialConnectChangedCommand(CoreParams cp, IModelParams modelParams)
        {
            var param = (SocialConnectParam) modelParams;
            
            Value = new Dictionary<string, object>
            {
                {"key", param.Key},
                {"value", param.Value},
            };
        }
    }
}
