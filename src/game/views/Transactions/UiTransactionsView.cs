/*
 * Runs the shop dialog as a set of tab views, one per shop category, stored by string key in
 * _tabsContent. LoadContent reads the launch parameters and creates and initialises each tab view
 * with this dialog's widgets. It hooks up tab-click and price-check callbacks, then selects the
 * current tab and sets up the shop characters. _resourceView holds the selected category and is
 * read by UpdateContent, SetCameraStartPosition and the shop conversation. On mobile, a viewport
 * camera scrolls the selected grid, and orientation changes lay it out again. OnHide restores the
 * game camera, destroys each tab's shop, hides the conversation and detaches the orientation and
 * transaction handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.events;
using Assets.game.Components;
using Assets.game.stateManager;
using Assets.game.transactions;
using Assets.game.views.Dialogs;
using UnityEngine;
using Transaction = Assets.framework.models.transactions.Transaction;

namespace Assets.game.views.Transactions
{
    public class UiTransactionsView : UiDialogController
    {
        public UIDraggableCamera ViewPortDragCamera;
        public GameObject PlaceOfferX5;
        public UIViewport ViewPort;
        public Camera ViewPortCamera;
        public UIWidget ItemBounds;
        public UIDragCamera Draggable;
        public GameObject PlaceDailyBonus;
        public GameObject PlaceCrystal;
        public GameObject PlaceResources;
        public GameObject PlaceShield;
        public UIGrid GridDailyBonus;
        public UIGrid GridCrystals;
        public UIGrid GridShield;
        public UIGrid GridGoldResources;
        public UIGrid GridFoodResources;
        public UIGrid TabsGrid;
        public GameObject TabsDailyBonus;
        public GameObject TabsCrystal;
        public GameObject TabsShield;
        public GameObject TabsResources;
        public GameObject TabsOfferX5;
        public GameObject TransactionsViewItem;
        public GameObject TransactionsViewItemSpecial;
        public GameObject DialogFade;
        public UILabel DialogFadeTitle;
        public UILabel DialogFadeText;
        public UISprite TabBackground;
        public UILabel HeadLabelDailyBonus;
        public UILabel HeadLabelMobile;
        public GameObject CloseButtonMobile;
        public UiTransactionResourcesController ResourcesController;
        public UILabel CrystalsTimer;
        public GameObject CrystalsTimerGo;
        
        /// <summary>
        /// Maps a category id to its tab view. "food" and "gold" hold the same resources view, so
        /// loops over this dictionary reach that view twice. "shield", "food" and "gold" exist only
        /// when the "pve_start_a" version check fails.
        /// </summary>
        private readonly Dictionary<string, UiBaseShopView> _tabsContent = new Dictionary<string, UiBaseShopView>();

        /// <summary>
        /// Category id of the selected tab. It can name a key missing from _tabsContent;
        /// UpdateContent and SetCameraStartPosition then show "crystals" while this field keeps the
        /// original id.
        /// </summary>
        private string _resourceView;
        private UiConversationController _shopConversation;

        /// <summary>
        /// Transaction ids whose ShopCharacter is "cheap" or "expensive", filled by InitCharacters
        /// and matched against used transactions in OnUseTransaction.
        /// </summary>
        private List<string> _cheapCrystalsCatList;
        private List<string> _expensiveCharacterCat;

        /// <summary>
        /// Decide which speakers the shop conversation shows (cheap on the left, expensive on the
        /// right); wherever the expensive flag is set here, the cheap one is set too.
        /// </summary>
        private bool _spawnCheapCharacter;
        private bool _spawnExpensiveCharacter;

        /// <summary>
        /// Launch flags from Param, used only to choose which analytics event a crystal purchase
        /// sends; both may be set at once.
        /// </summary>
        private bool _manualLaunch = false;
        private bool _startGameLaunch = false;

        /// <summary>
        /// On mobile, moves the dialog to its parent's origin, uses the mobile show/hide
        /// animations, turns off the background and subscribes PrepareViewPort before base.Init is
        /// called.
        /// </summary>
        protected override void Init()
        {
            if (ScreenInfo.IsMobile)
            {
                transform.localPosition = Vector3.zero;
                ShowAnimation = "UiTransactionMobile_Show";
                HideAnimation = "UiTransactionMobile_Hide";
                Param["disableBackground"] = true;
            }

            if (ScreenInfo.IsMobile)
            {
                OnObjectsInitialized += PrepareViewPort;
            }
            base.Init();
        }
        /// <summary>
        /// On mobile, the game camera is turned off while the shop is shown; OnHide turns it back
        /// on.
        /// </summary>
        protected override void OnShown()
        {
            base.OnShown();

            if (ScreenInfo.IsMobile)
            {
                StateManager.Display.GameCamera.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// "resourceView" is read with a direct cast, so it must be present; "manualLaunch" and
        /// "startGameLaunch" are false when missing. Every tab view is registered before
        /// UpdateContent and UpdateView run, because both index "crystals" and "daily" directly.
        /// </summary>
        protected override IEnumerator LoadContent()
        {
            if (!ScreenInfo.IsMobile)
            {
                DialogBackground.BottomShadow.SetActive(false);
            }
            DialogFade.SetActive(false);

            _resourceView = (string) Param["resourceView"];
            _manualLaunch = Param.ContainsKey("manualLaunch") && (bool) Param["manualLaunch"];
            _startGameLaunch = Param.ContainsKey("startGameLaunch") && (bool) Param["startGameLaunch"];

            // The offer tab gets only its place, tab button and the tab grid. It has no
            // price-check handler, and its OnComplete closes the whole dialog.
            var uiOfferShopView = new UiOfferX5ShopView();
            var paramOfferX5 = new Dictionary<string, object>
            {
                {"place_go", PlaceOfferX5},
                {"tabGO", TabsOfferX5},
                {"TabsGo", TabsGrid}
            };
            uiOfferShopView.Init(StateManager, paramOfferX5);
            uiOfferShopView.OnTabClicked += OnTabClick;
            uiOfferShopView.OnComplete += OnCompleteOffer;
            _tabsContent["offerx5"] = uiOfferShopView;


            var uiDailyBonusShopView = new UiDailyBonusShopView();
            var paramDailyBonus = new Dictionary<string, object>
            {
                {"grid_items", GridDailyBonus},
                {"place_go", PlaceDailyBonus},
                {"prefab", TransactionsViewItem},
                {"special_prefab", TransactionsViewItemSpecial},
                {"tabGO", TabsDailyBonus},
                {"ViewPortDragCamera", ViewPortDragCamera}
            };
            uiDailyBonusShopView.Init(StateManager, paramDailyBonus);
            uiDailyBonusShopView.OnTabClicked += OnTabClick;
            uiDailyBonusShopView.OnPriceNotCheckItem += PriceNotCheck;
            _tabsContent["daily"] = uiDailyBonusShopView;

            var uiCrystalsShopView = new UiCrystalsShopView();
            var paramCrystal = new Dictionary<string, object>
            {
                {"grid_items", GridCrystals},
                {"place_go", PlaceCrystal},
                {"prefab", TransactionsViewItem},
                {"special_prefab", TransactionsViewItemSpecial},
                {"CrystalsTimer", CrystalsTimer},
                {"CrystalsTimerGo", CrystalsTimerGo},
                {"tabGO", TabsCrystal},
                {"ViewPortDragCamera", ViewPortDragCamera}
            };
            uiCrystalsShopView.Init(StateManager, paramCrystal);
            uiCrystalsShopView.OnTabClicked += OnTabClick;
            uiCrystalsShopView.OnPriceNotCheckItem += PriceNotCheck;
            _tabsContent["crystals"] = uiCrystalsShopView;

            // When the version check passes, the shield and resources tabs are never created and
            // their buttons are hidden. UpdateView repeats the same check before it touches those
            // keys.
            if (!StateManager.Player.Versions.Check("pve_start_a"))
            {
                var uiShieldShopView = new UiShieldShopView();
                var paramShield = new Dictionary<string, object>
                {
                    {"grid_items", GridShield},
                    {"place_go", PlaceShield},
                    {"prefab", TransactionsViewItem},
                    {"DialogFade", DialogFade},
                    {"DialogFadeTitle", DialogFadeTitle},
                    {"DialogFadeText", DialogFadeText},
                    {"tabGO", TabsShield},
                    {"ViewPortDragCamera", ViewPortDragCamera}
                };
                uiShieldShopView.Init(StateManager, paramShield);
                uiShieldShopView.OnTabClicked += OnTabClick;
                uiShieldShopView.OnPriceNotCheckItem += PriceNotCheck;
                _tabsContent["shield"] = uiShieldShopView;
                
                var uiResourcesShopView = new UiResourcesShopView();
                var paramResources = new Dictionary<string, object>
                {
                    {"grid_gold", GridGoldResources},
                    {"grid_food", GridFoodResources},
                    {"place_go", PlaceResources},
                    {"prefab", TransactionsViewItem},
                    {"DialogFade", DialogFade},
                    {"DialogFadeTitle", DialogFadeTitle},
                    {"DialogFadeText", DialogFadeText},
                    {"tabGO", TabsResources},
                    {"ViewPortDragCamera", ViewPortDragCamera}
                };

                uiResourcesShopView.Init(StateManager, paramResources);
                uiResourcesShopView.OnTabClicked += OnTabClick;
                uiResourcesShopView.OnPriceNotCheckItem += PriceNotCheck;
                // One resources view is stored under both keys, so a tab button whose ResourceId
                // is "food" or "gold" selects it.
                _tabsContent["food"] = uiResourcesShopView;
                _tabsContent["gold"] = uiResourcesShopView;
            }
            else
            {
                TabsShield.SetActive(false);
                TabsResources.SetActive(false);
            }
            // The tab is selected before InitCharacters, which may open the conversation and set
            // its phrase category from _resourceView.
            UpdateContent();
            InitCharacters();

            if (ScreenInfo.IsMobile)
            {
                UIEventListener.Get(CloseButtonMobile).onClickCustom += OnCloseClicked;
                // OnHide removes this orientation handler; it does not remove the close-button
                // handler.
                ScreenInfo.OnOrientationChange += OnResolutionChange;
            }
            
            UpdateView();
            if (ScreenInfo.IsMobile && ResourcesController != null)
            {
                ResourcesController.Init(StateManager);
            }

            // Re-lays the tab buttons after the shield and resources buttons may have been
            // deactivated.
            TabsGrid.Reposition();
            yield break;
        }
        

        /// <summary>
        /// Lays the grids out again straight away; camera placement is put off by two end-of-frame
        /// waits instead.
        /// </summary>
        private void OnResolutionChange()
        {
            UpdateView();
            StartCoroutine(DelayedUpdateScroll());
        }
        


        private IEnumerator DelayedUpdateScroll()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            SetCameraStartPosition(_resourceView);
        }

        /// <summary>
        /// All five grids are repositioned, even those whose tabs were not created, because they
        /// are serialized fields. Tab refreshes skip "food", "gold" and "shield" under the same
        /// version check used in LoadContent.
        /// </summary>
        private void UpdateView()
        {
            UpdateGrid(GridDailyBonus);
            UpdateGrid(GridCrystals);
            UpdateGrid(GridShield);
            UpdateGrid(GridFoodResources);
            UpdateGrid(GridGoldResources);
            _tabsContent["crystals"].UpdateView();
            if (!StateManager.Player.Versions.Check("pve_start_a"))
            {
                _tabsContent["food"].UpdateView();
                _tabsContent["gold"].UpdateView();
                _tabsContent["shield"].UpdateView();
            }
            
            _tabsContent["daily"].UpdateView();
        }

        /// <summary>
        /// On mobile, a horizontal screen lays items in a row and a vertical one in a column, and
        /// the grid is moved to its parent's origin before Reposition.
        /// </summary>
        private void UpdateGrid(UIGrid grid)
        {
            if (ScreenInfo.IsMobile)
            {
                grid.arrangement = ScreenInfo.IsHorizontal ? UIGrid.Arrangement.Horizontal : UIGrid.Arrangement.Vertical;
                grid.transform.localPosition = Vector3.zero;
            }
            grid.Reposition();
        }

        /// <summary>
        /// Raised by the offer tab; it closes the whole shop dialog.
        /// </summary>
        private void OnCompleteOffer()
        {
            Hide();
        }

        /// <summary>
        /// Runs for every transaction-use event while attached, from InitCharacters until OnHide.
        /// Buying a "cheap" id sets only the left flag; buying an "expensive" id sets both flags.
        /// SpawnCharacters is called once per matching list entry.
        /// </summary>
        private void OnUseTransaction(CoreParams cp, IModelParams param)
        {
            var transaction = cp.stack.GetSelf<Transaction>();
            foreach (var cat in _cheapCrystalsCatList.Where(cat => transaction.Id == cat))
            {
                _spawnCheapCharacter = true;
                SpawnCharacters();
            }

            if (_expensiveCharacterCat.Contains(transaction.Id))
            {
                _spawnExpensiveCharacter = true;
                _spawnCheapCharacter = true;
                SpawnCharacters();
            }

            // Both launch flags can be true, and each sends its own event: one carries the current
            // screen id, the other "AppInitialization".
            if (_manualLaunch)
            {
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("buy_crystals_shop", StateManager.Display.CurrentScreen.Id);
            }
            if (_startGameLaunch)
            {
                GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("buy_crystals_shop", "AppInitialization");
            }
        }

        /// <summary>
        /// Sorts transaction ids by ShopCharacter; empty values and values other than "cheap" or
        /// "expensive" are skipped. A listed id counts as bought when its UsedTransactions entry
        /// has at least one key, and each listed id is looked up there by direct index.
        /// </summary>
        private void InitCharacters()
        {
            _cheapCrystalsCatList = new List<string>();
            _expensiveCharacterCat = new List<string>();

            foreach (var t in StateManager.Views.TransactionsView)
            {
                if (string.IsNullOrEmpty(t.Value.ShopCharacter))
                {
                    continue;
                }

                if (t.Value.ShopCharacter == "cheap")
                {
                    _cheapCrystalsCatList.Add(t.Key);
                }
                else if (t.Value.ShopCharacter == "expensive")
                {
                    _expensiveCharacterCat.Add(t.Key);
                }
            }

            foreach (var cat in _cheapCrystalsCatList.Where(cat => StateManager.Player.UsedTransactions.Transactions[cat].Keys.Count > 0))
            {
                _spawnCheapCharacter = true;
            }

            _spawnExpensiveCharacter = false;
            foreach (var cat in _expensiveCharacterCat.Where(cat => StateManager.Player.UsedTransactions.Transactions[cat].Keys.Count > 0))
            {
                _spawnExpensiveCharacter = true;
            }

            // An expensive purchase also brings in the cheap speaker. For example, with no cheap
            // purchases and one expensive one, both speakers are shown.
            if (_spawnExpensiveCharacter)
            {
                _spawnCheapCharacter = true;
            }

            if (_spawnCheapCharacter || _spawnExpensiveCharacter)
            {
                SpawnCharacters();
            }

            // Attached only after the lists are filled, because OnUseTransaction reads them;
            // OnHide detaches it.
            StateManager.Player.Transactions.Event.Attach(StateManager.Player.Transactions.TransactionEvent.Use, OnUseTransaction,
                "*UiTransactionsView -> Init");
        }

        /// <summary>
        /// Shows the selected tab: it hides the fade panel and writes the tab's HeadLabel to the
        /// mobile or desktop header. It turns off every tab before turning on the chosen one. For
        /// example, with _resourceView "pve_energy" (not a key) the crystals tab is shown, and the
        /// daily-bonus header stays off.
        /// </summary>
        private void UpdateContent()
        {
            DialogFade.SetActive(false);
            var tab = _tabsContent.ContainsKey(_resourceView)
                    ? _tabsContent[_resourceView]
                    : _tabsContent["crystals"];

            if (ScreenInfo.IsMobile)
            {
                HeadLabelMobile.text = tab.HeadLabel;
            }
            else
            {
                HeadLabel.text = tab.HeadLabel;
            }
            
            
            foreach (var _tab in _tabsContent)
            {
                _tab.Value.SetActiveTab(false);
            }

            tab.SetActiveTab(true);

            if (HeadLabelDailyBonus != null)
            {
                HeadLabelDailyBonus.enabled = (_resourceView == "daily");
            }
        }

        /// <summary>
        /// Callback from the tab views. It switches the selection to the crystals tab, changing
        /// only the header and the active tab.
        /// </summary>
        public void PriceNotCheck()
        {
            _resourceView = "crystals";
            UpdateContent();
        }

        /// <summary>
        /// The clicked button's UiTransactionViewButton.ResourceId becomes the selected category.
        /// Then the header and tab, the conversation's phrase category, the grid layouts and the
        /// mobile camera are updated, in that order.
        /// </summary>
        public void OnTabClick(GameObject button)
        {
            var b = button.GetComponent<UiTransactionViewButton>();
            _resourceView = b.ResourceId;
            UpdateContent();
            if (_shopConversation != null)
            {
                _shopConversation.SetPhrasesCategory(_resourceView);
            }

            UpdateView();
            SetCameraStartPosition(_resourceView);
        }

        /// <summary>
        /// Shows no characters on mobile. A conversation is opened only when none is already
        /// displayed; otherwise nothing happens, and Update tries again each frame. Once the
        /// conversation exists, only a missing right (expensive) speaker can be added later.
        /// </summary>
        private void SpawnCharacters()
        {
            if (ScreenInfo.IsMobile)
            {
                return;
            }
            if (_shopConversation == null)
            {
                if (StateManager.Display.CurrentConversationController == null)
                {
                    _shopConversation =
                            StateManager.Display.ShowConversation("UIConversations",
                                                                  new Dictionary<string, object>
                                                                  {
                                                                      { "conversationId", "shop_talk" },
                                                                      { "randomDialog", true },
                                                                      { "rightSpeaker", _spawnExpensiveCharacter },
                                                                      { "leftSpeaker", _spawnCheapCharacter },
                                                                      {
                                                                              "randomDialogCategories", new List<string>
                                                                                      {
                                                                                              "crystals",
                                                                                              "gold",
                                                                                              "shield",
                                                                                              "pve_energy",
                                                                                              "daily",
                                                                                              "offerx5"
                                                                                      }
                                                                      }
                                                                  });
                    _shopConversation.SetPhrasesCategory(_resourceView);
                }                
            }
            else
            {
                if (_spawnExpensiveCharacter && _shopConversation.RightSpeaker == null)
                { 
                    _shopConversation.StartCoroutine(_shopConversation.InstantiateRightSpeaker(string.Empty));
                }
            }
        }

        /// <summary>
        /// While the dialog is shown and a speaker flag is set but there is no conversation yet,
        /// this keeps calling SpawnCharacters every frame until one opens.
        /// </summary>
        private void Update()
        {
            if (!IsShow)
            {
                return;
            }

            if (_shopConversation == null)
            {
                if (_spawnExpensiveCharacter || _spawnCheapCharacter)
                {
                    SpawnCharacters();
                }
            }
        }

        /// <summary>
        /// Each shop is destroyed through _tabsContent, so the shared food/gold view gets
        /// DestroyShop twice.
        /// </summary>
        protected override void OnHide()
        {
            base.OnHide();
            if (ScreenInfo.IsMobile)
            {
                StateManager.Display.GameCamera.gameObject.SetActive(true);
            }

            foreach (var tab in _tabsContent)
            {
                tab.Value.DestroyShop();
            }
            if (_shopConversation != null)
            {
                _shopConversation.Hide();
            }

            if (ScreenInfo.OnOrientationChange != null)
            {
                ScreenInfo.OnOrientationChange -= OnResolutionChange;
            }

            StateManager.Player.Transactions.Event.Detach(StateManager.Player.Transactions.TransactionEvent.Use, OnUseTransaction);
        }
        
        /// <summary>
        /// Unsubscribes itself so it runs only once. It points the viewport at the UI main camera,
        /// turns on the viewport camera, viewport and drag camera, then places the camera.
        /// </summary>
        private void PrepareViewPort()
        {
            OnObjectsInitialized -= PrepareViewPort;
            ViewPort.sourceCamera = StateManager.Display.UIMainCamera;
            ViewPortCamera.enabled = true;
            ViewPort.enabled = true;
            ViewPortDragCamera.enabled = true;
            SetCameraStartPosition(_resourceView);
        }

        /// <summary>
        /// Mobile only, and skipped for "offerx5"; an unknown category falls back to "crystals".
        /// itemCount is how many cells fit along the scroll axis: a vertical drag widget 600 high
        /// with 200-high cells fits 3. With 4 active items, dragging is enabled and the grid pivots
        /// Left; with 3 or fewer, it is centred.
        /// </summary>
        private void SetCameraStartPosition(string category)
        {
            if (!ScreenInfo.IsMobile || category == "offerx5")
            {
                return;
            }
            
            if (!_tabsContent.ContainsKey(category))
            {
                category = "crystals";
            }
            var umGrid = _tabsContent[category].GridItems;
            // The axis choice for the arrangement, visible length, drag scale and camera offset
            // all follow ScreenInfo.IsHorizontal, so they stay consistent.
            umGrid.arrangement = ScreenInfo.IsHorizontal ? UIGrid.Arrangement.Horizontal : UIGrid.Arrangement.Vertical;
            var drageWidget = Draggable.GetComponent<UIWidget>();

            var itemCount = (!ScreenInfo.IsHorizontal ? drageWidget.height : drageWidget.width) / (!ScreenInfo.IsHorizontal ? umGrid.cellHeight : umGrid.cellWidth);

            ViewPortDragCamera.rootForBounds = umGrid.transform;
            ViewPortDragCamera.scale = !ScreenInfo.IsHorizontal ? Vector2.up : Vector2.right;
            ItemBounds.width = (int) umGrid.cellWidth;
            ItemBounds.height = (int) umGrid.cellHeight;


            // Only active children are counted, so hidden items don't count toward enabling drag.
            var currItems = 0;
            for (var i = 0; i < umGrid.transform.childCount; i++)
            {
                Transform childT = umGrid.transform.GetChild(i);
                if (childT.gameObject.activeSelf)
                {
                    currItems++;
                }
            }

            var needActiveDrag = currItems > itemCount;
            SetActiveDrag(category, needActiveDrag);
            umGrid.pivot = needActiveDrag ? UIWidget.Pivot.Left : UIWidget.Pivot.Center;
            
            umGrid.Reposition();

            if (currItems > 0)
            {
                // SpringPosition is turned off so it does not animate the camera away from the
                // position set below.
                var springPosition = ViewPortCamera.GetComponent<SpringPosition>();
                if (springPosition != null)
                {
                    springPosition.enabled = false;
                }
				var camT = ViewPortCamera.transform;
                if (needActiveDrag)
                {
					// dest is half the viewport length minus half a cell. For example, a 600
					// vertical span and 200 cells give 300 - 100 = 200. The camera starts on the
					// first child and moves 200 down (or right when horizontal), so the first cell
					// sits at the leading edge instead of the centre.
					var s = ViewPort.topLeft.localPosition - ViewPort.bottomRight.localPosition;
					var dest = Mathf.Abs(!ScreenInfo.IsHorizontal ? s.y : s.x) / 2f -
                            (!ScreenInfo.IsHorizontal ? umGrid.cellHeight : umGrid.cellWidth) / 2f;
                    camT.position = umGrid.GetChild(0).transform.position;
                    camT.localPosition += (!ScreenInfo.IsHorizontal ? Vector3.down : Vector3.right) * dest;
                }
                else
                {
                    // When everything fits, the camera centres on the grid itself.
                    camT.position = umGrid.transform.position;
                }
            }
        }

        /// <summary>
        /// Switches both this dialog's drag component and the tab's own drag camera; category must
        /// be a key in _tabsContent.
        /// </summary>
        private void SetActiveDrag(string category, bool active)
        {
            Draggable.enabled = active;
            _tabsContent[category].SetActiveDragCamera(active);
        }
    }
}
