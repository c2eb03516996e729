using Assets.framework.models.heroes;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// The hero is not bought yet: the card shows his price and the button opens the unlock panel.
	/// </summary>
	public class BuyHeroState : HeroState
	{
		public BuyHeroState(StateManager stateManager, Hero hero, UiHeroController heroController)
			: base(stateManager, hero, heroController)
		{
		}

		public override void InState()
		{
			ShowPrice(Hero.Price);
			SetButton("ui-unlock", OnButtonClick);
		}

		private void OnButtonClick(GameObject go)
		{
			// The tavern does not check for an unlock panel that is already open.
			if (HeroController.Tavern.HeroBuyView == null)
			{
				HeroController.Tavern.ShowBuyHeroView(Hero);
			}
		}

		protected override void OnClear()
		{
			HeroController.PricePlace.SetActive(false);
			HeroController.Tavern.HideBuyHeroView();
			// The figure of a hero that is not bought is drawn dark; once bought it is drawn anew.
			if (Hero.Bought)
			{
				HeroController.ReloadHero();
			}
		}
	}
}
