/*
 * Offers one extra builder for purchase. Init picks the first construction slot in builder map "0"
 * that is not yet bought and whose requirement passes. It then builds a price view for that slot's
 * cost and sets up a buy button showing the amount and the currency icon. Clicking buys the
 * builder if the price is affordable; otherwise it opens the transactions dialog and retries the
 * purchase once that dialog is destroyed.
 */
using System.Collections.Generic;
using assets.framework.core.factories;
using Assets.game.Components;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.Prices;
using Assets.game.stateManager.display;
using Assets.framework.models.map;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
	public class UIExtraBuildersView : UiDialogController
	{
		public GameObject ButtonPlacer;
		public GameObject ImagePlacer;
		public Vector2 SizeIcon;
		private CurrentConstruction _builder;

		protected override void Init()
		{
			base.Init();

			// Stops at the first match in dictionary order. At least one match must exist, because
			// _builder's price is read right after the loop.
			foreach (KeyValuePair<string, CurrentConstruction> currentConstruction in StateManager.Player.BuilderMaps["0"].CurrentConstructions)
			{
				if (!currentConstruction.Value.Bought && currentConstruction.Value.Requirement.Check())
				{
					_builder =  currentConstruction.Value;
					break;
				}
			}

			// The factory picks the price view class from the price's Type; the view's IconMedium
			// names the content entry used for the icon.
			PriceView price = (PriceView) FactoryManager.Instance.Build<StateManager, assets.framework.models.prices.IPrice> (typeof (PriceView), _builder.Price.Type, StateManager, _builder.Price);
			ContentView iconContentView = StateManager.Views.ContentsView[price.IconMedium];
			UIAtlas atlas = StateManager.Display.LoadAtlas(iconContentView);

			DialogBackground.TitleLabel.text = Localization.Get("ui-extrabuilder_name");			

			ButtonPlacer buttonPlacer = ButtonPlacer.GetComponent<ButtonPlacer>();
			// The prefab name is built from the placer's size and type, as "button_" + size + "_"
			// + type.
			GameObject button = StateManager.Display.AddChild(ButtonPlacer, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);

			UiButtonIconTextController uiButton = button.GetComponent<UiButtonIconTextController>();
			uiButton.Init(StateManager, buttonPlacer);
			uiButton.Label.text = price.Amount.ToString();
			uiButton.IconSprite.atlas = atlas;
			uiButton.IconSprite.spriteName = iconContentView.Sprite;
			UIEventListener.Get(button).onClickCustom += OnButtonClick;
		}

		private void OnButtonClick(GameObject go)
		{
			if(_builder.Price.Check())
			{
				_builder.Buy();
				GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("extra_builders", "buy_extra_builder", true);
				Hide();
			}
			else
			{
				DisplayManager display = StateManager.Display;
				// Desktop and mobile use different transaction dialog prefabs.
				string dialogName = (!ScreenInfo.IsMobile) ? "UITransactionsView" : "UITransactionsView_Mobile";
				UiDialogController uiDialogController =  display.ShowDialog(dialogName, new Dictionary<string, object> { {"resourceView", "crystals"} });
				// Runs when the transactions dialog closes. The analytics event is sent in every
				// case, and the builder is bought only if the price check now passes.
				uiDialogController.OnDestroyedDialog += delegate {
					GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("extra_builders", "to_buy_extra_builder", false);

					if (_builder.Price.Check())
					{
						_builder.Buy();
						GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("extra_builders", "buy_extra_builder", true);
						Hide ();
					}
				};
			}
		}
	}
}
