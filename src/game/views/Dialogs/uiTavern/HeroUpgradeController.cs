/*
 * Runs the tavern panel that upgrades one hero. Init builds the close and upgrade buttons, then
 * SetBoosters and UpdateInfo fill the panel from the view data of the hero's current and next
 * level. UpdateInfo chooses between a price button and a locked label, and sets _upgradeAvailable
 * when the only failing requirement is "hero_upgrade_available". OnUpgradeClick then takes one of
 * three paths: it offers to skip another hero's training (polled by a timer through
 * UpgradeOnTime), upgrades directly, or offers to buy the missing resource. _buttonLock blocks
 * repeat clicks while a dialog is pending.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using Assets.framework.models.amountBuilders;
using Assets.framework.models.heroes;
using assets.framework.models.prices;
using assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.time;
using Assets.game.modelsView.content;
using Assets.game.modelsView.heroes;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Buttons;
using Assets.game.views.Prices;
using Assets.game.views.requirements.requirementStrings;
using Assets.game.views.Widgets;
using UnityEngine;
using Assets.game.Components;

namespace Assets.game.views.Dialogs.uiTavern
{
    public class HeroUpgradeController : MonoBehaviour
    {
        /// <summary>
        /// Raised with this panel when the close button is clicked; with no listener the click does
        /// nothing.
        /// </summary>
        public System.Action<HeroUpgradeController> CloseClicked;

        public GameObject Widget;

        public GameObject UpgradeButtonPlace;
        public GameObject UpgradeLockedGo;
        public UILabel UpgradeLockedLabel;

        public GameObject CloseButtonPlace;

        public UILabel NameLabel;
        public UILabel LeveLabel;
        public GameObject DamageModiferPlacer;
        public UILabel DamageModiferLabel;
        public Color32 DamageModiferTopColor;
        public Color32 DamageModiferBottomColor;
        public GameObject TimeObject;
        public UILabel TimeLabel;
        public UIGrid BoostersGrid;

        [HideInInspector]
        public UiButtonIconTextController UpgradeButton;

        private HeroView _heroView;
        private readonly List<UIBoosterView> _boosters = new List<UIBoosterView>();

        private StateManager _stateManager;

        /// <summary>
        /// Set by the caller in Init. When true, ShowUpgradeButton shows a lock text instead of the
        /// button, and OnUpgradeClick returns at once.
        /// </summary>
        private bool _upgradeLock;
        /// <summary>
        /// Set when a click is accepted. Cleared when the skip dialog is destroyed, when the buy
        /// dialog is declined, or after the storage warning is shown.
        /// </summary>
        private bool _buttonLock;

        /// <summary>
        /// True when every sub-requirement except "hero_upgrade_available" passes; a click then
        /// offers to skip the training of the hero found by GetUpgradingHero.
        /// </summary>
        private bool _upgradeAvailable;

        private string _requirementString;

        private UiSkipRequirement _speedConstructionDialog;

        /// <summary>
        /// Created on a skip click with UpgradeOnTime as its callback, and disposed by the dialog
        /// callbacks, by UpgradeOnTime and by OnDestroy.
        /// </summary>
        private Timer _timer;
        private Hero _upgradingHero;
        private UiAnimatedTooltip _tooltipDamageModifer;

        public Hero CurrentHero { get; private set; }

        /// <summary>
        /// Lets OnDestroy skip cleanup when Init never ran.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Must run before any other public method, because UpdateInfo and OnUpgradeClick read
        /// CurrentHero, _heroView and the buttons set up here.
        /// </summary>
        public void Init(StateManager stateManager, Hero hero, bool isLocked, string requirementString)
        {
            CurrentHero = hero;
            _stateManager = stateManager;
            _upgradeLock = isLocked;
            _requirementString = requirementString;
            _heroView = _stateManager.Views.HeroesView[CurrentHero.Id];

            _tooltipDamageModifer = _stateManager.Display.LoadTooltip(DamageModiferPlacer.transform, DamageModiferPlacer.GetComponent<BoxCollider>(), TooltipOrientation.Top);
            // Raises the damage tooltip 50 units above its anchor.
            _tooltipDamageModifer.SetOffset(new Vector3(0f, 50f));

            var closeButton = _stateManager.Display.AddChild(CloseButtonPlace, "close_button");
            var closeButtonController = closeButton.GetComponent<UiButtonController>();
            closeButtonController.Init(_stateManager, null);
            UIEventListener.Get(closeButton).onClickCustom += delegate
            {
                if (CloseClicked != null)
                {
                    CloseClicked(this);
                }
            };

            var buttonPlacer = UpgradeButtonPlace.GetComponent<ButtonPlacer>();
            // Builds the prefab name from the placer, e.g. size "medium" and type "green" give
            // "button_medium_green".
            var upgradeButtonGo = _stateManager.Display.AddChild(UpgradeButtonPlace, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            UpgradeButton = upgradeButtonGo.GetComponent<UiButtonIconTextController>();
            UpgradeButton.Init(_stateManager, buttonPlacer);
            // Assigned with = rather than +=, so this replaces any click handler already on the
            // button.
            UIEventListener.Get(UpgradeButton.gameObject).onClickCustom = OnUpgradeClick;
            UpgradeButton.GetComponent<UIWidget>().depth = 50;

            // SetBoosters and UpdateInfo both return early or switch branches on CheckUpgrade, so
            // a hero at maximum level gets no boosters and a "ui-maximum" label.
            SetBoosters();
            UpdateInfo();
            OnChangeOrientation();
            _isInitialized = true;
        }

        public void UpdateInfo()
        {
            NameLabel.text = Localization.Get(_heroView.Name);
            // The level number is appended in each branch below: ids are parsed as integers and
            // shown one higher, so NextLevel.Id "2" shows 3. An id that is not numeric makes
            // int.Parse throw.
            LeveLabel.text = Localization.Get("ui-upgrade_to_level") + " ";

            if (CurrentHero.CheckUpgrade())
            {
                HeroLevelView curLvlInfo = _stateManager.Views.HeroesView[CurrentHero.Id].Levels[CurrentHero.CurrentLevel.Id];
                HeroLevelView nextLvlInfo = _stateManager.Views.HeroesView[CurrentHero.Id].Levels[CurrentHero.NextLevel.Id];
                LeveLabel.text += (int.Parse(CurrentHero.NextLevel.Id) + 1);

                DamageModiferLabel.text = curLvlInfo.DamageModifer.ToString();
                // Example: current 10 and next 12 give dif 2, the label "10  (+2)" and the
                // gradient colours. When dif is 0 the gradient is left as it was.
                int dif = nextLvlInfo.DamageModifer - curLvlInfo.DamageModifer;
                if (dif != 0)
                {
                    string damageModifierText = DamageModiferLabel.text;
                    DamageModiferLabel.text = damageModifierText + "  (+" + dif + ")";
                    DamageModiferLabel.gradientTop = DamageModiferTopColor;
                    DamageModiferLabel.gradientBottom = DamageModiferBottomColor;
                }

                // The tooltip title reuses the label text, so it includes the "(+n)" part when
                // there is a difference.
                _tooltipDamageModifer.Title = string.Format(Localization.Get("ui-hero_damage_modifer"), DamageModiferLabel.text);

                // The time shown is the next level's full upgrade time, formatted by the tavern
                // controller.
                TimeLabel.text = UiTavernController.ParsTime(CurrentHero.NextLevel.UpgradeTime);

                if (CurrentHero.NextLevel.Requirement.Check())
                {
                    // Nothing blocks the upgrade now, so a click no longer offers a skip.
                    _upgradeAvailable = false;
                    ShowUpgradeButton();
                }
                else
                {
                    // Starts true and is cleared by any failing sub-requirement other than
                    // "hero_upgrade_available". Only that one failing, typically because another
                    // hero is training, keeps it true.
                    _upgradeAvailable = true;
                    // The cast result is used without a null check, so this branch relies on the
                    // next level's requirement holding a CompositeRequirement.
                    var requirement = CurrentHero.NextLevel.Requirement.GetRequirement<CompositeRequirement>() as CompositeRequirement;
                    foreach (var req in requirement.Requirements)
                    {
                        if (req.Id() != "hero_upgrade_available")
                        {
                            if (!req.Check())
                                _upgradeAvailable = false;
                        }
                    }
                    if (_upgradeAvailable)
                    {
                        // As when the requirements hold, in place of an earlier refresh's
                        // requirement text.
                        ShowUpgradeButton();
                    }
                    else
                    {
                        // Builds the short requirement text through the factory, keyed by the
                        // requirement's Id, and hides both the time and the button.
                        var requirementStringView = (RequirementStringView)FactoryManager.Instance.Build<StateManager, IRequirement>(typeof(RequirementStringView), CurrentHero.NextLevel.Requirement.Id(), _stateManager, CurrentHero.NextLevel.Requirement);
                        UpgradeLockedLabel.text = requirementStringView.RequirementShortString;
                        TimeObject.SetActive(false);
                        UpgradeButtonPlace.SetActive(false);
                        UpgradeLockedGo.SetActive(true);
                    }
                }
            }
            else
            {
                // Maximum level: shows the current level number and "ui-maximum", with no button
                // or time.
                TimeObject.SetActive(false);
                LeveLabel.text += (int.Parse(CurrentHero.CurrentLevel.Id) + 1);
                UpgradeLockedLabel.text = Localization.Get("ui-maximum");
                UpgradeButtonPlace.SetActive(false);
                UpgradeLockedGo.SetActive(true);
            }
        }

        /// <summary>
        /// The panel shows either the button or the lock text, depending on _upgradeLock.
        /// </summary>
        private void ShowUpgradeButton()
        {
            TimeObject.SetActive(!_upgradeLock);
            UpgradeButtonPlace.SetActive(!_upgradeLock);
            UpgradeLockedGo.SetActive(_upgradeLock);
            if (_upgradeLock)
            {
                // Falls back to the "ui-tavern_busy" text when the caller passed a null or empty
                // requirement string.
                UpgradeLockedLabel.text = !string.IsNullOrEmpty(_requirementString) ? _requirementString : Localization.Get("ui-tavern_busy");
            }
            else
            {
                SetPriceButtonParams();
            }
        }

        /// <summary>
        /// Fills the upgrade button from the next level's price: the view comes from the factory
        /// keyed by Price.Type, the icon sprite from ContentsView, and the text turns red when
        /// Price.Check fails.
        /// </summary>
        private void SetPriceButtonParams()
        {
            var Price = CurrentHero.NextLevel.Price;
            var limitedResourcePriceView = (LimitedResourcePriceView)FactoryManager.Instance.Build<StateManager, IPrice>(typeof(LimitedResourcePriceView), Price.Type, _stateManager, Price);
            var view = _stateManager.Views.ContentsView[limitedResourcePriceView.IconMedium];
            UpgradeButton.IconSprite.spriteName = view.Sprite;
            UpgradeButton.TextLabel.text = limitedResourcePriceView.Amount.ToString();
            UpgradeButton.TextLabel.color = (!Price.Check()) ? Color.red : Color.white;
        }

        /// <summary>
        /// Destroys the previous booster views before rebuilding, so it can be called again without
        /// duplicates.
        /// </summary>
        private void SetBoosters()
        {
            foreach (var boosterView in _boosters)
            {
                Destroy(boosterView.gameObject);
            }
            _boosters.Clear();
            if (!CurrentHero.CheckUpgrade())
            {
                return;
            }
            // Maps each current booster's id prefix to its last "_" segment.
            var curBoosters = new Dictionary<string, string>();
            foreach (var curBoosterId in CurrentHero.CurrentLevel.Boosters)
            {
                var curStr = curBoosterId.Split('_');
                // Cuts at the first character anywhere in the id that also appears in the last
                // segment, e.g. "attack_boost_2" gives key "attack_boost_" and value "2".
                var boosterShortId = curBoosterId.Remove(curBoosterId.IndexOfAny(curStr[curStr.Length - 1].ToCharArray()));
                curBoosters[boosterShortId] = curStr[curStr.Length - 1];
            }
            var boostersId = CurrentHero.NextLevel.Boosters;
            // At most three next-level boosters are considered; any beyond the third are ignored.
            for (var i = 0; i < 3; i++)
            {
                if (i < boostersId.Count)
                {
                    var boosterId = boostersId[i];
                    UIBoosterView newBoosterView = null;
                    var exist = false;
                    foreach (var curBoosterId in curBoosters)
                    {
                        // A next-level booster matches a current one when it contains the prefix.
                        // A different last segment shows it as upgraded; the same segment adds no
                        // view.
                        if (boosterId.Contains(curBoosterId.Key))
                        {
                            var str = boosterId.Split('_');
                            if (str[str.Length - 1] != curBoosterId.Value)
                            {
                                newBoosterView = _stateManager.Display.AddChild(BoostersGrid.gameObject, "UIBoosterView").GetComponent<UIBoosterView>();
                                newBoosterView.Init(_stateManager, boosterId, false, TooltipOrientation.Top);
                                newBoosterView.SetUpgrade(true);
                            }
                            exist = true;
                            break;
                        }
                    }
                    // No current booster matches, so it is shown as new with SetMarck.
                    if (!exist)
                    {
                        newBoosterView = _stateManager.Display.AddChild(BoostersGrid.gameObject, "UIBoosterView").GetComponent<UIBoosterView>();
                        newBoosterView.Init(_stateManager, boosterId, false, TooltipOrientation.Top);
                        newBoosterView.SetMarck(true);
                    }
                    if (newBoosterView != null)
                    {
                        _boosters.Add(newBoosterView);
                        BoostersGrid.repositionNow = true;
                    }
                }
            }
        }

        /// <summary>
        /// Ignores the click at maximum level, when requirements fail and no skip is offered, when
        /// locked by the caller, or while a previous click is pending.
        /// </summary>
        public void OnUpgradeClick(GameObject go)
        {
            if (!CurrentHero.CheckUpgrade() || (!CurrentHero.NextLevel.Requirement.Check() && !_upgradeAvailable) || _upgradeLock || _buttonLock)
            {
                return;
            }
            _buttonLock = true;
            if (_upgradeAvailable)
            {
                // Only another hero in training can make _upgradeAvailable true, so that is the
                // hero whose training is offered for skipping.
                _upgradingHero = GetUpgradingHero();
                if (_upgradingHero != null)
                {
                    var upgradeSkipPriceBuilder = _upgradingHero.CurrentLevel.SkipUpgradePriceBuilder;
                    // Seconds left = UpgradeTime - now + UpgradeTs, e.g. start 1000, duration 600,
                    // now 1300 gives 300.
                    var construcionTimeLeft = _upgradingHero.CurrentLevel.UpgradeTime - TimeValue.GetUnixTimeDouble() + _upgradingHero.UpgradeTs;
                    var speedConstructionModel = new UiHeroSkipForCrystalsDialog(_stateManager, upgradeSkipPriceBuilder, (int)construcionTimeLeft, Localization.Get("ui-skip_training_other_immediately"));
                    _speedConstructionDialog = _stateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object> { { "dialogModel", speedConstructionModel } }) as UiSkipRequirement;
                    // The timer is disposed whether or not the skip is confirmed. The SkipUpgrade
                    // handler is attached before SkipUpgrade is called, so the event it raises is
                    // caught.
                    _speedConstructionDialog.OnConfirmed += delegate (bool confirmed)
                    {
                        if (_timer != null)
                        {
                            _timer.Dispose();
                        }
                        if (confirmed)
                        {
                            _upgradingHero.Event.Attach(_upgradingHero.HeroEvent.SkipUpgrade, UpgradingHeroOnSkipUpgrade, "HeroUpgradeController - OnUpgradeClick");
                            _upgradingHero.SkipUpgrade();
                        }
                    };
                    // Destroying the dialog, whatever the answer, frees the button for the next
                    // click.
                    _speedConstructionDialog.OnDestroyedDialog += delegate
                    {
                        if (_timer != null)
                        {
                            _timer.Dispose();
                        }
                        _buttonLock = false;
                        _speedConstructionDialog = null;
                    };
                    // Keeps the dialog's countdown current through UpgradeOnTime.
                    _timer = Timer.Create(0.3f, UpgradeOnTime, false);
                }
                else
                {
                    // The other hero's training ended while no skip dialog was open, so
                    // UpgradeOnTime never cleared the flag: the click takes the normal path.
                    _upgradeAvailable = false;
                    _buttonLock = false;
                    // Re-enters with both flags cleared, so the price branch below handles the
                    // click.
                    OnUpgradeClick(go);
                }
            }
            else
            {
                if (CurrentHero.NextLevel.Price.Check())
                {
                    CurrentHero.Upgrade();
                }
                else
                {
                    var price = (LimitedResourcePrice)CurrentHero.NextLevel.Price;
                    var resource = price.Resource();
                    var needResourceView = (PriceView)FactoryManager.Instance.Build<StateManager, LimitedResourcePrice>(typeof(PriceView), price.Type, _stateManager, price);
                    // Buying is offered only if storage (Maximum + Boost) can hold the needed
                    // amount, e.g. 1000 + 200 against 1500 shows the warning instead.
                    if (resource.Maximum + resource.Boost >= needResourceView.Amount)
                    {
                        var buyResourcesDialog = new UiBuyForCrystalsDialog(_stateManager, price);
                        var speedConstructionDialog = _stateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object> { { "dialogModel", buyResourcesDialog } });
                        // Assigned with =, replacing any handler the dialog already had;
                        // confirming upgrades the hero.
                        speedConstructionDialog.OnConfirmed = delegate(bool isConfirmed) 
                        {
                            if (isConfirmed)
                            {
                                CurrentHero.Upgrade();
                            }
                            else
                            {
                                _buttonLock = false;
                            }
                        };
                    }
                    else
                    {
                        _stateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object> { { "title", "ui-warning" }, { "text", "ui-storages_too_small" }, { "onlyYesButton", true }, { "yesButtonText", "ui-continue" } });
                        _buttonLock = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs once: it clears the skip flag and detaches itself from the hero's SkipUpgrade
        /// event.
        /// </summary>
        private void UpgradingHeroOnSkipUpgrade(CoreParams coreParams, IModelParams modelParams)
        {
            _upgradeAvailable = false;
            _upgradingHero.Event.Detach(_upgradingHero.HeroEvent.SkipUpgrade, UpgradingHeroOnSkipUpgrade);
        }

        /// <summary>
        /// While time remains it updates the open dialog's skip time. Once the training is over it
        /// stops the timer, clears the skip flag and hides the dialog.
        /// </summary>
        private void UpgradeOnTime()
        {
            var construcionTimeLeft = _upgradingHero.CurrentLevel.UpgradeTime - TimeValue.GetUnixTimeDouble() + _upgradingHero.UpgradeTs;
            if (construcionTimeLeft > 0)
            {
                if (_speedConstructionDialog != null)
                {
                    (_speedConstructionDialog.DialogModel as UiHeroSkipForCrystalsDialog).SetTimeSkip((int)construcionTimeLeft);
                }
            }
            else
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                }
                _upgradeAvailable = false;
                if (_speedConstructionDialog != null)
                {
                    _speedConstructionDialog.Hide();
                }
            }
        }

        /// <summary>
        /// Returns the first hero in Player.Heroes that reports InUpgrade, in that collection's
        /// iteration order, or null if none does.
        /// </summary>
        private Hero GetUpgradingHero()
        {
            foreach (var upgradingHero in _stateManager.Player.Heroes)
            {
                if (upgradingHero.Value.InUpgrade())
                {
                    return upgradingHero.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Fades the widget from alpha 1 to 0 over 0.1 seconds, then destroys this object when the
        /// tween finishes.
        /// </summary>
        public void DoDestroy()
        {
            TweenAlpha alpha = Widget.GetComponent<TweenAlpha>();
    
            alpha.AddOnFinished(() => { Destroy(gameObject); }, true);
            alpha.from = 1;
            alpha.to = 0;
            alpha.duration = 0.1f;
            alpha.ResetToBeginning();
            alpha.PlayForward();
        }

        public void OnChangeOrientation()
        {
            // Landscape screens shift the widget 230 units right; both layouts sit 20 units down.
            Widget.transform.localPosition = !ScreenInfo.IsHorizontal ? new Vector3(0f, -20f) : new Vector3(230f, -20f);
        }

        /// <summary>
        /// Removes the tooltip and booster views, drops references and disposes the timer so no
        /// callback reaches a destroyed panel.
        /// </summary>
        private void OnDestroy()
        {
            if (!_isInitialized)
            {
                return;
            }
            StopAllCoroutines();
            if (_tooltipDamageModifer != null)
                Destroy(_tooltipDamageModifer.gameObject);
            foreach (var boosterView in _boosters)
            {
                Destroy(boosterView);
            }
            _boosters.Clear();
            _upgradingHero = null;
            _speedConstructionDialog = null;
            if (_timer != null)
            {
                _timer.Dispose();
            }
        }
    }
}
