using System;
using System.Collections.Generic;
using assets.framework.core.factories;
using Assets.framework.models.amountBuilders;
using Assets.framework.models.heroes;
using assets.framework.models.prices;
using Assets.game.stateManager;
using Assets.game.views.Prices;
using UnityEngine;

namespace Assets.game.views.Dialogs.uiTavern.HeroViewStates
{
	/// <summary>
	/// One state of a hero card in the tavern. InState sets the card up; OutState takes back what
	/// InState changed and then reports through OnOutState, so the controller can enter the next
	/// state.
	/// </summary>
	public abstract class HeroState
	{
		public Action OnOutState;

		protected readonly StateManager StateManager;
		protected readonly Hero Hero;
		protected readonly UiHeroController HeroController;

		private Timer _timer;
		private UiSkipRequirement _skipDialog;

		protected HeroState(StateManager stateManager, Hero hero, UiHeroController heroController)
		{
			StateManager = stateManager;
			Hero = hero;
			HeroController = heroController;
		}

		public abstract void InState();

		public void OutState()
		{
			Release();
			// The card button is left without a handler, so a click between two states does
			// nothing.
			HeroController.ButtonEvent.onClickCustom = null;
			OnClear();
			if (OnOutState != null)
			{
				OnOutState();
			}
		}

		/// <summary>
		/// Called when the card goes away; the card's widgets are not touched any more.
		/// </summary>
		public void Destroy()
		{
			Release();
			OnOutState = null;
		}

		/// <summary>
		/// Takes back what InState changed on the card.
		/// </summary>
		protected virtual void OnClear()
		{
		}

		/// <summary>
		/// Stops what the state runs apart from the card: its timer and its skip dialog.
		/// </summary>
		protected virtual void Release()
		{
			StopTimer();
			if (_skipDialog != null)
			{
				_skipDialog.Hide();
				_skipDialog = null;
			}
		}

		protected void SetButton(string textKey, UIEventListener.VoidDelegate onClick)
		{
			HeroController.ButtonPlace.SetActive(true);
			HeroController.Button.TextLabel.text = Localization.Get(textKey);
			HeroController.ButtonEvent.onClickCustom = onClick;
		}

		/// <summary>
		/// Shows the price on the card; red when the player cannot pay it now.
		/// </summary>
		protected PriceView ShowPrice(IPrice price)
		{
			var priceView = (PriceView)FactoryManager.Instance.Build<StateManager, IPrice>(typeof(PriceView), price.Type, StateManager, price);
			var content = StateManager.Views.ContentsView[priceView.IconSmall];
			HeroController.PriceSprite.atlas = StateManager.Display.LoadAtlas(content);
			HeroController.PriceSprite.spriteName = content.Sprite;
			HeroController.PriceLabel.text = priceView.Amount.ToString();
			HeroController.PriceLabel.color = price.Check() ? Color.white : Color.red;
			HeroController.PricePlace.SetActive(true);
			return priceView;
		}

		/// <summary>
		/// One tick of a countdown on the card: the time left, or, once it has run out, the
		/// hero's states again. False when it has run out.
		/// </summary>
		protected bool CountDown(int secondsLeft)
		{
			if (secondsLeft <= 0)
			{
				HeroController.UpdateHeroStates();
				return false;
			}
			HeroController.RestingTimeLabel.text = UiTavernController.ParsTimeDigits(secondsLeft);
			UpdateSkipDialog(secondsLeft);
			return true;
		}

		/// <summary>
		/// Calls onTick once a second until it returns false.
		/// </summary>
		protected void StartTimer(Func<bool> onTick)
		{
			StopTimer();
			if (onTick())
			{
				_timer = Timer.Create(1f, () =>
				{
					if (!onTick())
					{
						StopTimer();
					}
				}, false);
			}
		}

		private void StopTimer()
		{
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
		}

		/// <summary>
		/// Offers to pay crystals for the seconds left; onSkip runs once the player has confirmed
		/// and can pay.
		/// </summary>
		protected void ShowSkipDialog(PriceBuilder priceBuilder, int secondsLeft, Action onSkip)
		{
			if (_skipDialog != null)
			{
				return;
			}
			var model = new UiHeroSkipForCrystalsDialog(StateManager, priceBuilder, secondsLeft, Localization.Get("ui-finish_now"));
			_skipDialog = StateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object> { { "dialogModel", model } }) as UiSkipRequirement;
			_skipDialog.OnConfirmed += confirmed =>
			{
				if (confirmed)
				{
					onSkip();
				}
			};
			_skipDialog.OnDestroyedDialog += () => { _skipDialog = null; };
		}

		/// <summary>
		/// Keeps the open skip dialog's price in step with the time left.
		/// </summary>
		protected void UpdateSkipDialog(int secondsLeft)
		{
			if (_skipDialog != null)
			{
				((UiHeroSkipForCrystalsDialog)_skipDialog.DialogModel).SetTimeSkip(secondsLeft);
			}
		}
	}
}
