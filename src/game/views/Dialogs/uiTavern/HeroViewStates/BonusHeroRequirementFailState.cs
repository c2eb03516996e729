using Assets.framework.models.heroes;
using Assets.game.stateManager;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// A bonus hero that the player has not got: the card tells how to get him, from the hero's
	/// info text.
	/// </summary>
	public class BonusHeroRequirementFailState : RequirementFailState
	{
		public BonusHeroRequirementFailState(StateManager stateManager, Hero hero, UiHeroController heroController)
			: base(stateManager, hero, heroController)
		{
		}

		protected override string GetRequirementText()
		{
			return Localization.Get(StateManager.Views.HeroesView[Hero.Id].Info);
		}
	}
}
