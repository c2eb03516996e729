/*
 * A shop dialog for buying one booster in packs of one, three or nine. Init reads the booster cell
 * view and the map title from the dialog parameters. It builds each pack's section (price button,
 * grid of booster icons, amount label) only when the pack's buy action exists for the player, then
 * adds a back button and a crystal balance. A click locks all pack buttons by storing the pack
 * size in _buttonsLock. If the price check passes, the action is made; otherwise the transactions
 * dialog opens, and the lock clears when that dialog is destroyed. When an action reports it was
 * made, OnBoosterBuy uses the stored size to animate the matching grid and then close. OnDestroy
 * detaches these listeners.
 */
using System.Collections;
using assets.framework.core.events;
using assets.framework.core.factories;
using Assets.framework.models.actions;
using assets.framework.models.prices;
using assets.framework.models.resources.staticResources;
using assets.framework.models.rewards;
using Assets.game.Components;
using Assets.game.Components.ResourcesLoad;
using Assets.game.modelsView.content;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.modelsView.resources;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Boosters;
using Assets.game.views.Buttons;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Prices;
using Assets.game.views.rewards;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    class UiBoosterShopView : UiDialogController
    {
        public GameObject CrystalsRoot;

        public GameObject Button1Placer;
        public UILabel Button1Label;
        public UIGrid Grid1;

        public GameObject Button3Placer;
        public GameObject Button3SpecialPlacer;
        public UILabel Button3Label;
        public UIGrid Grid3;

        public GameObject Button9Placer;
        public UILabel Button9Label;
        public UIGrid Grid9;

        public GameObject ButtonBack;

        private BoosterMatch3View _boosterView;
        private UiBoosterCellView _boosterCellView;
        /// <summary>
        /// Each stays null when its action is missing, and OnDestroy detaches only the non-null
        /// ones. _action3First is an optional first-purchase variant of the three-pack.
        /// </summary>
        private Action _action1, _action3, _action3First, _action9;
        /// <summary>
        /// Set on the first close, so repeated close or back clicks and late buy events reach the
        /// base close only once.
        /// </summary>
        private bool _buttonCloseLock;
        /// <summary>
        /// 0 means no purchase is in flight. 1, 3 or 9 names the pack being bought and selects the
        /// grid OnBoosterBuy animates. -1 is set on close and blocks all further clicks.
        /// </summary>
        private int _buttonsLock;
        private string _mapTitle;

        protected override void Init()
        {
            base.Init();

            // "booster_cell_view" must be supplied; its BoosterView provides the action ids that
            // the InitX methods look up.
            _boosterCellView = GetParam<UiBoosterCellView>("booster_cell_view");
            _boosterView = _boosterCellView.BoosterView;
            _mapTitle = GetParam<string>("map_title");

            DialogBackground.TitleLabel.text = Localization.Get("ui-booster_shop");

            InitX1();
            InitX3();
            InitX9();

            ButtonPlacer buttonBackPlacerController = ButtonBack.GetComponent<ButtonPlacer>();
            UiButtonTextController uiButtonBack = StateManager.Display.AddChild(this.ButtonBack, "button_" + buttonBackPlacerController.ButtonSize + "_" + buttonBackPlacerController.ButtonType).GetComponent<UiButtonTextController>();
            uiButtonBack.Init(StateManager, buttonBackPlacerController);
            uiButtonBack.TextLabel.text = Localization.Get("ui-return");
            UIEventListener.Get(uiButtonBack.gameObject).onClickCustom += this.OnButtonBackClick;

            // UiStaticResourceView
            GameObject crystalsViewGameObject = this.StateManager.Display.AddChild(CrystalsRoot, "UiStaticResourceView");
            UiStaticResourceView resourceView = crystalsViewGameObject.GetComponent<UiStaticResourceView>();
            resourceView.Init(this.StateManager, StateManager.Player.StaticResources["crystals"]);
        }

        private void InitX1()
        {
            // With no such action for the player, this section gets no button, no icons and no
            // label text, and _action1 stays null.
            if (!StateManager.Player.Actions.Exist(_boosterView.BuyAction))
            {
                return;
            }

            _action1 = StateManager.Player.Actions[_boosterView.BuyAction];
            // One handler serves all three packs and tells them apart through _buttonsLock, not
            // through the event arguments.
            _action1.Event.Attach(_action1.ActionEvent.made, OnBoosterBuy, "*UiBoosterShopView -> InitX1");

            GameObject buttonGo = UiButtonIconTextController(Button1Placer, _action1);
            UIEventListener.Get(buttonGo).onClickCustom += OnButton1Click;

            // A single icon with order 0, which gets the value (9 - 0) * 20 = 180.
            CraeteBoosterObject(Grid1.gameObject, 0);

            // The reward is wrapped in a RewardView only to read its Amount for the "*" label.
            IReward iReward = StateManager.Player.Actions[_boosterView.BuyAction].Reward;
            RewardView rewardView = (RewardView) FactoryManager.Instance.Build<StateManager, IReward>(typeof (RewardView), iReward.Type, StateManager, iReward);
            Button1Label.text = "*" + rewardView.Amount;
        }

        private void InitX3()
        {
            if (!StateManager.Player.Actions.Exist(_boosterView.Buy3Action))
            {
                return;
            }

            // The first-purchase variant is used only when its id is non-empty and its requirement
            // passes right now; otherwise the regular three-pack action is used.
            if (!string.IsNullOrEmpty(_boosterView.Buy3FirstAction))
            {
                _action3First = StateManager.Player.Actions[_boosterView.Buy3FirstAction];
            }
            if (_action3First != null && _action3First.Requirement.Check())
            {
                _action3 = _action3First;
            }
            else
            {
                _action3 = StateManager.Player.Actions[_boosterView.Buy3Action];
            }

            _action3.Event.Attach(_action3.ActionEvent.made, OnBoosterBuy, "*UiBoosterShopView -> InitX3");

            for (int i = 0; i <3; i++)
            {
                CraeteBoosterObject(Grid3.gameObject, i);
            }
            Grid3.Reposition();

            RewardView rewardView = null;
            // For a composite reward, only resources whose view is not hidden are considered, and
            // if several are visible the last one supplies the label. If all are hidden,
            // rewardView stays null and the label shows a single space.
            if (_action3.Reward is CompositeReward)
            {
                foreach (Reward reward in (_action3.Reward as CompositeReward).Rewards)
                {
                    // The reward's pinned path resolves to the StaticResource whose view carries
                    // the Hidden flag.
                    StaticResource resourceModel = reward.PinReward().PathResult.GetResult<StaticResource>();
                    ResourceView resourceView = StateManager.Views.StaticResourcesView[resourceModel.Id];
                    if (!resourceView.Hidden)
                    {
                        rewardView = (RewardView)FactoryManager.Instance.Build<StateManager, Reward>(typeof (RewardView), reward.Type, StateManager, reward);
                    }
                }
            }
            else
            {
                rewardView = (RewardView)FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), _action3.Reward.Type, StateManager, _action3.Reward);
            }
            
            GameObject buttonGo;
            // Same test as when the action was chosen, so the special prefab appears exactly when
            // the first-purchase action is in use.
            if (_action3First != null && _action3First.Requirement.Check())
            {
                buttonGo = UiButtonIconTextController(Button3SpecialPlacer, _action3, true);
            }
            else
            {
                buttonGo = UiButtonIconTextController(Button3Placer, _action3);    
            }
            
            UIEventListener.Get(buttonGo).onClickCustom += this.OnButton3Click;

            Button3Label.text = rewardView != null ? "*" + rewardView.Amount : " ";
        }

        private void InitX9()
        {
            if (!StateManager.Player.Actions.Exist(_boosterView.Buy9Action))
            {
                return;
            }

            _action9 = StateManager.Player.Actions[_boosterView.Buy9Action];
            _action9.Event.Attach(_action9.ActionEvent.made, OnBoosterBuy, "*UiBoosterShopView -> InitX9");

            GameObject buttonGo = UiButtonIconTextController(Button9Placer, _action9);
            UIEventListener.Get(buttonGo).onClickCustom += this.OnButton9Click;

            // Nine icons with orders 0 to 8, which get values from 180 down to 20.
            for (int i = 0; i < 9; i++)
            {
                CraeteBoosterObject(Grid9.gameObject, i);
            }
            Grid9.Reposition();

            IReward iReward = StateManager.Player.Actions[_boosterView.Buy9Action].Reward;
            RewardView rewardView = (RewardView)FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), iReward.Type, StateManager, iReward);
            Button9Label.text = "*" + rewardView.Amount;
        }

        private void CraeteBoosterObject(GameObject parent, int order)
        {
            BoosterViewObject boosterViewObject = (BoosterViewObject)this.StateManager.Display.AddChild(parent, "BoosterViewObjectSmall").GetComponent<BoosterViewObject>();
            // The third argument is (9 - order) * 20: order 0 gives 180, order 2 gives 140.
            boosterViewObject.SetBooster(this.StateManager, this._boosterView, (9 - order) * 20);
            boosterViewObject.OverlayIcon.enabled = false;
        }

        private GameObject UiButtonIconTextController(GameObject placerGo, Action action, bool special = false)
        {
            ButtonPlacer buttonPlacerController = placerGo.GetComponent<ButtonPlacer>();

            // The prefab name is "button_" plus the placer's size and type; "_Special" is appended
            // for the first-purchase three-pack.
            string buttonPrefab = "button_" + buttonPlacerController.ButtonSize + "_" + buttonPlacerController.ButtonType;
            if (special)
            {
                buttonPrefab += "_Special";
            }

            UiButtonIconTextController uiButton = StateManager.Display.AddChild(placerGo, buttonPrefab).GetComponent<UiButtonIconTextController>();

            // The price is wrapped in a PriceView. Its IconSmall picks the content view that
            // supplies the icon's atlas and sprite, and its Amount becomes the button text.
            PriceView price = (PriceView)FactoryManager.Instance.Build<StateManager, IPrice>(typeof(PriceView), action.Price.Type, StateManager, action.Price);
            ContentView contentView = StateManager.Views.ContentsView[price.IconSmall];
            UIAtlas atlasOut = StateManager.Display.LoadAtlas(contentView);

            uiButton.Init(this.StateManager, buttonPlacerController);
            uiButton.IconSprite.atlas = atlasOut.GetComponent<UIAtlas>();
            uiButton.IconSprite.spriteName = contentView.Sprite;
            uiButton.TextLabel.text = price.Amount + "";

            return uiButton.gameObject;
        }

        private void OnButton1Click(GameObject go)
        {
            // Any non-zero lock, including -1 after closing, makes the click do nothing.
            if (_buttonsLock != 0)
            {
                return;
            }

            // The lock is set before Make, because OnBoosterBuy reads it when the action's made
            // event fires.
            _buttonsLock = 1;

            if (_action1.Price.Check())
            {
                _action1.Make();
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent(_action1.Id, "LevelId_" + _mapTitle, true);
            }
            else
            {
                // If the price can't be paid, the lock stays at 1 until the transactions dialog is
                // destroyed.
                TransactionsViewShow(_action1.Id);
            }
        }

        private void OnButton3Click(GameObject go)
        {
            if (_buttonsLock != 0)
            {
                return;
            }

            _buttonsLock = 3;

            // Same flow as the single pack, with lock 3 and whichever three-pack action InitX3
            // chose.
            if (_action3.Price.Check())
            {
                _action3.Make();
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent(_action3.Id, "LevelId_" + _mapTitle, true);
            }
            else
            {
                TransactionsViewShow(_action3.Id);
            }
        }

        private void OnButton9Click(GameObject go)
        {
            if (_buttonsLock != 0)
            {
                return;
            }

            _buttonsLock = 9;

            // Same flow again, with lock 9 so that Grid9 is animated.
            if (_action9.Price.Check())
            {
                _action9.Make();
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent(_action9.Id, "LevelId_" + _mapTitle, true);
            }
            else
            {
                TransactionsViewShow(_action9.Id);
            }
        }

        private void OnButtonBackClick(GameObject go)
        {
            OnCloseClicked(go);
        }

        /// <summary>
        /// The -1 lock makes a late OnBoosterBuy take the default branch, which then stops at
        /// _buttonCloseLock.
        /// </summary>
        public override void OnCloseClicked(GameObject go)
        {
            if (_buttonCloseLock)
            {
                return;
            }

            _buttonCloseLock = true;
            _buttonsLock = -1;
            base.OnCloseClicked(go);
        }

        private void OnBoosterBuy(CoreParams arg1, IModelParams arg2)
        {
            switch (_buttonsLock)
            {
                case 1:
                    StartCoroutine(AnimateGrid(Grid1));
                    break;
                case 3:
                    StartCoroutine(AnimateGrid(Grid3));
                    break;
                case 9:
                    StartCoroutine(AnimateGrid(Grid9));
                    break;
                // A made event with lock 0 or -1, meaning no pack purchase in progress from this
                // dialog, just closes it.
                default:
                    this.OnCloseClicked(null);
                    break;
            }
        }

        /// <summary>
        /// The icons tween to the grid's local origin over 0.25 s. After 0.3 s an effect spawns at
        /// the grid's position, 0.1 s later the grid is hidden, and 0.3 s after that the dialog
        /// closes, about 0.7 s in all.
        /// </summary>
        private IEnumerator AnimateGrid(UIGrid grid)
        {
            foreach (Transform t in grid.GetChildList())
            {
                TweenPosition anim = t.gameObject.AddComponent<TweenPosition>();
                anim.duration = 0.25f;
                // A start tangent of -0.5 makes the motion dip briefly backwards, and an end
                // tangent of 3 makes it arrive fast.
                anim.animationCurve = new AnimationCurve(new Keyframe(0, 0, -0.5f, -0.5f), new Keyframe(1, 1, 3, 3));
                anim.@from = t.localPosition;
                anim.to = Vector3.zero;
                anim.ResetToBeginning();
                anim.PlayForward();
            }

            yield return new WaitForSeconds(0.3f);

            // The effect is added under the first UIRoot rather than under this dialog, and is
            // then moved to the grid's world position.
            AnimationView fx = StateManager.Display.AddChild(UIRoot.list[0].gameObject, "fx_booster_buy", false).GetComponent<AnimationView>();
            fx.transform.position = grid.transform.position;
            fx.Init(StateManager, new System.Collections.Generic.Dictionary<string, object>
            {
                {"booster_cell_view", _boosterCellView },
                {"not_reset_position", true }
            });

            yield return new WaitForSeconds(0.1f);
            grid.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.3f);

            OnCloseClicked(null);
        }

        private void TransactionsViewShow(string actionId)
        {
            int oldAmount = StateManager.Player.StaticResources["crystals"].Amount;
            UiDialogController dialog = StateManager.Display.ShowDialog(!ScreenInfo.IsMobile ? "UITransactionsView" : "UITransactionsView_Mobile", new System.Collections.Generic.Dictionary<string, object>
            {
                {"resourceView", "crystals" }
            });
            // Closing the transactions dialog clears the lock whether or not crystals were bought,
            // so a pack can be clicked again. It also sends an analytics event with the "to_buy_"
            // prefix.
            dialog.OnDestroyedDialog += () =>
            {
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("to_buy_" + actionId, "LevelId_" + _mapTitle, false);

                _buttonsLock = 0;
            };
        }

        /// <summary>
        /// The actions come from the player's action list rather than being created here, so
        /// without detaching, the subscriptions would remain after this dialog is gone.
        /// </summary>
        public void OnDestroy()
        {
            if (_action1 != null)
            {
                _action1.Event.Detach(_action1.ActionEvent.made, OnBoosterBuy);
                _action1 = null;
            }
            if (_action3 != null)
            {
                _action3.Event.Detach(_action3.ActionEvent.made, OnBoosterBuy);
                _action3 = null;
            }
            if (_action9 != null)
            {
                _action9.Event.Detach(_action9.ActionEvent.made, OnBoosterBuy);
                _action9 = null;
            }
        }
    }
}
