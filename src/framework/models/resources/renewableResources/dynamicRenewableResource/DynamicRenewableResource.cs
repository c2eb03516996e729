/*
 * Renewable resource whose recovery settings depend on a level. Each level under the description's
 * "resources" node supplies a recovery time, a step, a renewable maximum and a set-amount reward.
 * The amount grows in DynamicRenewableResourceModel. Collect moves the amount into the target of
 * that reward and keeps whatever did not fit. SetLevel switches the settings and restarts
 * accumulation from zero.
 */
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.rewards;
using assets.framework.models.users;
using Assets.framework.models.resources.renewableResources.dynamicRenewableResource;

namespace assets.framework.models.resources.renewableResources.dynamicRenewableResource {
    public class DynamicRenewableResource : LazyModel<DynamicRenewableResourceModel> {
        public DynamicRenewableResourceLevelInfo LevelResource;
        private RawNode _currentLevelNode;

        /// <summary>
        /// Without a currentLevelId, LevelResource and Reward stay null until SetLevel runs, so
        /// Amount and Collect cannot be used before then.
        /// </summary>
        public DynamicRenewableResource(string id, RawNode descrNode, RawNode initNode, string currentLevelId, DynamicRenewableResourceEvent resourceEvent, IUser user) : base(id, descrNode, initNode, resourceEvent, user) {
            DynamicRenewableResourceEvent = resourceEvent;
            if(currentLevelId != null) {
                RawNode resourcesNode = _descrNode.GetNode("resources", '/');
                _currentLevelNode = resourcesNode.GetNode(currentLevelId, '/');
                LevelResource = new DynamicRenewableResourceLevelInfo();
                ApplyLevel(currentLevelId);
            }
        }

        public DynamicRenewableResourceEvent DynamicRenewableResourceEvent { get; private set; }

        public SetAmountReward Reward { get; private set; }

        public int Amount {
            get { return Model.GetAmount(LevelResource.RenewableMaximum, LevelResource.RecoveryTime, LevelResource.RecoveryStep); }
        }

        public void SetLevel(string levelId, double ts) {
            // The old level id is the current level node's key, or "0" when no level has been
            // applied.
            string oldLevelId = _currentLevelNode != null ? _currentLevelNode.Key : "0";
            ApplyLevel(levelId);
            // Changing level discards the accumulated amount and restarts the clock at ts.
            Model.SetTs(ts);
            Event.Call(DynamicRenewableResourceEvent.level_changed, this, new DynamicRenewableResourceLevelParams(oldLevelId, levelId), _user);
        }

        /// <summary>
        /// Reads another level's settings without applying them or building its reward.
        /// </summary>
        public DynamicRenewableResourceLevelInfo GetLevelInfo(string levelId) {
            var levelInfo = new DynamicRenewableResourceLevelInfo();
            RawNode resourcesNode = _descrNode.GetNode("resources", '/');
            RawNode levelNode = resourcesNode.GetNode(levelId, '/');
            levelInfo.RecoveryTime = levelNode.GetInt("recovery_time");
            levelInfo.RenewableMaximum = levelNode.GetInt("renewable_maximum");
            levelInfo.RecoveryStep = levelNode.GetInt("recovery_step");
            return levelInfo;
        }

        private void ApplyLevel(string levelId) {
            if(LevelResource == null) {
                LevelResource = new DynamicRenewableResourceLevelInfo();
            }
            RawNode resourcesNode = _descrNode.GetNode("resources", '/');
            _currentLevelNode = resourcesNode.GetNode(levelId, '/');
            LevelResource.RecoveryTime = _currentLevelNode.GetInt("recovery_time");
            LevelResource.RenewableMaximum = _currentLevelNode.GetInt("renewable_maximum");
            LevelResource.RecoveryStep = _currentLevelNode.GetInt("recovery_step");
            // The reward is rebuilt for each applied level from that level's "reward" node.
            Reward = FactoryManager.Instance.Build<SetAmountReward>(_currentLevelNode.GetNode("reward", '/'), _user);
        }

        public void Collect() {
            int amount = Amount;
            Reward.SetAmount(Amount);
            // The cast requires the level's reward to return a LimitedResourceRewardResult, whose
            // amount is the part that did not fit.
            var result = (LimitedResourceRewardResult) Reward.Award();
            // That leftover stays in the model, and the event reports the amount minus the
            // leftover. With 10 ready and 3 not fitting, 3 is kept and 7 is reported as collected.
            Model.Set(result.Amount, LevelResource.RecoveryTime);
            Event.Call(DynamicRenewableResourceEvent.collected, this, new DynamicRenewableResourceCollectedParams(amount - result.Amount), _user);
        }

        protected override DynamicRenewableResourceModel Factory() {
            return new DynamicRenewableResourceModel(_initNode.GetInt("amount"), _initNode.GetInt("ts"));
        }

        public override void Initialization() {}
    }
}
