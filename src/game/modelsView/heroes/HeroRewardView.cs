/*
 * Builds the reward view for a hero reward. It takes the hero from the pinned reward's result and
 * looks up that hero's view by id. It then uses the hero's full icon for the large, medium and
 * small icons.
 */
using UnityEngine;
using Assets.game.stateManager;
using assets.framework.models.rewards;
using Assets.game.views.rewards;

namespace Assets.game.modelsView.heroes
{
	public class HeroRewardView : RewardView
	{
		#region =========== Init ====================
    	public HeroRewardView( StateManager stateManager, Reward reward ) : base( stateManager, reward )
		{
			// The pinned result must be a Hero, and HeroesView must contain its Id.
			var hero = reward.PinReward().PathResult.GetResult<Assets.framework.models.heroes.Hero>();
			var heroView = stateManager.Views.HeroesView[hero.Id];
			IconLarge 	= heroView.IconFull;
			IconMedium 	= heroView.IconFull;
			IconSmall 	= heroView.IconFull;
		}
		#endregion
	}
}
