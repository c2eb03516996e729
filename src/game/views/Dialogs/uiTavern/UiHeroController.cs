/*
 * A hero card in the tavern. Init stores the hero and tavern, loads the damage modifier tooltip,
 * and encodes a sort value in the GameObject name. It then spawns the upgrade and main buttons and
 * instantiates the hero's view under HeroViewPlace. It finishes by creating a HeroStatesController
 * with this card and running its first UpdateState. UpdateInfo refreshes the level label and
 * damage modifier, then rebuilds the three booster slots. Most other public methods pass through
 * to the tavern, the HeroViewController or the states controller. OnDestroy tears down the states
 * controller and the tooltip.
 */
namespace Assets.game.views.Dialogs.uiTavern
{
    using System.Collections.Generic;


    using Assets.framework.models.heroes;
    using Assets.game.modelsView.heroes;
    using Assets.game.stateManager;
    using Assets.game.stateManager.display;
    using Assets.game.views.Buttons;

    using game.Components;
    using game.views.Widgets;

    using UnityEngine;

    public class UiHeroController : MonoBehaviour
    {
        public HeroViewController HeroViewController { get; private set; }

        public string FriendId { get; private set; }

        public GameObject Widget;
        public GameObject UpgradeButtonLock;
        public UILabel LockLabel;
        public GameObject TopPanel;
        public GameObject UpgradeButtonPlace;

        public UILabel NameLabel;
        public UILabel LeveLabel;
        public GameObject DamageModiferPlacer;
        public UILabel DamageModiferLabel;

        public GameObject PricePlace;
        public UILabel PriceLabel;
        public UISprite PriceSprite;
        public GameObject BoostersGo;

        public GameObject ButtonPlace;

        public GameObject RestingTimeGo;
        public UILabel RestingTimeLabel;

        public GameObject HeroViewPlace;
        public GameObject HeroViewPrefab;

        private readonly List<UIBoosterView> _boosters = new List<UIBoosterView>();

        private HeroStatesController _heroStatesController;

        private Hero _hero;

        private StateManager _stateManager;

        public GameObject RequirementObject;
        public UILabel RequirementLabel;
        private bool _upgradeLock;
        private string _requirementString;
        [HideInInspector]
        public UiButtonTextController Button;
        [HideInInspector]
        public UIEventListener ButtonEvent;
        private UiAnimatedTooltip _tooltipDamageModifer;
        [HideInInspector]
        public bool PvPLocked = false;

        public UiTavernController Tavern { get; private set; }

        public void Init(StateManager stateManager, Hero hero, UiTavernController uiTavernController, string friendId)
        {
            _hero = hero;
            _stateManager = stateManager;
            Tavern = uiTavernController;
            FriendId = friendId;

            var heroView = _stateManager.Views.HeroesView[_hero.Id];

            _tooltipDamageModifer = _stateManager.Display.LoadTooltip(DamageModiferPlacer.transform, DamageModiferPlacer.GetComponent<BoxCollider>(), TooltipOrientation.Top);
            _tooltipDamageModifer.SetOffset(new Vector3(0, 50));
            NameLabel.text = Localization.Get(heroView.Name);
            UpdateInfo();

            // Starts from the view's Order plus 1000, adds 2000 if the hero is not bought, and
            // adds 3000 if its requirement fails. For example, Order 5 gives 1005 when bought with
            // the requirement met, and 6005 when neither holds.
            var orderId = heroView.Order + 1000;
            if (!hero.Bought)
            {
                orderId += 2000;
            }
            if (!hero.Requirement.Check())
            {
                orderId += 3000;
            }

            name = "HeroView_" + orderId;

            var upgradeButtonPlacer = UpgradeButtonPlace.GetComponent<ButtonPlacer>();
            // The prefab name comes from the placer, as "button_" plus ButtonSize, "_" and
            // ButtonType. Only the upgrade button gets a click handler here. The main Button's
            // listener is exposed through ButtonEvent with nothing attached.
            var upgradeButton = _stateManager.Display.AddChild(UpgradeButtonPlace, "button_" + upgradeButtonPlacer.ButtonSize + "_" + upgradeButtonPlacer.ButtonType).GetComponent<UiButtonTextController>();
            upgradeButton.Init(_stateManager, upgradeButtonPlacer);
            upgradeButton.TextLabel.text = Localization.Get("ui-upgrade");
            UIEventListener.Get(upgradeButton.gameObject).onClickCustom += OnUpgradeClick;

            var buttonPlacer = ButtonPlace.GetComponent<ButtonPlacer>();
            Button = _stateManager.Display.AddChild(ButtonPlace, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType).GetComponent<UiButtonTextController>();
            Button.Init(_stateManager, buttonPlacer);
            ButtonEvent = UIEventListener.Get(Button.gameObject);

            // The hero view is parented under HeroViewPlace and its local position, scale and
            // rotation are reset, so it sits exactly at the placeholder.
            var viewController = Instantiate(HeroViewPrefab);
            var commonTransform = viewController.transform;
            commonTransform.parent = HeroViewPlace.transform;
            commonTransform.localPosition = Vector3.zero;
            commonTransform.localScale = Vector3.one;
            commonTransform.localRotation = Quaternion.identity;

            HeroViewController = viewController.GetComponent<HeroViewController>();
            HeroViewController.Init(_stateManager, _hero);
            // Dragging on the hero pans the tavern's shared draggable camera, but that is disabled
            // during the tutorial.
            HeroViewController.DragCamera.draggableCamera = Tavern.DraggableCamera;
            HeroViewController.DragCamera.enabled = !Tavern.IsTutorial;

            // Built only after the buttons and HeroViewController exist. UpdateState runs straight
            // away to pick the initial state.
            _heroStatesController = new HeroStatesController(_stateManager, _hero, this);

            _heroStatesController.UpdateState();
        }

