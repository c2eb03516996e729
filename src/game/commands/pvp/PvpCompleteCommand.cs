/*
 * Packs a finished PvP battle into a request payload with the stars, the damage percentages as
 * JSON, a hex hash over the stars and random values, and the replay. The replay is
 * zlib-compressed, encoded with keys from both players, Base64-encoded and embedded in the replay
 * node's JSON. The result is exposed as Value, and the completion is then reported to
 * GameAnalyticsManager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using assets.framework.core.events;
using assets.framework.core.repositories;
using Assets.framework.models.pvp_maps.modelEvent.modelParams;

namespace Assets.game.commands.pvp
{
    public class PvpCompleteCommand : assets.framework.commands.ICommand
    {
        public Dictionary<string, object> Value { get; private set; }
        
        public PvpCompleteCommand(CoreParams cp, IModelParams modelParams)
        {
            var pvpBattleCompleteParams = (PvpBattleCompleteParams)modelParams;
            // The hash input is the stars, then the int GetInt returns for the seed, then the seed
            // itself, then a constant string; changing their order or formatting changes extra.
            var extra = crypt.hash.HexString.Get(pvpBattleCompleteParams.StarsAmount.ToString(),
                              pvpBattleCompleteParams.Random.GetInt(pvpBattleCompleteParams.Random.GetSeed(), true).ToString(),
                              pvpBattleCompleteParams.Random.GetSeed().ToString(), "REPLACE_WITH_HASH_SALT");

            var cryptKeys = new List<string>();
            // The opponent's id goes in first and the current user's id second when the encoder
            // keys are built.
            cryptKeys.Add(pvpBattleCompleteParams.OpponentId);
            cryptKeys.Add(((IHasId)cp.user).Id);
            var encoder = new crypt.Encoder(cryptKeys, "REPLACE_WITH_REPLAY_KEY");
            var replayCompressed = Ionic.Zlib.ZlibStream.CompressString(pvpBattleCompleteParams.Replay);
            var replayCrypt = Convert.ToBase64String(encoder.Encode(replayCompressed));
            
            var replayNode = pvpBattleCompleteParams.ReplayNode;
            // Overwrites any existing replay entry on the node held by the params before it is
            // serialized.
            replayNode["replay"] = replayCrypt;

            var replayJson = fastJSON.JSON.Instance.ToJSON(replayNode);
            
            Value = new Dictionary<string, object>
            {
                { "ts", assets.framework.models.time.TimeValue.GetUnixTime(0).ToString() },
                { "stars", pvpBattleCompleteParams.StarsAmount},
                { "damaged", fastJSON.JSON.Instance.ToJSON(pvpBattleCompleteParams.RewardsPercentage) },
                { "extra", extra},
                { "replay", replayJson},
                { "fuuu_factor", pvpBattleCompleteParams.FuuuFactor},
            };
            
            GameAnalyticsManager.Instance.SendCrystalsUpdate("pvp_battle_completed", "pvp_battle");
        }
    }
}
