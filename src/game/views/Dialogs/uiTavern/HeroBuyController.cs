/*
 * Runs the unlock panel for a hero that has not been bought yet. Init builds a close button, a
 * damage-modifier tooltip, a price button and the booster icons, then fills the labels and
 * positions the widget. The price button shows the price icon and amount, coloured red when the
 * player cannot pay. Clicking buy calls Hero.Buy when the price check passes, and otherwise opens
 * the crystals transactions dialog. DoDestroy fades the widget out before destroying it, and
 * OnDestroy cleans up the tooltip and boosters only if Init finished.
 */
using System;
using System.Collections.Generic;
using Assets.framework.models.heroes;
using assets.framework.models.prices;
using Assets.game;
using Assets.game.logger;
using Assets.game.modelsView.content;
using Assets.game.modelsView.heroes;
using Assets.game.stateManager.display;
using Assets.game.views.Buttons;
using Assets.game.views.Prices;
using Assets.game.views.Widgets;
using UnityEngine;
using Assets.game.Components;

namespace Assets.game.views.Dialogs.uiTavern
{
	public class HeroBuyController : MonoBehaviour
	{
		/// <summary>
		/// Raised by the close button with this controller as its argument, so the owner decides
		/// what to close.
		/// </summary>
		public Action<HeroBuyController> CloseClicked;
		public GameObject Widget;
		public GameObject BuyButtonPlace;
		public GameObject CloseButtonPlace;
		public GameObject TimerObject;
		public UILabel BuyLabel;
		public UILabel NameLabel;
		public GameObject DamageModiferPlacer;
		public UILabel DamageModiferLabel;
		public UIGrid BoostersGrid;

		[HideInInspector]
		public UiButtonIconTextController BuyButton;

		private HeroView _heroView;
		private Assets.game.stateManager.StateManager _stateManager;
		private List<UIBoosterView> _boosters = new List<UIBoosterView>();
		private bool _buttonLock;
		private bool _isInitialized;
		public Hero CurrentHero { get; private set; }
		private Assets.game.views.Widgets.UiAnimatedTooltip _tooltipDamageModifer;

		public void Init(Assets.game.stateManager.StateManager stateManager, Hero hero)
		{
			CurrentHero = hero;
			_stateManager = stateManager;
			_heroView = _stateManager.Views.HeroesView[CurrentHero.Id];

			TimerObject.SetActive(false);

			BuyLabel.text = Localization.Get("ui-unlock", string.Empty);

			var closeButton = _stateManager.Display.AddChild(CloseButtonPlace, "close_button");
			var easyButton = closeButton.GetComponent<Assets.game.views.Buttons.UiButtonController>();
			easyButton.Init(_stateManager, null);
			// Uses += so any listeners already on the button are kept. The buy button below uses
			// =, which replaces its listeners.
			UIEventListener.Get(closeButton).onClickCustom += go =>
			{
				if (CloseClicked != null)
				{
					CloseClicked(this);
				}
			};

			_tooltipDamageModifer = _stateManager.Display.LoadTooltip(DamageModiferPlacer.transform, 
				DamageModiferPlacer.GetComponent<BoxCollider>(), TooltipOrientation.Top);

			_tooltipDamageModifer.SetOffset(new Vector3(0, 50));

			var buyButtonPlacer = BuyButtonPlace.GetComponent<Assets.game.views.Buttons.ButtonPlacer>();
			// The prefab name is composed from the placer's settings as "button_" + ButtonSize +
			// "_" + ButtonType.
			BuyButton = _stateManager.Display.AddChild(BuyButtonPlace, "button_" + buyButtonPlacer.ButtonSize
				+ "_" + buyButtonPlacer.ButtonType).GetComponent<UiButtonIconTextController>();
			BuyButton.Init(_stateManager, buyButtonPlacer);
			UIEventListener.Get(BuyButton.gameObject).onClickCustom = OnBuyClick;
			BuyButton.GetComponent<UIWidget>().depth = 50;

			SetBoosters();
			UpdateInfo();
			OnChangeOrientation();
			_isInitialized = true;
		}

