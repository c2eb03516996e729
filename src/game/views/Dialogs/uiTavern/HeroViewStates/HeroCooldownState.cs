using System;
using assets.framework.models.time;
using Assets.framework.models.heroes;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// The hero rests after a battle. The card counts the rest down; the button skips it for
	/// crystals.
	/// </summary>
	public class HeroCooldownState : HeroState
	{
		public HeroCooldownState(StateManager stateManager, Hero hero, UiHeroController heroController)
			: base(stateManager, hero, heroController)
		{
		}

		public override void InState()
		{
			HeroController.HeroViewController.CooldownAnimation();
			HeroController.RestingTimeGo.SetActive(true);
			SetButton("ui-finish_now", OnButtonClick);
			StartTimer(() => CountDown(SecondsLeft()));
		}

		/// <summary>
		/// Rounded up, so it is above zero exactly while the hero model counts the time as running.
		/// </summary>
		private int SecondsLeft()
		{
			return (int)Math.Ceiling(Hero.CurrentLevel.CooldownTime + Hero.CooldownTs - TimeValue.GetUnixTime());
		}

		private void OnButtonClick(GameObject go)
		{
			ShowSkipDialog(Hero.CurrentLevel.SkipCooldownPriceBuilder, SecondsLeft(), Hero.SkipCooldown);
		}

		protected override void OnClear()
		{
			HeroController.RestingTimeGo.SetActive(false);
		}
	}
}
