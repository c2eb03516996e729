/*
 * Hero card state used while the hero's requirement is not met. Entering the state hides the
 * button area and shows a label whose text comes from a requirement string view. Clearing the
 * state reverses both steps, so the card goes back to its button layout once it leaves this state.
 */
using assets.framework.core.factories;
using Assets.framework.models.heroes;
using assets.framework.models.requirement;
using Assets.game.stateManager;
using Assets.game.views.requirements.requirementStrings;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// The hero's requirement is not met: the card has no button and tells what is missing.
	/// </summary>
	public class RequirementFailState : HeroState
	{
		public RequirementFailState(StateManager stateManager, Hero hero, UiHeroController heroController)
			: base(stateManager, hero, heroController)
		{
		}

		public override void InState()
		{
			HeroController.ButtonPlace.SetActive(false);
			HeroController.RequirementLabel.text = GetRequirementText();
			HeroController.RequirementObject.SetActive(true);
		}

		protected virtual string GetRequirementText()
		{
			// The requirement's Id() selects which RequirementStringView the factory builds,
			// passing it the state manager and the requirement. If the factory returns another
			// type, the cast throws InvalidCastException.
			var requirementStringView = (RequirementStringView)FactoryManager.Instance.Build<StateManager, IRequirement>(typeof(RequirementStringView), Hero.Requirement.Id(), StateManager, Hero.Requirement);
			return requirementStringView.RequirementShortString;
		}

		protected override void OnClear()
		{
			HeroController.RequirementObject.SetActive(false);
			HeroController.ButtonPlace.SetActive(true);
		}
	}
}
