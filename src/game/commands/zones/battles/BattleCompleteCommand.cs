/*
 * Builds the payload for a completed PvE battle from the map, zone and battle on cp.stack plus the
 * new score. It adds extra, a hex hash over the score, a random int, the seed and a constant
 * string, and then reports the completion to GameAnalyticsManager.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.events;
using Assets.framework.models.pve_maps;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.game.commands.crypt.hash;

namespace Assets.game.commands.zones.battles
{
    public class BattleCompleteCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public BattleCompleteCommand(CoreParams cp, IModelParams modelParams)
        {
            var pveMap = cp.stack.Get<PveMap>();
            var zone = cp.stack.Get<Zone>();
            var battle = cp.stack.GetSelf<PveBattle>();
            var completeBattleParams = (CompleteBattleParams)modelParams;

            // The argument order is the score, then GetInt's result for the seed, then the seed;
            // this is the same layout as the PvP hash but with its own constant string.
            var extra = HexString.Get(completeBattleParams.NewScore.ToString(),
                              completeBattleParams.Random.GetInt(completeBattleParams.Random.GetSeed(), true).ToString(),
                              completeBattleParams.Random.GetSeed().ToString(), "REPLACE_WITH_BATTLE_SALT");

            Value = new Dictionary<string, object>
            {
                { "ts", assets.framework.models.time.TimeValue.GetUnixTime(0).ToString() },
                { "pve_map", pveMap.Id},
                { "zone", zone.Id},
                { "battle", battle.Id},
                { "score", completeBattleParams.NewScore},
                { "extra", extra},
            };
            
            GameAnalyticsManager.Instance.SendCrystalsUpdate("battle_complete", "battle");
        }
    }
}
