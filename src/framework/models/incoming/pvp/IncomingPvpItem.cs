/*
 * Holds one incoming PvP record, keyed by the other user's id, with its points, time, hero,
 * optional replay, resources and stars. It subscribes to the battle's Started event so the record
 * can mark itself revenged when a battle against that same user begins.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using Assets.framework.models.pvp_maps.modelEvent.modelParams;
using Assets.framework.models.pvp_maps;

namespace Assets.framework.models.incoming.pvp
{
    public class IncomingPvpItem
    {
        public IncomingPvpItem(string id, RawNode rawNode, PvpBattle battle)
        {
            UserId = id;
            PvpPoints = rawNode.GetInt("pvp_cups", 0);
            // The "time" field is read as an int, not a long.
            Ts = rawNode.GetInt("time", 0);
            string replayString = rawNode.GetString("replay", string.Empty);
            // A replay is parsed only when the string is non-empty; otherwise Replay is null and
            // callers must check for it.
            Replay = !string.IsNullOrEmpty(replayString) ? new IncomingReplay(replayString) : null;
            IncomingHero = new IncomingHero(rawNode.GetNode("hero", '/'));
            Food = rawNode.GetInt("food", 0);
            Gold = rawNode.GetInt("gold", 0);
            Stars = rawNode.GetInt("stars", 0);
            // IsWin is true exactly when Stars is 0, so 0 stars gives true and 1 to 3 give false.
            // The setter is public, so callers can override it.
            IsWin = Stars == 0;
            Revenged = rawNode.GetInt("revenged", 0);
            // The "pvp" field is read as an int flag.
            FriendPvp = rawNode.GetInt("pvp", 0);

            // Every constructed item attaches its own handler, so each Started event is checked
            // against all loaded records.
            battle.Event.Attach(battle.PvpBattleEvent.Started, OnBattleStarted, "IncomingPvpItem -> Constructor");
        }

        public string UserId { get; private set; }
        public int PvpPoints { get; private set; }
        public int Ts { get; private set; }
        public IncomingHero IncomingHero { get; private set; }
        public IncomingReplay Replay { get; private set; }
        public int Food { get; private set; }
        public int Gold { get; private set; }
        public int Stars { get; private set; }
        public bool IsWin { get; set; }
        public int Revenged { get; private set; }
        public int FriendPvp { get; private set; }

        private void OnBattleStarted(CoreParams cp, IModelParams param)
        {
            // The cast assumes the Started event always carries PvpBattleStartParams.
            PvpBattleStartParams pvpBattleStartParams = (PvpBattleStartParams) param;
            if (pvpBattleStartParams.OpponentId == UserId)
            {
                // Only sets the flag in memory; no event is raised.
                Revenged = 1;
            }
        }
    }
}