		public void UpdateInfo()
		{
			NameLabel.text = Localization.Get(_heroView.Name, string.Empty);

			// The damage modifier is always read from level key "0".
			var levelView = _stateManager.Views.HeroesView[CurrentHero.Id].Levels["0"];
			DamageModiferLabel.text = levelView.DamageModifer.ToString();
			_tooltipDamageModifer.Title = string.Format(Localization.Get("ui-hero_damage_modifer", string.Empty), DamageModiferLabel.text);
			SetPriceButtonParams();
		}

		/// <summary>
		/// Builds a PriceView through the factory, keyed by price.Type, to get the icon and amount.
		/// The amount turns red whenever price.Check() fails.
		/// </summary>
		private void SetPriceButtonParams()
		{
			var price = CurrentHero.Price;
			var priceView = (PriceView)assets.framework.core.factories.FactoryManager.Instance
				.Build<Assets.game.stateManager.StateManager, IPrice>(typeof(PriceView), price.Type, _stateManager, price);
			var content = _stateManager.Views.ContentsView[priceView.IconMedium];
			BuyButton.IconSprite.spriteName = content.Sprite;

			BuyButton.TextLabel.text = priceView.Amount.ToString();
			BuyButton.TextLabel.color = price.Check() ? Color.white : Color.red;
		}

		/// <summary>
		/// Destroys earlier booster views first, so calling it again does not duplicate icons.
		/// Boosters come from the highest level, whose key is Count() - 1 as a string; three
		/// levels, for example, read key "2".
		/// </summary>
		private void SetBoosters()
		{
			foreach (var booster in _boosters)
				Destroy(booster.gameObject);
			_boosters.Clear();
			var lastIndex = CurrentHero.Levels.Count() - 1;
			List<string> boosters = CurrentHero.Levels[lastIndex.ToString()].Boosters;

			foreach (var boosterItem in boosters)
			{
				var uiBoosterView = _stateManager.Display.AddChild(BoostersGrid.gameObject, "UIBoosterView").GetComponent<UIBoosterView>();
				uiBoosterView.Init(_stateManager, boosterItem, false, TooltipOrientation.Top);
				_boosters.Add(uiBoosterView);
			}

			BoostersGrid.Reposition();
		}

		public void OnBuyClick(GameObject go)
		{
			// _buttonLock blocks repeated clicks. It stays set after a successful Buy and is
			// released only when the player cannot pay, so another attempt is possible after
			// visiting the transactions dialog.
			if (_buttonLock)
			{
				return;
			}
			_buttonLock = true;
			
			if(CurrentHero.Price.Check())
			{
				CurrentHero.Buy();
				GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("hero_bought", CurrentHero.Id, true);
			}
			else
			{
				_buttonLock = false;
				
				// Desktop and mobile use different dialog prefabs, and both open on the crystals
				// resource.
				var dialog = _stateManager.Display.ShowDialog(!ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile", new Dictionary<string, object>()
				{
					{"resourceView", "crystals"}
				});
				
				// The analytics event is sent when the transactions dialog closes, not when it
				// opens.
				dialog.OnDestroyedDialog += () =>
				{
					GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("hero_buy_controller", "to_buy_hero", false);
				};
			}
		}

		public void OnChangeOrientation()
		{
			Widget.transform.localPosition = ScreenInfo.IsHorizontal ? new Vector3(230, -20) : new Vector3(0, -20);
		}

		/// <summary>
		/// Fades the widget from opacity 1 to 0 over 0.1 s. The object is destroyed from the
		/// tween's finished callback, not immediately.
		/// </summary>
		public void DoDestroy()
		{
			TweenAlpha tweenAlpha = Widget.GetComponent<TweenAlpha>();

			tweenAlpha.AddOnFinished(() =>
			{
				Destroy(gameObject);
			}, true);

			tweenAlpha.from = 1;
			tweenAlpha.to = 0;
			tweenAlpha.duration = 0.1f;
			tweenAlpha.ResetToBeginning();
			tweenAlpha.PlayForward();
		}
		
		private void OnDestroy()
		{
			// Skips cleanup when Init never ran, because the tooltip and boosters would not exist
			// yet.
			if(!_isInitialized)
			{
				return;
			}
			
			StopAllCoroutines();
			
			if(_tooltipDamageModifer != null)
			{
				Destroy(_tooltipDamageModifer.gameObject);
			}

			foreach (var booster in _boosters)
			{
				Destroy(booster);
			}

			_boosters.Clear();
		}
    }
}
