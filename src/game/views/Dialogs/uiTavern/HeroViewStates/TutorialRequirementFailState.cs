using Assets.framework.models.heroes;
using Assets.game.stateManager;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// During the tutorial only the first hero can be used; the others have neither the battle
	/// button nor the upgrade.
	/// </summary>
	public class TutorialRequirementFailState : HeroState
	{
		public TutorialRequirementFailState(StateManager stateManager, Hero hero, UiHeroController heroController)
			: base(stateManager, hero, heroController)
		{
		}

		public override void InState()
		{
			HeroController.ButtonPlace.SetActive(false);
			HeroController.SetHeroUpgradeLock(true, string.Empty);
		}

		protected override void OnClear()
		{
			HeroController.SetHeroUpgradeLock(false, string.Empty);
			HeroController.ButtonPlace.SetActive(true);
		}
	}
}
