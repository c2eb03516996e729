/*
 * Reports changes in the player's crystal count to GameAnalytics. Two baselines are kept: one for
 * resource-flow events and one for design events. Each send reports the difference from its own
 * baseline and then moves only that baseline. The constructor stores the latest instance in a
 * static field and needs the player's "crystals" resource to be loaded already.
 */
namespace Assets.game
{
    using GameAnalyticsSDK;

    public class GameAnalyticsManager
    {
        public static GameAnalyticsManager Instance;
        private Assets.game.stateManager.StateManager _stateManager;
        private int _lastCrystalsCount = 0;
        private int _lastCrystalsCountFlow = 0;

        public GameAnalyticsManager(Assets.game.stateManager.StateManager stateManager)
        {
            Instance = this;
            this._stateManager = stateManager;
            this._lastCrystalsCount = this._stateManager.Player.StaticResources["crystals"].Amount;
            this._lastCrystalsCountFlow = this._lastCrystalsCount;
        }

        /// <summary>
        /// The sign picks the flow type, and the amount sent is always positive. With a baseline of
        /// 100 and 130 now, it sends Source 30. With 80 now, it sends Sink 20. When nothing
        /// changed, nothing is sent.
        /// </summary>
        public void SendCrystalsUpdate(string actionType, string actionId)
        {
            int change = this._stateManager.Player.StaticResources["crystals"].Amount - this._lastCrystalsCountFlow;
            if (change != 0)
            {
                this._lastCrystalsCountFlow = this._stateManager.Player.StaticResources["crystals"].Amount;
                var flowType = change >= 0 ? GAResourceFlowType.Source : GAResourceFlowType.Sink;
                GameAnalytics.NewResourceEvent(flowType, "crystals", UnityEngine.Mathf.Abs(change), actionType, actionId);
            }
        }

        public static void SendDesignEvent(string eventKey)
        {
            GameAnalytics.NewDesignEvent(eventKey);
        }

        /// <summary>
        /// The event name starts with "CrystalsBought:" when crystalsPaid is false and
        /// "CrystalsPaid:" otherwise. Unlike the flow event, the signed change is attached as the
        /// value.
        /// </summary>
        public void SendCrystalsAmountChangedDesignEvent(string actionType, string actionId, bool crystalsPaid = true)
        {
            int change = this._stateManager.Player.StaticResources["crystals"].Amount - this._lastCrystalsCount;
            if (change != 0)
            {
                this._lastCrystalsCount = this._stateManager.Player.StaticResources["crystals"].Amount;
                GameAnalytics.NewDesignEvent((!crystalsPaid ? "CrystalsBought:" : "CrystalsPaid:") + actionType + ":" + actionId, change);
            }
        }
    }
}
