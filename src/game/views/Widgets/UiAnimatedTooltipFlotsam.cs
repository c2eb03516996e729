/*
 * Shows an animated purchase popup for a flotsam item on the map, with one buy button that shows
 * the action's price amount and icon. Init looks up the action by the item view's ActionId, builds
 * the button and subscribes its click, and it must run before the other members. ChangeState
 * toggles the popup through Show and Hide triggers, and Update hides it when input lands on
 * anything but the button or the target. A buy click either performs the action and raises
 * OnClearFlotsam, refuses with a HUD message when the price exceeds a resource's capacity, or
 * opens a dialog to buy the shortfall and retries when that dialog closes.
 */
namespace Assets.game.views.Widgets
{
    using assets.framework.core.factories;
    using assets.framework.models.prices;
    using assets.framework.models.resources;
    using assets.framework.models.resources.limitedResources;
    using Assets.game.modelsView.content;
    using Assets.game.modelsView.map;
    using Assets.game.stateManager;
    using Assets.game.stateManager.display;
    using Assets.game.views.Buttons;
    using Assets.game.views.Dialogs;
    using Assets.game.views.Prices;
    using UnityEngine;
    using System;
    using System.Collections.Generic;

    public class UiAnimatedTooltipFlotsam : MonoBehaviour
    {
        public BoxCollider ButtonCollider { get; private set; }

        public ButtonPlacer BuyButtonPlacer;

        public UILabel TitleLabel;

        public Animator Animator;

        /// <summary>
        /// Raised after the action has been made from a buy click, including the retry after the
        /// dialog closes.
        /// </summary>
        public Action OnClearFlotsam;

        private StateManager _stateManager;

        private bool _isActive;

        private MapFlotsamView _itemView;

        private Assets.framework.models.actions.Action _action;

        private BoxCollider _targetCollider;

        private UiButtonIconTextController _buttonController;

        public void Init(BoxCollider targetCollider, StateManager stateManager, MapFlotsamView itemView)
        {
            _stateManager = stateManager;
            _itemView = itemView;

            _targetCollider = targetCollider;

            _action = _stateManager.Player.Actions[_itemView.ActionId];
            // The factory builds the PriceView keyed by the price type; its Amount and IconMedium
            // fill the button.
            PriceView price = FactoryManager.Instance.Build<StateManager, IPrice>(typeof(PriceView), _action.Price.Type, _stateManager, _action.Price) as PriceView;

            // The button is added under the placer, with a resource name formed from the placer's
            // ButtonSize and ButtonType.
            this._buttonController = (UiButtonIconTextController)_stateManager.Display.AddChild(this.BuyButtonPlacer.gameObject, string.Format("button_{0}_{1}",
                                                                                                                              this.BuyButtonPlacer.ButtonSize,
                                                                                                                              this.BuyButtonPlacer.ButtonType)).GetComponent<UiButtonIconTextController>();
            // UIDragScrollView lets a drag that starts on the button move the enclosing scroll
            // view.
            this._buttonController.gameObject.AddComponent<UIDragScrollView>();
            this._buttonController.Init(_stateManager, this.BuyButtonPlacer);

            _buttonController.TextLabel.text = GameHelper.GetDigitString(price.Amount, "\u2009");
            // Update compares the last hit collider against this one and the target to decide
            // whether input landed elsewhere.
            this.ButtonCollider = _buttonController.gameObject.GetComponent<BoxCollider>();

            ContentView view = _stateManager.Views.ContentsView[price.IconMedium];
            UIAtlas atlas = _stateManager.Display.LoadAtlas(view);

            this._buttonController.Icon.atlas = atlas;
            this._buttonController.Icon.spriteName = view.Sprite;

            UpdateButtonTextColor();

            UIEventListener.Get(this._buttonController.gameObject).onClickCustom += OnBuyClick;
        }

        private void UpdateButtonTextColor()
        {
            // White text with a black effect means the action can be taken now; red on dark red
            // means the requirement or the price check fails.
            if (_action.Requirement.Check() && _action.Price.Check())
            {
                this._buttonController.TextLabel.color = Color.white;
                this._buttonController.TextLabel.effectColor = Color.black;
            }
            else
            {
                this._buttonController.TextLabel.color = Color.red;
                this._buttonController.TextLabel.effectColor = new Color(0.6f, 0f, 0f);
            }
        }

        public void ChangeState()
        {
            if (_isActive)
            {
                this.Animator.ResetTrigger("Show");
                this.Animator.SetTrigger("Hide");
            }
            else
            {
                // Color is refreshed on every show, so it reflects resources at that moment and
                // not only at Init.
                UpdateButtonTextColor();

                this.Animator.ResetTrigger("Hide");
                this.Animator.SetTrigger("Show");
            }

            _isActive = !_isActive;
        }

        private void OnBuyClick(GameObject go)
        {
            // Both checks passing is the only path that performs the action.
            if (_action.Requirement.Check() && _action.Price.Check())
            {
                this._action.Make();

               GameAnalyticsManager.SendDesignEvent("Flotsam:Clear");

                if (this.OnClearFlotsam != null)
                {
                    this.OnClearFlotsam();
                }

                return;
            }

            // Назначение - модель продукта
            PriceView price = FactoryManager.Instance.Build<StateManager, IPrice>(typeof(PriceView), this._action.Price.Type, this._stateManager, this._action.Price) as PriceView;

            // Если продукта больше, чем вмещает ресурс или его улучшения
            Dictionary<string, LimitedResource> resource = price.GetResource<LimitedResource>();

            // If any limited resource's Maximum plus Boost is below the price amount, buying the
            // difference cannot help. Example: Maximum 100 and Boost 20 give 120, so a price of
            // 150 shows the capacity message and no dialog opens.
            foreach (var element in resource)
            {
                int maximum = element.Value.Maximum + element.Value.Boost;

                if (maximum < price.Amount)
                {
                    _stateManager.Display.ShowHUDText(Localization.Get("ui-price_bigger_capacity_flotsam"), Color.red, new Vector3(100, 300, 0));

                    return;
                }
            }

            // Every capacity fits, so the purchase dialog is offered with the action's price as
            // its model.
            var data = new UiBuyForCrystalsDialog(this._stateManager, this._action.Price);
            var uiDialog = this._stateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object> {{"dialogModel", data}});

            // When the dialog closes, the click is tried again if the requirement passes and the
            // price can now be paid. Otherwise nothing more happens.
            uiDialog.OnDestroyedDialog += () =>
                                          {
                                              if (this._action.Requirement.Check() && this._action.Price.Check())
                                              {
                                                  GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("flotsam", "to_buy_resources", true);
                                                  // Recursion stays bounded because both checks
                                                  // pass, so the nested call clears the flotsam and
                                                  // returns.
                                                  OnBuyClick(null);
                                              }
                                          };
        }

        private void Update()
        {
            if (UICamera.CountInputSources() > 0)
            {
                // Input whose last hit is neither the button nor the target collider closes an
                // open popup; input on either keeps it open.
                if (UICamera.lastHit.collider != this.ButtonCollider && UICamera.lastHit.collider != _targetCollider && _isActive)
                {
                    ChangeState();
                }
            }
        }
    }
}
