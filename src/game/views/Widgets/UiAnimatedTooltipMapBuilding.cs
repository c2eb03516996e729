/*
 * Shows an animated build popup for a map building, with one buy button priced from a given
 * action. Init builds the button, sets its amount and icon and subscribes its click, and it must
 * run before the other members. ChangeState toggles Show and Hide, reports each real change
 * through OnChangeStateAction and returns the new state, and Update calls it to close the popup
 * when input lands elsewhere. SetHiddeble(false) blocks closing, so the popup then stays open.
 */
namespace Assets.game.views.Widgets
{
    using assets.framework.core.factories;
    using assets.framework.models.prices;
    using Assets.game.modelsView.content;
    using Assets.game.stateManager;
    using Assets.game.views.Buttons;
    using Assets.game.views.Prices;
    using UnityEngine;
    using System;

    public class UiAnimatedTooltipMapBuilding : MonoBehaviour
    {
        /// <summary>
        /// Raised after a successful buy click, right after the action is made.
        /// </summary>
        public Action  OnBuildAction;

        public Action<bool> OnChangeStateAction;

        public ButtonPlacer BuyButtonPlacer;

        public UILabel TitleLabel;

        public Animator Animator;

        public BoxCollider ButtonCollider { get; private set; }

        private StateManager _stateManager;

        private bool _isActive;

        private Assets.framework.models.actions.Action _action;

        private BoxCollider _targetCollider;

        private UiButtonIconTextController _buttonController;
        /// <summary>
        /// When false, ChangeState refuses to hide; showing is unaffected.
        /// </summary>
        private bool _hiddeble = true;

        public void Init(BoxCollider targetCollider, StateManager stateManager, Assets.framework.models.actions.Action action)
        {
            _stateManager = stateManager;
            _targetCollider = targetCollider;

            _action = action;
            PriceView price = FactoryManager.Instance.Build<StateManager, IPrice>(typeof(PriceView), _action.Price.Type, this._stateManager, _action.Price) as PriceView;

            _buttonController = (UiButtonIconTextController)_stateManager.Display.AddChild(BuyButtonPlacer.gameObject, string.Format("button_{0}_{1}", BuyButtonPlacer.ButtonSize, BuyButtonPlacer.ButtonType)).GetComponent<UiButtonIconTextController>();
            _buttonController.gameObject.AddComponent<UIDragScrollView>();
            _buttonController.Init(_stateManager, BuyButtonPlacer);

            _buttonController.TextLabel.text = GameHelper.GetDigitString(price.Amount, "\u2009");

            // Colored once here; ChangeState recolors on each show so the color tracks current
            // resources.
            UpdateButtonTextColor();

            ButtonCollider = _buttonController.gameObject.GetComponent<BoxCollider>();

            ContentView view = _stateManager.Views.ContentsView[price.IconMedium];
            UIAtlas atlas = _stateManager.Display.LoadAtlas(view);

            _buttonController.Icon.atlas = atlas;
            _buttonController.Icon.spriteName = view.Sprite;

            UIEventListener.Get(_buttonController.gameObject).onClick += OnBuyClick;
        }


        /// <summary>
        /// Устанавливает необходимость скрываться
        /// </summary>
        public void SetHiddeble(bool hiddeble)
        {
            _hiddeble = hiddeble;
        }

        private void UpdateButtonTextColor()
        {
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

        public bool ChangeState()
        {
            if (_isActive)
            {
                // With hiding blocked the state stays true and no callback fires, so the return
                // value still reports the popup as open.
                if (_hiddeble)
                {
                    this.Animator.ResetTrigger("Show");
                    this.Animator.SetTrigger("Hide");
                    _isActive = false;

                    if (this.OnChangeStateAction != null)
                    {
                        this.OnChangeStateAction(_isActive);
                    }
                }
            }
            else
            {
                UpdateButtonTextColor();

                this.Animator.ResetTrigger("Hide");
                this.Animator.SetTrigger("Show");
                _isActive = true;

                if (this.OnChangeStateAction != null)
                {
                    this.OnChangeStateAction(this._isActive);
                }
            }

            return _isActive;
        }

        /// <summary>
        /// При нажатии на кнопку действия (строительства)
        /// </summary>
        private void OnBuyClick(GameObject go)
        {
            // Either failing check gives the same star requirement message; no purchase dialog is
            // offered here.
            if (_action.Requirement.Check() && _action.Price.Check())
            {
                _action.Make();

                if (this.OnBuildAction != null)
                {
                    this.OnBuildAction();
                }
            }
            else
            {
                _stateManager.Display.ShowHUDText(Localization.Get("ui-stars_requirement"), Color.red, new Vector3(100, 300, 0));
            }
        }

        private void Update()
        {
            if (UICamera.CountInputSources() > 0)
            {
                // While hiding is blocked, each such input calls ChangeState and leaves the popup
                // open.
                if (UICamera.lastHit.collider != this.ButtonCollider && UICamera.lastHit.collider != this._targetCollider && this._isActive)
                {
                    ChangeState();
                }
            }
        }
    }
}
