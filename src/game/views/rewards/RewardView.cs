/*
 * Base display data for a reward, built through the factory by reward type, with subclasses
 * filling the properties. Each view starts with itself as the only entry of RewardsView. Composite
 * and random views rewrite that list to hold the views to show.
 */
using System.Collections.Generic;
using Assets.game.stateManager;
using assets.framework.models.rewards;

namespace Assets.game.views.rewards
{
	public class RewardView
	{
		public List<RewardView> RewardsView = new List<RewardView>();

		public RewardView(StateManager stateManager, Reward reward)
		{
		    // All three flags default to true; only a RequirementReward can clear
		    // RequirementPassed, by checking its requirement at construction.
		    RequirementPassed = true;
		    ShowChestReward = true;
		    FbConnectionReward = true;

            if (reward is RequirementReward)
		        RequirementPassed = ((RequirementReward)reward).Requirement.Check();

		    RewardsView.Add(this);
		}

        public string ResourceId { get; protected set; }
		public string IconSmall { get; protected set; }
		public string IconMedium { get; protected set; }
		public string IconLarge { get; protected set; }
		public string FlyingIcon { get; protected set; }
		public string CollectedIcon { get; protected set; }
		public string BoosterId { get; protected set; }
		public int Amount { get; protected set; }
		public bool Hidden { get; protected set; }
		public bool RequirementPassed { get; protected set; }
	    public bool ShowChestReward { get; protected set; }
	    public bool FbConnectionReward { get; protected set; }
		public string StoreCaptionText { get; protected set; }
		public string StoreCaptionDescription{ get; protected set; }
		public string StoreCaptionIcon { get; protected set; }
		public string ShopPrefab { get; protected set; }
	}
}
