using System;
using assets.framework.models.time;
using Assets.framework.models.heroes;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// The hero trains for his new level. Only one hero trains at a time, so the other heroes'
	/// upgrades are locked meanwhile; the button skips the training for crystals.
	/// </summary>
	public class UpgradeCooldownState : HeroState
	{
		public UpgradeCooldownState(StateManager stateManager, Hero hero, UiHeroController heroController)
			: base(stateManager, hero, heroController)
		{
		}

		public override void InState()
		{
			// The level has changed: the card and the figure show the new one.
			HeroController.UpdateInfo();
			HeroController.ReloadHero();
			HeroController.HeroViewController.UpgradeAnimation();
			HeroController.Tavern.LockUpgrade(Hero.Id, true, Localization.Get("ui-tavern_busy"));
			HeroController.RestingTimeGo.SetActive(true);
			SetButton("ui-finish_now", OnButtonClick);
			StartTimer(() => CountDown(SecondsLeft()));
		}

		/// <summary>
		/// Rounded up, so it is above zero exactly while the hero model counts the time as running.
		/// </summary>
		private int SecondsLeft()
		{
			return (int)Math.Ceiling(Hero.CurrentLevel.UpgradeTime + Hero.UpgradeTs - TimeValue.GetUnixTime());
		}

		private void OnButtonClick(GameObject go)
		{
			ShowSkipDialog(Hero.CurrentLevel.SkipUpgradePriceBuilder, SecondsLeft(), Hero.SkipUpgrade);
		}

		protected override void OnClear()
		{
			HeroController.RestingTimeGo.SetActive(false);
			HeroController.Tavern.LockUpgrade(Hero.Id, false, string.Empty);
		}
	}
}
