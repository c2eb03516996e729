using Assets.framework.models.heroes;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// The hero can fight. A hero that is not hired shows the hire price; the button hires him
	/// and then looks for an opponent.
	/// </summary>
	public class BattleReadyState : HeroState
	{
		private bool _findAfterHire;

		public BattleReadyState(StateManager stateManager, Hero hero, UiHeroController heroController)
			: base(stateManager, hero, heroController)
		{
		}

		public override void InState()
		{
			_findAfterHire = false;
			ShowHire();
			SetButton("ui-attack", OnButtonClick);
		}

		/// <summary>
		/// Called on every hire of this hero, whatever the current state.
		/// </summary>
		public void OnHire()
		{
			if (!_findAfterHire)
			{
				return;
			}
			_findAfterHire = false;
			ShowHire();
			HeroController.SetState(HeroStatesController.HeroStates.FindMatch);
		}

		private void ShowHire()
		{
			if (Hero.Hired)
			{
				HeroController.PricePlace.SetActive(false);
				HeroController.HeroViewController.FindMatchWaitAnimation();
			}
			else
			{
				ShowPrice(Hero.CurrentLevel.HirePrice);
				HeroController.HeroViewController.RandomIdleAnimations();
			}
		}

		private void OnButtonClick(GameObject go)
		{
			// Another hero is already looking for an opponent.
			if (HeroController.PvPLocked)
			{
				return;
			}
			// The tutorial's battle is scripted and asks for no hire.
			if (Hero.Hired || StateManager.TutorialDirector.IsEnabled)
			{
				HeroController.SetState(HeroStatesController.HeroStates.FindMatch);
				return;
			}
			var hirePrice = Hero.CurrentLevel.HirePrice;
			if (hirePrice.Check())
			{
				_findAfterHire = true;
				Hero.Hire();
			}
			// The shop opens on the resource that the hire price asks for.
			else if (ShowPrice(hirePrice).IdResource == "crystals")
			{
				HeroController.ShowTransactionsViewCry();
			}
			else
			{
				HeroController.ShowTransactionsViewGold();
			}
		}

		protected override void OnClear()
		{
			_findAfterHire = false;
			HeroController.PricePlace.SetActive(false);
		}
	}
}