        /// <summary>
        /// Turns off the hero's collider as well as hiding it, so a hidden card cannot be clicked.
        /// ShowHero undoes both.
        /// </summary>
        public void HideHero()
        {
            Widget.GetComponent<UIWidget>().alpha = 0;
            HeroViewController.HideHero();
            CollidersSetActive(false);
        }

        public void ShowHero()
        {
            Widget.GetComponent<UIWidget>().alpha = 1;
            HeroViewController.ShowHero();
            CollidersSetActive(true);
        }

        /// <summary>
        /// Always builds exactly three slots. Slot i shows the current level's booster i if there
        /// is one. Otherwise it shows a locked slot with the level that unlocks it, or it is
        /// deactivated when no level has that many boosters. Deactivated slots stay in _boosters so
        /// ClearBoosters still destroys them.
        /// </summary>
        public void UpdateBoosters()
        {
            ClearBoosters();
            var levels = _hero.CurrentLevel.Boosters;
            for (var i = 0; i < 3; i++)
            {
                var uiBoosterView = _stateManager.Display.AddChild(BoostersGo, "UIBoosterView").GetComponent<UIBoosterView>();
                if (i < levels.Count)
                {
                    uiBoosterView.Init(_stateManager, levels[i], false, TooltipOrientation.Top);
                }
                else
                {
                    var str = GetStrRequirement(_hero, i);
                    if (str != string.Empty)
                    {
                        uiBoosterView.InitLocked(_stateManager, str, false, TooltipOrientation.Top);
                    }
                    else
                    {
                        uiBoosterView.gameObject.SetActive(false);
                    }
                }

                // The icon widget is moved up 400 and rotated, while the slot root is moved down
                // 400 and rotated back by the same angle. The icon therefore swings along an arc
                // around a point 400 below it and stays upright.
                var rotation = UiTavernController.GetZRotarion(i, 24);
                uiBoosterView.Widget.transform.localPosition += new Vector3(0, 400);
                uiBoosterView.Widget.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, rotation));
                uiBoosterView.transform.localPosition += new Vector3(0, -400);
                uiBoosterView.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -rotation));

                // Gives the tooltip depths of 300 for the first slot, 150 for the second and 200
                // for the third.
                _stateManager.Display.SetDepthRecursively(uiBoosterView.HintPlace.transform, i == 0 ? 300 : 100 + (i * 50));

                _boosters.Add(uiBoosterView);
            }
        }

        /// <summary>
        /// Walks hero.Levels in enumeration order and returns the first level with more than count
        /// boosters. Its key is parsed as a zero-based integer and shown plus one. For example,
        /// with count 2 and level "4" holding 3 boosters, it returns the "ui-lev" text plus " 5".
        /// It returns an empty string when no level qualifies.
        /// </summary>
        private string GetStrRequirement(Hero hero, int count)
        {
            var str = string.Empty;
            foreach (var h in hero.Levels)
            {
                if (h.Value.Boosters.Count > count)
                {
                    str = (int.Parse(h.Key) + 1).ToString();
                    break;
                }
            }

            return !string.IsNullOrEmpty(str) ? Localization.Get("ui-lev") + " " + str : string.Empty;
        }

        public void ClearBoosters()
        {
            foreach (var a in _boosters)
            {
                Destroy(a.gameObject);
            }
            _boosters.Clear();
        }

        public void UpdateInfo()
        {
            // Level ids are zero-based numeric strings, so id "0" is displayed as level 1.
            LeveLabel.text = Localization.Get("ui-lev") + (int.Parse(_hero.CurrentLevel.Id) + 1);
            var heroLevelView = _stateManager.Views.HeroesView[_hero.Id].Levels[_hero.CurrentLevel.Id];
            // A positive modifier shows its panel and value. Otherwise the label reads "1" and the
            // panel's visibility is left unchanged. Either way the tooltip title is formatted from
            // the label text.
            if (heroLevelView.DamageModifer > 0)
            {
                DamageModiferLabel.transform.parent.gameObject.SetActive(true);
                DamageModiferLabel.text = heroLevelView.DamageModifer.ToString();
            }
            else
            {
                DamageModiferLabel.text = "1";
            }
            _tooltipDamageModifer.Title = string.Format(Localization.Get("ui-hero_damage_modifer"), DamageModiferLabel.text);

            UpdateBoosters();
        }

        /// <summary>
        /// Ignored while the card is already in HeroUpgrade or RequirementFail.
        /// </summary>
        public void OnUpgradeClick(GameObject go)
        {
            if (_heroStatesController.CurrentState() != HeroStatesController.HeroStates.HeroUpgrade
             && _heroStatesController.CurrentState() != HeroStatesController.HeroStates.RequirementFail)
            {
                SetState(HeroStatesController.HeroStates.HeroUpgrade);
            }
        }

        public void LockPvp(bool state)
        {
            Tavern.LockPvp(state);
        }

        public void UpdateHeroStates()
        {
            _heroStatesController.UpdateState();
        }

        public void SetState(HeroStatesController.HeroStates state)
        {
            _heroStatesController.SetState(state);
        }

        public void EnabledSelectedLight(bool state)
        {
            HeroViewController.SetActiveLight(state);
        }

        public void ShowTransactionsViewGold()
        {
            DisplayManager displayManager = _stateManager.Display;
            string dialogName = ScreenInfo.IsMobile ? "UITransactionsView_Mobile" : "UITransactionsView";
            UiDialogController dialog = displayManager.ShowDialog(dialogName, new Dictionary<string, object> { { "resourceView", "gold" } });
            dialog.OnDestroyedDialog += () => { GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("hero_controller", "to_buy_resources"); };
        }

        public void ShowTransactionsViewCry()
        {
            DisplayManager displayManager = _stateManager.Display;
            string dialogName = ScreenInfo.IsMobile ? "UITransactionsView_Mobile" : "UITransactionsView";
            UiDialogController dialog = displayManager.ShowDialog(dialogName, new Dictionary<string, object> { { "resourceView", "crystals" } });
            dialog.OnDestroyedDialog += () => { GameAnalyticsManager.Instance.SendCrystalsAmountChangedDesignEvent("hero_controller", "to_buy_crystals"); };
        }

        /// <summary>
        /// Swaps the upgrade button for the lock and shows the requirement text. The values are
        /// stored so ShowHeroInfoView can pass them to the tavern.
        /// </summary>
        public void SetHeroUpgradeLock(bool isLocked, string requirementString)
        {
            _upgradeLock = isLocked;
            _requirementString = requirementString;

            UpgradeButtonPlace.SetActive(!isLocked);
            UpgradeButtonLock.SetActive(isLocked);

            LockLabel.text = requirementString;
        }

        public void ShowHeroInfoView()
        {
            Tavern.ShowHeroInfoView(_hero, _upgradeLock, _requirementString);
        }

        public void CollidersSetActive(bool isActive)
        {
            HeroViewController.Collider.enabled = isActive;
        }

        public void ReloadHero()
        {
            HeroViewController.LoadHero();
        }

        /// <summary>
        /// Coroutines stop first. The states controller is destroyed and cleared, and the tooltip
        /// loaded in Init is removed.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();
            if (_heroStatesController != null)
            {
                _heroStatesController.Destroy();
            }
            _heroStatesController = null;

            if (_tooltipDamageModifer != null)
            {
                Destroy(_tooltipDamageModifer.gameObject);
            }
        }

        public void Hide()
        {
            Tavern.Hide();
        }
    }
}
