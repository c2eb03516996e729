/*
 * Drives one booster slot in the match-3 HUD: it shows the booster icon, its stock count, a
 * cooldown overlay and a tooltip, and it turns taps into selection, purchase and use of the
 * booster. Init must run first, because it creates the view object, animator and tooltip that
 * every later method uses. SetBooster then binds a BoosterMatch3 and subscribes to its use/buy
 * actions and resource. Cooldown updates arrive through SetCooldownImmediatly or SetColldown, and
 * Update eases the overlay fill toward its target. Taps go through SelectBooster, which raises
 * OnSelected; the caller then reports the outcome through OnBoosterProcessed or
 * CancelSelectBooster, which raise OnFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using assets.framework.core.events;
using Assets.game.Components;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.modelsView.content;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Buttons;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using Assets.game.views.Prices;
using Assets.game.views.Widgets;
using assets.framework.core.factories;
using assets.framework.models.resources.staticResources;
using assets.framework.models.resources.resources;
using assets.framework.models.time;
using assets.framework.models.prices;
using System.Linq;
using Object = System.Object;

namespace Assets.game.views.Boosters
{
    public class UiBoosterCellView : MonoBehaviour
    {
        /// <summary>
        /// OnSelected fires when the booster may be used (free, or its use price passes);
        /// OnFinished reports true after use and false after cancel.
        /// </summary>
        public Action<UiBoosterCellView> OnSelected;
        public Action<UiBoosterCellView> OnStart;
        public Action<UiBoosterCellView, Boolean> OnFinished;

        /// <summary>
        /// ParentView and ChildrenViews are only stored here; ChildrenViews.Count is subtracted
        /// from the random booster's attempt count in SetBooster.
        /// </summary>
        [HideInInspector]
        public UiBoosterCellView ParentView;

        [HideInInspector]
        public List<UiBoosterCellView> ChildrenViews = new List<UiBoosterCellView>();

        public UIPanel Panel;

        public GameObject Widget;
        public GameObject CountGo;
        public GameObject PlusSpriteGo;
        public GameObject BuyBtn;
        public GameObject TooltipPlace;
        public GameObject PriceGo;

        public UISprite PriceSprite;
        public UILabel PriceLabel;

        public UILabel CountLabel;
        public UILabel CooldownLabel;

        /// <summary>
        /// BoosterSeted is set by SetBooster and cleared after a free booster is used; while false,
        /// Update keeps the tooltip locked.
        /// </summary>
        [HideInInspector]
        public Boolean BoosterSeted;
        [HideInInspector]
        public Boolean IsLocked;

        private StateManager _stateManager;
        private FieldView _fieldView;

        public BoosterMatch3 BoosterMatch3 { get; private set; }
        public BoosterMatch3View BoosterView { get; private set; }

        private BoosterViewObject _boosterViewObject;

        private bool _isActive;
        private bool _isUse;
        private bool _completeCooldown;
        private bool _isTransactionViewOpen;
        /// <summary>
        /// Separates the first cooldown update from later ones, so the refill and default
        /// animations only play on updates after the first.
        /// </summary>
        private bool _notFirstCooldown;

        private Assets.framework.models.actions.Action _actionUse;
        private Assets.framework.models.actions.Action _actionUsePremium;
        private Assets.framework.models.actions.Action _actionBuy;
        private StaticResource _resource;

        private UiBoosterAnimationView _boosterAnimationView;

        /// <summary>
        /// _fillAmmount is the target overlay fill and _fillAmmountCurrent is the fill shown now;
        /// Update moves the current value toward the target by _deltaStep per second.
        /// </summary>
        private float _fillAmmountCurrent;
        private float _fillAmmount;
        private float _deltaStep;

        private UiHUDText _uiHUDText;
        private Int32 _currentCooldown;

        public Int32 Cooldown { get; private set; }

        private UiAnimatedTooltip _tooltip;
        public String SpecialDescription { get; set; }

        private Animator _boosterAnimator;

        private Boolean _isCreated;
        /// <summary>
        /// True when SetBooster received the same booster object it already held; the current
        /// Cooldown is then kept, and OnBoosterProcessed adds CooldownModifer to it.
        /// </summary>
        private Boolean _modifCooldown;

        private UIWidget _priceWidget;
        private UIWidget _countWidget;

        /// <summary>
        /// Becomes true only through SetInited, some time after a default animation starts; until
        /// then Update keeps the tooltip locked.
        /// </summary>
        private Boolean _inited;

        private Vector3 _tooltipPlacePosition;

        public void Init(StateManager stateManager, FieldView fieldView, UiHUDText uiHUDText)
        {
            _fieldView = fieldView;
            _stateManager = stateManager;
            _uiHUDText = uiHUDText;

            // The tooltip is tied to the widget's BoxCollider and placed at TooltipPlace;
            // OnOrientationChange below needs it to exist.
            _tooltip = _stateManager.Display.LoadTooltip(TooltipPlace.transform, Widget.GetComponent<BoxCollider>(), TooltipOrientation.Left);

			// The prefab name depends on whether the screen is mobile.
			String go = ScreenInfo.IsMobile ? "BoosterViewObjectInGame_Mobile" : "BoosterViewObjectInGame";
			_boosterViewObject = _stateManager.Display.AddChild(Widget, go).GetComponent<BoosterViewObject>();

            _boosterAnimator = _boosterViewObject.GetComponent<Animator>();
            // Icon, overlay, count, plus, buy and price objects all start hidden; SetBooster and
            // the cooldown methods reveal them later.
            _boosterViewObject.Icon.enabled = false;

            UiButtonController buttonController = Widget.GetComponent<UiButtonController>();
            buttonController.Init(_stateManager);
            // Presses are timed in OnBoosterPress rather than handled as clicks, so a long hold
            // does not select the booster.
            UIEventListener.Get(Widget).onPress += OnBoosterPress;

            _boosterViewObject.OverlayIcon.enabled = false;
            CountGo.SetActive(false);
            PlusSpriteGo.SetActive(false);
            BuyBtn.SetActive(false);
            PriceGo.SetActive(false);

            _countWidget = CountGo.GetComponent<UIWidget>();
            _priceWidget = PriceGo.GetComponent<UIWidget>();
            OnOrientationChange();
        }

        public void AddOrder(Int32 order)
        {
            // The fixed offset of 5 keeps this cell above the mask; for example, AddOrder(2)
            // raises the panel and every renderer by 7.
            Int32 maskOffsetOrder = 5;
            order += maskOffsetOrder;

            // Orders are added, not assigned, so calling this twice adds the offset twice.
            Panel.sortingOrder += order;
            // Passing true also reaches inactive renderers, so objects shown later already have
            // the right order.
            Renderer[] rends = _boosterViewObject.GetComponentsInChildren<Renderer>(true);
            for (Int32 i = 0; i < rends.Length; ++i)
            {
                rends[i].sortingOrder += order;
            }
        }

        private Double _time;
        /// <summary>
        /// Stores the time on press; on release it selects the booster only if the release came
        /// less than 0.2 after the press in TimeValue's units.
        /// </summary>
        private void OnBoosterPress(GameObject go, Boolean state)
        {
            if (state)
                _time = TimeValue.GetUnixTimeDouble();
            else
            {
                if (TimeValue.GetUnixTimeDouble() - _time < 0.2f)
                {
                    SelectBooster();
                }
            }
        }

        /// <summary>
        /// Sets the cooldown and snaps the overlay straight to it, without the eased fill of
        /// SetColldown. Example with Cooldown 4: i = 3 gives fillAmm 0.25 and overlay 0.75; i = 0
        /// gives fillAmm 1, overlay 0 and a complete cooldown. Locked cells are not changed.
        /// </summary>
        public void SetCooldownImmediatly(Int32 i, Boolean firstCheck = false, UIGrid grid = null)
        {
            if (IsLocked)
                return;

            _currentCooldown = i;
            Single fillAmm;
            // A zero or negative Cooldown means the booster never waits, so the overlay is hidden
            // and the cooldown counts as complete.
            if (Cooldown <= 0)
            {
                fillAmm = 1f;
                _boosterViewObject.OverlayIcon.fillAmount = 0f;
                _boosterViewObject.OverlayIcon.enabled = false;
            }
            else
            {
                _boosterViewObject.OverlayIcon.enabled = true;
                // Mathf.Min caps the value at 1, so a negative i gives a full, finished cooldown
                // instead of a fill above 1.
                fillAmm = Mathf.Min((Single)(Cooldown - i) / (Single)Cooldown, 1f);
            }

            _fillAmmount = 1f - fillAmm;
            _fillAmmountCurrent = _fillAmmount;
            _boosterViewObject.OverlayIcon.fillAmount = _fillAmmountCurrent;
            // The cast truncates, so only a fill of at least 1 counts as complete; 0.99 gives 0
            // here.
            _completeCooldown = (Int32)fillAmm == 1 && !IsLocked;

            if (!_completeCooldown)
            {
                String hudTextString = String.Format(Localization.Get("ui_booster_cooldown"), _currentCooldown);
                hudTextString += " " + Localization.Get("ui-moves_" + AddTurnBoosterAnimationView.GetFormLocalization(_currentCooldown));
                CooldownLabel.text = _currentCooldown.ToString();
            }
            else
            {
                // Only in this branch is the grid repositioned, and the default animation played
                // with a 1.5 second delay, at most once per cell because of _isCreated.
                if (_notFirstCooldown || firstCheck)
                {
                    grid.repositionNow = true;

                    if (!_isCreated)
                    {
                        _isCreated = true;
                        // PvE battles use the "ToDefault" trigger and every other battle type uses
                        // "PVPToDefault".
                        PlayState(_fieldView.Model.BattleType != GameTypes.PvEBattle ? "PVPToDefault" : "ToDefault", 1.5f);
                    }
                }
                else
                {
                    PlayState(_fieldView.Model.BattleType != GameTypes.PvEBattle ? "PVPToDefault" : "ToDefault");
                }

                _notFirstCooldown = true;
                CooldownLabel.text = String.Empty;
            }
            // The tooltip is rebuilt each time so that SpecialDescription, such as the random
            // booster's attempts, stays current.
            _tooltip.Text = BoosterView.GetFormattedDescription() + SpecialDescription;
        }

        /// <summary>
        /// StopAllCoroutines cancels any pending fade or trigger from an earlier call, so the
        /// newest state wins. Only the default states also fade in the price and count widgets and
        /// start the SetInited timer.
        /// </summary>
        public void PlayState(String name, Single delay = 0f)
        {
            StopAllCoroutines();
            if (name == "ToDefault" || name == "PVPToDefault")
            {
                StartCoroutine(AnimationPriceShow(_priceWidget, delay));
                StartCoroutine(AnimationPriceShow(_countWidget, delay));
                StartCoroutine(SetInited(delay));
            }
            StartCoroutine(AnimationPlayState(name, delay));
        }

        /// <summary>
        /// A zero delay waits three frame ends instead. In both cases a further 2.5 seconds passes
        /// before the tooltip may unlock.
        /// </summary>
        IEnumerator SetInited(Single delay)
        {
            if (delay == 0f)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitForSeconds(delay);
            }
            yield return new WaitForSeconds(2.5f);

            _inited = true;
        }

        /// <summary>
        /// Fades the widget's alpha up to 1. The rate is computed once from the starting alpha, so
        /// the fade takes about half a second: from alpha 0 the rate is 2 per second. A widget
        /// already at alpha 1 is left as it is.
        /// </summary>
        IEnumerator AnimationPriceShow(UIWidget widget, Single delay)
        {
            if (delay == 0f)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitForSeconds(delay);
            }

            Single delta = (1 - widget.alpha) / 0.5f;

            while (widget.alpha < 1)
            {
                Single alpha = Mathf.Min(1f, widget.alpha + delta * Time.deltaTime);
                widget.alpha = alpha;
                yield return new WaitForEndOfFrame();
            }
        }

        IEnumerator AnimationPlayState(String name, Single delay)
        {
            if (delay == 0f)
            {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitForSeconds(delay);
            }

            // The root is activated before the trigger is set, so the animator can act on it.
            _boosterViewObject.Root.SetActive(true);
            _boosterAnimator.SetTrigger(name);
        }

        /// <summary>
        /// Binds a booster model to this cell. Old subscriptions are removed first so that a
        /// previous booster's events no longer reach this cell. Free boosters subscribe to nothing,
        /// so their action fields stay null after DetachEvents.
        /// </summary>
        public void SetBooster(BoosterMatch3 boosterMatch3)
        {
            DetachEvents();
            _modifCooldown = BoosterMatch3 == boosterMatch3;

            if (boosterMatch3.Id == "random_booster")
            {
                RandomBooster rb = boosterMatch3 as RandomBooster;
                if (rb != null)
                {
                    // The random booster shows its remaining attempts: AddBoostersCount 3 with one
                    // child view shows 2.
                    Int32 count = rb.AddBoostersCount - ChildrenViews.Count;
                    SpecialDescription = "\n" + Localization.Get("ui-attempts") + " " + count;
                }
            }
            else
            {
                SpecialDescription = String.Empty;
            }
            BoosterMatch3 = boosterMatch3;
            // The view data is looked up by the model's Id in the match-3 booster view table.
            BoosterView = _stateManager.Views.Match3View.BoosterMatch3View[BoosterMatch3.Id];

            if (BoosterView.IsFree)
            {
                PriceGo.SetActive(false);
                CountGo.SetActive(false);
            }
            else
            {
                _actionUse = _stateManager.Player.Actions[BoosterView.UseAction];
                _actionUse.Event.Attach(_actionUse.ActionEvent.made, OnBoosterMade, "*UiBoosterCellView -> SetBooster");

                _actionBuy = _stateManager.Player.Actions[BoosterView.BuyAction];
                _actionBuy.Event.Attach(_actionBuy.ActionEvent.made, OnBoosterBuy, "*UiBoosterCellView -> SetBooster");

                _resource = _stateManager.Player.StaticResources[BoosterView.Recource];
                _resource.Event.Attach(_resource.ResourceEvent.changed, OnResourceChanged, "*UiBoosterCellView -> SetBooster");

                PriceGo.SetActive(false);
                CountGo.SetActive(true);
                // Shows the current stock at once; later changes arrive through OnResourceChanged.
                SetResourceAmount(_resource.Amount);
            }

            _boosterViewObject.SetBooster(_stateManager, BoosterView, 0);
            _tooltip.SetTitleKey(BoosterView.Title);
            _tooltip.Text = BoosterView.GetFormattedDescription() + SpecialDescription;



            // A different booster resets Cooldown to the view's step count; the same booster keeps
            // the running value.
            Cooldown = !_modifCooldown ? BoosterView.CooldownStepCount : Cooldown;
            BoosterSeted = true;
        }

        /// <summary>
        /// Builds a PriceView for the action's price type through the factory, looks up its small
        /// icon to get the atlas and sprite, and writes the amount into PriceLabel. It returns
        /// early when the price object is hidden and the cell is locked.
        /// </summary>
        private void SetPrice(Assets.framework.models.actions.Action action)
        {
            if (!PriceGo.activeSelf && IsLocked)
                return;

            IPrice price = action.Price;
            PriceView priceView = (PriceView)FactoryManager.Instance.Build<StateManager, IPrice>(typeof(PriceView), price.Type, _stateManager, price);
            ContentView contentView = _stateManager.Views.ContentsView[priceView.IconSmall];
            UIAtlas atlas = _stateManager.Display.LoadAtlas(contentView);
            PriceSprite.atlas = atlas.GetComponent<UIAtlas>();
            PriceSprite.spriteName = contentView.Sprite;
            PriceLabel.text = priceView.Amount.ToString();
        }

        void OnBoosterBuy(CoreParams cp, IModelParams param)
        {
            _fieldView.IsUseBooster = false;
        }

        void OnResourceChanged(CoreParams cp, IModelParams param)
        {
            Int32 amount = ((ResourcesParams)param).Amount;
            SetResourceAmount(amount);
        }
        /// <summary>
        /// An amount of zero or less clears the count text and shows the plus sprite instead.
        /// </summary>
        void SetResourceAmount(Int32 amount)
        {
            Boolean isAmount = amount > 0;
            CountLabel.text = !isAmount ? String.Empty : amount.ToString();
            PlusSpriteGo.SetActive(!isAmount);
		}

        /// <summary>
        /// Tries to select the booster. While the cooldown is not complete it shows the remaining
        /// moves in red HUD text and stops. It also stops while a use is already running, the cell
        /// is inactive or a transaction dialog is open.
        /// </summary>
        public void SelectBooster()
        {
            if (!_completeCooldown)
            {
                String hudTextString = String.Format(Localization.Get("ui_booster_cooldown"), _currentCooldown);
                hudTextString += " " + Localization.Get("ui-moves_" + AddTurnBoosterAnimationView.GetFormLocalization(_currentCooldown));
                _uiHUDText.ShowHUDText(hudTextString, Color.red, new Vector3(0, 300, 0), String.Empty, 0.0f, 75, FontType.Totemrush);
                return;
            }
            if (_isUse || !_isActive || _isTransactionViewOpen)
                return;

            // Simplifies to: go on only if field control is enabled or the tutorial lock is set.
            if (!_fieldView.ControlEnabled && !(!_fieldView.ControlEnabled && _fieldView.IsTutorialLock))
                return;

            // _isUse is set before the price branch, so a second tap cannot start another use
            // while the shop dialog is open; closing that dialog clears it.
            _isUse = true;
            if (BoosterView.IsFree)
            {
                OnActivateBooster();
            }
            else if (_actionUse.Price.Check())
            {
                OnActivateBooster();
            }
            else
            {
                UiDialogController dialog = _stateManager.Display.ShowDialog("UIBoosterShopView", new Dictionary<String, Object>
            {
                {"booster_cell_view",this},
                {"map_title", _fieldView.Model.BattleView.Title}
            });

                dialog.OnDestroyedDialog += delegate
                {
                    _isUse = false;
                };
            }
        }

        /// <summary>
        /// Undoes a selection that has not been processed: it frees the field, marks the cell
        /// active again and reports OnFinished with false. It does nothing unless a use is in
        /// progress.
        /// </summary>
        public void CancelSelectBooster()
        {
            if (_isUse)
            {
                _fieldView.IsUseBooster = false;
                _isActive = true;
                _isUse = false;

                if (OnFinished != null)
                    OnFinished.Invoke(this, false);
            }
        }

        void OnBoosterMade(CoreParams cp, IModelParams modelParams)
        {

        }

        void OnBoosterMadePremium(CoreParams cp, IModelParams modelParams)
        {

        }

        private void OnActivateBooster()
        {
            _fieldView.IsUseBooster = true;
            if (OnSelected != null)
                OnSelected.Invoke(this);
        }

        public void OnBoosterStart()
        {
            if (OnStart != null)
                OnStart.Invoke(this);
        }

        /// <summary>
        /// Pays for one booster through the buy action when its price passes; otherwise it opens
        /// the crystals transaction dialog. The flag, cleared when the dialog is destroyed, keeps a
        /// second dialog from opening.
        /// </summary>
        public void OnBuyClicked()
        {
            if (_isTransactionViewOpen) return;

            _fieldView.IsUseBooster = false;
            if (_actionBuy.Price.Check())
            {
                _actionBuy.Make();
            }
            else
            {
                if (!_isTransactionViewOpen)
                {
                    _isTransactionViewOpen = true;

                    string widgetName = ScreenInfo.IsMobile ? "UITransactionsView_Mobile" : "UITransactionsView";

                    UiDialogController dialog = _stateManager.Display.ShowDialog(widgetName, new Dictionary<String, Object>() { { "resourceView", "crystals" } });
                    dialog.OnDestroyedDialog += delegate
                    {
                        _isTransactionViewOpen = false;
                        GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("booster_cell_view", "to_buy_booster", false);
                    };
                }
            }
        }

        /// <summary>
        /// Runs on UIRoot.list[0] rather than on this cell, so PlayState's StopAllCoroutines and
        /// the cell's destruction do not cancel it; the null check covers a field that has gone
        /// away meanwhile.
        /// </summary>
        private IEnumerator DelayedFinish(FieldView fieldView, Single delay = 1.6f)
        {
            yield return new WaitForSeconds(delay);
            _isUse = false;
            if (fieldView != null)
                fieldView.IsUseBooster = false;
        }

        /// <summary>
        /// Completes a use once the field has applied it. It first grows the cooldown if the same
        /// booster was rebound, then charges the cost and schedules the field release after
        /// DelayAfterUse. Last it clears _isUse and raises OnFinished with true.
        /// </summary>
        public void OnBoosterProcessed()
        {
            if (_modifCooldown)
            {
                Cooldown += BoosterView.CooldownModifer;
            }

            // A free booster is not charged; it is marked as unset instead.
            if (BoosterView.IsFree)
            {
                BoosterSeted = false;
            }
            else if (_actionUse.Price.Check())
            {
                _actionUse.Make();
            }
            else if (BoosterView.IsFree)
            {
                if (_actionUsePremium.Price.Check())
                    _actionUsePremium.Make();
            }
            else if (_actionBuy.Price.Check())
            {
                _actionBuy.Make();
                _actionUse.Make();
            }

            UIRoot.list[0].StartCoroutine(DelayedFinish(_fieldView, BoosterView.DelayAfterUse));

            _isUse = false;
            if (OnFinished != null)
                OnFinished.Invoke(this, true);
        }

        /// <summary>
        /// Removes every handler that SetBooster attached and nulls the references, so calling it
        /// twice or before any SetBooster does nothing.
        /// </summary>
        private void DetachEvents()
        {
            if (_resource != null)
            {
                _resource.Event.Detach(_resource.ResourceEvent.changed, OnResourceChanged);
            }

            _resource = null;

            if (_actionUse != null)
            {
                _actionUse.Event.Detach(_actionUse.ActionEvent.made, OnBoosterMade);
            }

            _actionUse = null;
            if (_actionUsePremium != null)
            {
                _actionUsePremium.Event.Detach(_actionUsePremium.ActionEvent.made, OnBoosterMadePremium);
            }
            _actionUsePremium = null;
            if (_actionBuy != null)
            {
                _actionBuy.Event.Detach(_actionBuy.ActionEvent.made, OnBoosterBuy);
            }
            _actionBuy = null;
        }

        public void SetActive(Boolean isActive)
        {
            _isActive = isActive;
        }

        /// <summary>
        /// Like SetCooldownImmediatly, but the overlay is eased: _deltaStep is set so that Update
        /// moves the fill over about half a second. Refill plays only when the value changed and
        /// this is not the first update; non-PvE battles also play "PVPCooldown" while waiting.
        /// </summary>
        public void SetColldown(Int32 i)
        {
            if (IsLocked)
                return;

            Boolean modif = _currentCooldown != i;
            _currentCooldown = i;
            Single fillAmm;
            if (Cooldown <= 0)
            {
                fillAmm = 1f;
                _boosterViewObject.OverlayIcon.enabled = false;
                _boosterViewObject.OverlayIcon.fillAmount = 0f;
            }
            else
            {
                _boosterViewObject.OverlayIcon.enabled = true;
                fillAmm = Mathf.Min((Single)(Cooldown - i) / (Single)Cooldown, 1f);
            }

            _fillAmmount = 1f - fillAmm;
            _deltaStep = (_fillAmmount - _fillAmmountCurrent) / 0.5f;
            _completeCooldown = (Int32)fillAmm == 1 && !IsLocked;

            if (!_completeCooldown)
            {
                String hudTextString = String.Format(Localization.Get("ui_booster_cooldown"), _currentCooldown);
                hudTextString += " " + Localization.Get("ui-moves_" + AddTurnBoosterAnimationView.GetFormLocalization(_currentCooldown));
                CooldownLabel.text = _currentCooldown.ToString();

                if (_fieldView.Model.BattleType != GameTypes.PvEBattle)
                {
                    PlayState("PVPCooldown");
                }
            }
            else
            {
                if (_notFirstCooldown)
                {
                    if(modif)
                        PlayState(_fieldView.Model.BattleType != GameTypes.PvEBattle ? "PVPRefill" : "Refill");
                }
                
                _notFirstCooldown = true;
                CooldownLabel.text = String.Empty;
                _tooltip.Text = BoosterView.GetFormattedDescription();
            }
            _tooltip.Text = BoosterView.GetFormattedDescription() + SpecialDescription;
        }

        /// <summary>
        /// A locked cell ignores cooldown updates and fails the completion check in SelectBooster,
        /// so it shows cooldown text instead of selecting.
        /// </summary>
        public void SetLocked()
        {
            IsLocked = true;
            _completeCooldown = false;
            PriceGo.SetActive(false);
        }

        public void OnOrientationChange()
        {
            // Horizontal screens put the tooltip 70 units to the left; other screens put it 70
            // units below.
            _tooltip.SetOrientation(ScreenInfo.IsHorizontal ? TooltipOrientation.Left : TooltipOrientation.Bottom);
            TooltipPlace.transform.localPosition = ScreenInfo.IsHorizontal ? new Vector3(-70, 0) : new Vector3(0, 70);
        }

        private void Update()
        {
            if (_tooltip != null)
            {
                // The tooltip stays locked until a booster is set, the cell is unlocked and the
                // default animation has finished its SetInited wait.
                _tooltip.Lock = IsLocked || !BoosterSeted || !_inited;
            }

            if (_fillAmmount == _fillAmmountCurrent)
                return;

            // When the next step would still be below the target, such as a rising fill after a
            // new cooldown, the value snaps to the target. A falling fill moves down by _deltaStep
            // per second until a step passes the target, and the next frame then snaps it.
            if(_deltaStep * Time.deltaTime + _fillAmmountCurrent < _fillAmmount)
            {
                _fillAmmountCurrent = _fillAmmount;
            }
            else
            {
                _fillAmmountCurrent += _deltaStep * Time.deltaTime;
            }
            _boosterViewObject.OverlayIcon.fillAmount = _fillAmmountCurrent;
        }        

        /// <summary>
        /// Stops this cell's coroutines, removes its event handlers and destroys the tooltip object
        /// created in Init, so nothing calls back into a destroyed cell.
        /// </summary>
        void OnDestroy()
        {
            StopAllCoroutines();
            DetachEvents();

            if (_tooltip != null && _tooltip.gameObject != null)
            {
                Destroy(_tooltip.gameObject);
            }
            BoosterMatch3 = null;
        }

    }
}
