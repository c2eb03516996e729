/*
 * Displays a wrapped reward as its inner reward. The view for the inner reward is built through
 * the factory, keyed by the inner reward's Type, and its display fields are copied onto this view.
 * Any amount roll or icon lookup therefore happens inside that inner view's constructor.
 */
using assets.framework.core.factories;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using Assets.game.stateManager;

namespace Assets.game.views.rewards {
	public class WrappedRewardView : RewardView {
		public WrappedRewardView(StateManager stateManager, WrappedReward reward) : base(stateManager, reward) {
			var innerReward          = reward.InnerReward;
			// The factory picks the RewardView subclass registered for innerReward.Type, so a
			// wrapped reward inside another is unwrapped by a further pass through this
			// constructor.
			var rewardView           = (RewardView) FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), innerReward.Type, stateManager, innerReward);
			this.IconLarge           = rewardView.IconLarge;
			this.IconMedium          = rewardView.IconMedium;
			this.IconSmall           = rewardView.IconSmall;
			this.Amount              = rewardView.Amount;
			this.Hidden              = rewardView.Hidden;
			this.CollectedIcon       = rewardView.CollectedIcon;
			this.FlyingIcon          = rewardView.FlyingIcon;
			this.ShopPrefab          = rewardView.ShopPrefab;
			this.BoosterId           = rewardView.BoosterId;
			this.ShowChestReward     = rewardView.ShowChestReward;
		}
	}
}
