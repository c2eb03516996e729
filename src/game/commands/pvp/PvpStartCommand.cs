/*
 * Sends the chosen hero's id as the payload when a PvP battle starts, then reports the start to
 * GameAnalyticsManager; a null Hero in the params throws before Value is set.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.pvp_maps.modelEvent.modelParams;

namespace Assets.game.commands.pvp
{
    public class PvpStartCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public PvpStartCommand(CoreParams cp, IModelParams modelParams)
        {
            var pvpBattleStartParams = (PvpBattleStartParams)modelParams;
            
            Value = new Dictionary<string, object>
            {
                {"hero", pvpBattleStartParams.Hero.Id},
            };
            
            GameAnalyticsManager.Instance.SendCrystalsUpdate("pvp_battle_started", "pvp_battle");
        }
    }
}
