using Assets.framework.models.heroes;
using Assets.game.stateManager;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// The upgrade panel of the hero is open; leaving the state closes it.
	/// </summary>
	public class ShowUpgradeState : HeroState
	{
		public ShowUpgradeState(StateManager stateManager, Hero hero, UiHeroController heroController)
			: base(stateManager, hero, heroController)
		{
		}

		public override void InState()
		{
			HeroController.ShowHeroInfoView();
		}

		protected override void OnClear()
		{
			HeroController.Tavern.HideHeroInfoView();
		}
	}
}
