/*
 * Uses the social connect key itself as the payload key, mapped to its value, so a null Key makes
 * the dictionary initializer throw ArgumentNullException.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.social_connect;

namespace Assets.game.commands.social_connect
{
    public class SocialConnectChangeTokenCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public SocialConnectChangeTokenCommand(CoreParams cp, IModelParams modelParams)
        {
            var param = (SocialConnectParam) modelParams;
            
            Value = new Dictionary<string, object>
            {
                {param.Key, param.Value},
            };
        }
    }
}
