/*
 * Sends the ids of the PvE map, zone and battle when a battle starts, then reports the start to
 * GameAnalyticsManager.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.pve_maps;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;

namespace Assets.game.commands.zones.battles
{
    public class BattleStartCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public BattleStartCommand(CoreParams cp, IModelParams modelParams)
        {
            // The map and zone come from Get and the battle from GetSelf; each id in the payload
            // is read from the model these lookups return.
            var pveMap = cp.stack.Get<PveMap>();
            var zone = cp.stack.Get<Zone>();
            var battle = cp.stack.GetSelf<PveBattle>();

            Value = new Dictionary<string, object>
            {
                { "pve_map", pveMap.Id },
                { "zone", zone.Id},
                { "battle", battle.Id},
            };
            
            GameAnalyticsManager.Instance.SendCrystalsUpdate("battle_start", "battle");
        }
    }
}
