/*
 * Builds the request data for claiming an achievement reward from the quest on the stack and the
 * inner trigger of the composite trigger params, and reports a crystals update for the quest.
 */
using assets.framework.commands;
using assets.framework.core.events;
using Assets.framework.models.quests.triggers;
using Assets.framework.models.quests;
using Assets.game.bundles.repositories;
using System.Collections.Generic;

namespace Assets.game.commands.achievements {
    public class ClaimAchievementRewardCommand : ICommand {
        public ClaimAchievementRewardCommand(CoreParams cp, IModelParams modelParams) {
            Quest quest = cp.stack.Get<Quest>();
            // This is a direct cast, so params of any other type throw InvalidCastException.
            CompositeTriggerParams trigger = (CompositeTriggerParams)modelParams;

            Value = new Dictionary<string, object>() {
          { "quest", quest.Id },
          { "trigger", trigger.InnerTrigger.Id }
        };

            GameAnalyticsManager.Instance.SendCrystalsUpdate("achievement_complete", quest.Id);
        }

        public Dictionary<string, object> Value {
            get;
            private set;
        }
    }
}
