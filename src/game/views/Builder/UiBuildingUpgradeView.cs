/*
 * Builds and runs the dialog for upgrading one building. Init reads the building, its template and
 * its UI view from the dialog parameters and shows a preview of the next level. It fills a stats
 * grid with rows for hit points, renewable production and capacity, storage capacity and special
 * level stats, then creates the upgrade button, hides it behind unmet requirements, prices it, and
 * adds either an unlock panel or one description row. Each helper takes the next level as the
 * current level id parsed as an integer plus one, and the top level as the level count minus one.
 * Clicking the button runs Upgrade, which may open a speed-up or buy-for-crystals dialog whose
 * confirmation calls Upgrade again; the dialog is hidden only after a successful upgrade.
 */
using System;
using System.Collections.Generic;
using Assets.game.modelsView.buildings.levels;
using Assets.framework.models.buildings;
using Assets.framework.models.map;
using assets.framework.models.prices;
using assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.renewableResources.dynamicRenewableResource;
using assets.framework.models.resources.resources;
using assets.framework.models.rewards;
using Assets.game.Components;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Builder.Buildings;
using assets.framework.core.factories;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using Assets.game.views.Prices;
using Assets.game.views.requirements.requirementStrings;
using Assets.game.views.rewards;
using UnityEngine;

namespace Assets.game.views.Builder
{
    /// <summary>
    /// Dialog controller whose fields are filled in Init or by the helpers it calls, so none of the
    /// private state is usable before Init has run.
    /// </summary>
    public class UiBuildingUpgradeView : UiDialogController
    {
        /// <summary>
        /// Scene references set in the inspector; the placer objects are parents into which prefabs
        /// are instantiated at runtime.
        /// </summary>
        public GameObject Root;
        public GameObject UpgradeButtonPlacer;
        public GameObject BuildingItemPlacer;
        /// <summary>
        /// Only ever activated, by CheckUpgradeRequirements; its starting state comes from the
        /// prefab, and while it is active in the hierarchy the upgrade button placer is hidden.
        /// </summary>
        public GameObject RequirementView;
        public UISprite ItemSprite;
        public UISprite UpgradeLockedSprite;
        public UILabel NameLabel;
        public UILabel UpgradeLockedLabel;
        public UILabel UpgradeTimeLabel;
        /// <summary>
        /// Parent of every stat row; Init repositions it once, after all rows have been added.
        /// </summary>
        public UIGrid StatsGrid;
        public GameObject UnlockObjectsPlacer;
        /// <summary>
        /// Live building model, whose Level and Levels are read for current and next level data.
        /// </summary>
        private Building _building;
        private UiBuildingView _buildingView;
        /// <summary>
        /// Template model; its Levels supply storage prices, and Upgrade reads the next price from
        /// it.
        /// </summary>
        private BuildingTemplate _buildingTemplate;
        /// <summary>
        /// View data for the template, looked up by template id; gives names, level prefabs and
        /// level stats.
        /// </summary>
        private BuildingView _buildingTemplateView;
        private GameObject _buildingItemView;
        private UiButtonIconTextController _upgradeButton;
        private UiButtonIconTextController _upgradeInstantButton;
        /// <summary>
        /// Price of the next level, set by CalculateUpgradePrices; it stays null at the top level,
        /// because that method returns before assigning it.
        /// </summary>
        private ResourcePrice _resourcePrice;
        /// <summary>
        /// Rows added to StatsGrid in creation order; its Count gives each new row a distinct
        /// "StatItem" name.
        /// </summary>
        private readonly List<UiBuildingInfoItemView> _statsList = new List<UiBuildingInfoItemView>();
        /// <summary>
        /// Created only when the building view lists buildings unlocked by the upgrade; OnHide
        /// forwards to it when present.
        /// </summary>
        private BuildingUpgradeView.UpgradeUnlockView _upgradeUnlockView;

        protected override void Init()
        {
            base.Init();

            DialogBackground.transform.localPosition = new Vector3(0, 0, -100f);

            // The casts throw InvalidCastException if a parameter entry holds another type, so
            // callers must pass these three entries with these types.
            _buildingTemplate = (BuildingTemplate) Param["buildingTemplate"];
            _building = (Building) Param["building"];
            _buildingView = (UiBuildingView) Param["buildingView"];

            // Template views are read from builder map "0", as are the player maps in Upgrade and
            // InitBuildingUnlocks, so only buildings on that map are handled.
            _buildingTemplateView = StateManager.Views.BuilderMapsView["0"].BuildingsView[_buildingTemplate.Id];

            // The level number shown is nextLevel + 1: for current level id "2" the next id is 3
            // and the header reads "upgrade to level 4". At the top level the plain upgrade title
            // is used.
            int nextLevel = int.Parse(_building.Level.Id) + 1;
            if (_buildingTemplateView.LevelsView.Exist(nextLevel.ToString()))
            {
                HeadLabel.text = Localization.Get("ui-upgrade_to_level") + " " + (nextLevel + 1);
            }
            else
            {
                HeadLabel.text = Localization.Get("ui-upgrade");
            }

            NameLabel.text = Localization.Get(_buildingTemplateView.Name);

            // Fallback background prefab, used when the template view names none.
            string background = "UIBuildingUpgrade_Building_1x1";
            if (!string.IsNullOrEmpty(_buildingTemplateView.InfoBackgroundPrefab))
            {
                background = _buildingTemplateView.InfoBackgroundPrefab;
            }
            var backgroundContent = StateManager.Display.LoadPrefab(background);
            NGUITools.AddChild(BuildingItemPlacer, backgroundContent);

            // The preview shows the next level's prefab when it exists; at the top level it falls
            // back to the current level.
            string level = _building.Level.Id;
            string nextLevel2 = (int.Parse(_building.Level.Id) + 1).ToString();
            if (_buildingTemplateView.LevelsView.Exist(nextLevel2))
            {
                level = nextLevel2;
            }

            // Content holds the prefab name of the level's building graphic.
            var go = StateManager.Display.LoadPrefab(_buildingTemplateView.LevelsView[level].Content);
            _buildingItemView = NGUITools.AddChild(BuildingItemPlacer, go);
            {
                _buildingItemView.GetComponent<UiBuildingView>().UnlockedViewItemPrepare(10);
            }

            // Each stat helper appends rows to StatsGrid; the order of these calls is the order of
            // the rows.
            CalculateHpStats();
            CalculateRenewableResourceStats();
            CalculateStorageStats();
            CalculateSpecialStats();

            // Reposition must run after all rows are added, or rows created later are not laid
            // out.
            StatsGrid.Reposition();

            UpdateTimeLabel();
            // The upgrade button must exist before CalculateUpgradePrices, which writes its label
            // and icon or hides it.
            InstantiateUpgradeButtons();
            // CheckUpgradeRequirements can activate RequirementView and then hide the button
            // placer, overriding the button's own visibility.
            CheckUpgradeRequirements();
            CalculateUpgradePrices();
            InitBuildingUnlocks();
        }

        /// <summary>
        /// Writes the next level's build time using at most two adjacent units, starting from the
        /// largest non-zero one. For 90061 s (1 d 1 h 1 m 1 s) it shows "1 d 1 h"; for 86460 s (1 d
        /// 0 h 1 m) it shows only "1 d", because the zero hour still closes the pair; for 125 s it
        /// shows "2 m 5 s". Zero or negative time shows "-", and the top level shows an empty
        /// label.
        /// </summary>
        private void UpdateTimeLabel()
        {
            string nextLevel = (int.Parse(_building.Level.Id) + 1).ToString();
            if (_building.Levels.Exist(nextLevel))
            {
                long buildingTime = _building.Levels[nextLevel].BuildTime;
                if (buildingTime > 0)
                {
                    // The division is integer division on longs, so Floor does not change the
                    // result; 3700 s gives 0 d, 1 h, 1 m, 40 s.
                    long d = (long) Mathf.Floor(buildingTime/86400);
                    long h = (long) Mathf.Floor(buildingTime%86400/3600);
                    long m = (long) Mathf.Floor(buildingTime%3600/60);
                    long s = buildingTime%60;

                    string g = string.Empty;
                    bool isStarted = false;
                    // isStarted marks that a unit has been written; isAllFilled marks that the
                    // unit after it has been reached, whether or not that unit was written.
                    bool isAllFilled = false;
                    if (d > 0)
                    {
                        g += (d < 10 ? d.ToString("0") : d.ToString("00")) + " " + Localization.Get("d") + " ";
                        isStarted = true;
                    }
                    if (h > 0)
                    {
                        g += (h < 10 ? h.ToString("0") : h.ToString("00")) + " " + Localization.Get("h") + " ";
                        if (isStarted)
                        {
                            isAllFilled = true;
                        }
                        else
                        {
                            isStarted = true;
                        }
                    }
                    else if (isStarted)
                    {
                        isAllFilled = true;
                    }

                    // Once a larger unit has started, a zero value here still ends the output, so
                    // no gap such as "1 h 5 s" is ever produced.
                    if (m > 0 && !isAllFilled)
                    {
                        g += (m < 10 ? m.ToString("0") : m.ToString("00")) + " " + Localization.Get("m") + " ";
                        if (isStarted)
                        {
                            isAllFilled = true;
                        }
                        else
                        {
                            isStarted = true;
                        }
                    }
                    else if (isStarted)
                    {
                        isAllFilled = true;
                    }
                    // Seconds appear only when a unit before them opened the pair or the time is
                    // under a minute.
                    if (s > 0 && !isAllFilled)
                    {
                        g += (s < 10 ? s.ToString("0") : s.ToString("00")) + " " + Localization.Get("s") + " ";
                    }
                    UpgradeTimeLabel.text = g;
                }
                else
                {
                    UpgradeTimeLabel.text = "-";
                }
            }
            else
            {
                UpgradeTimeLabel.text = string.Empty;
            }
        }

        /// <summary>
        /// The button prefab is chosen by name from the size and type set on the placer's
        /// ButtonPlacer, e.g. "button_&lt;size&gt;_&lt;type&gt;".
        /// </summary>
        private void InstantiateUpgradeButtons()
        {
            ButtonPlacer placeButton = UpgradeButtonPlacer.GetComponent<ButtonPlacer>();
            _upgradeButton = StateManager.Display.AddChild(UpgradeButtonPlacer, "button_" + placeButton.ButtonSize + "_" + placeButton.ButtonType, true, false).GetComponent<UiButtonIconTextController>();
            _upgradeButton.Init(StateManager, placeButton);
            // Clicks go through OnUpgradeClicked, which reports to the tutorial before calling
            // Upgrade.
            UIEventListener.Get(_upgradeButton.gameObject).onClickCustom += OnUpgradeClicked;
        }

        /// <summary>
        /// Shows the lock sprite and label only when the next level exists, its requirement fails,
        /// and the requirement view built for it has a non-empty short text. In every other case
        /// both are hidden.
        /// </summary>
        private void CheckUpgradeRequirements()
        {
            string nextLevel = (int.Parse(_building.Level.Id) + 1).ToString();
            if (_building.Levels.Exist(nextLevel))
            {
                if (!_building.Levels[nextLevel].Requirement.Check())
                {
                    // The requirement's Id selects which RequirementStringView the factory builds
                    // for this requirement.
                    var requirementView = (RequirementStringView) FactoryManager.Instance.Build<StateManager, IRequirement>(typeof (RequirementStringView), _building.Levels[nextLevel].Requirement.Id(), StateManager, _building.Levels[nextLevel].Requirement);
                    string requirementShortString = string.Empty;
                    if (!string.IsNullOrEmpty(requirementView.RequirementShortString))
                    {
                        requirementShortString = requirementView.RequirementShortString;
                        // RequirementView is activated only for a non-empty short text; an unmet
                        // requirement without text leaves the button usable here.
                        RequirementView.SetActive(true);
                    }

                    UpgradeLockedLabel.text = requirementShortString;
                    if (string.IsNullOrEmpty(requirementShortString))
                    {
                        UpgradeLockedSprite.gameObject.SetActive(false);
                        UpgradeLockedLabel.gameObject.SetActive(false);
                    }
                    else
                    {
                        UpgradeLockedSprite.gameObject.SetActive(true);
                        UpgradeLockedLabel.gameObject.SetActive(true);
                    }
                }
                else
                {
                    UpgradeLockedSprite.gameObject.SetActive(false);
                    UpgradeLockedLabel.gameObject.SetActive(false);
                }
            }
            else
            {
                UpgradeLockedSprite.gameObject.SetActive(false);
                UpgradeLockedLabel.gameObject.SetActive(false);
            }

            // activeInHierarchy also depends on RequirementView's parents, so a hidden parent
            // keeps the button visible even when RequirementView itself is active.
            UpgradeButtonPlacer.SetActive(!RequirementView.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Adds the hit points row. HP comes from the match-3 element of the current level, falling
        /// back to its trigger element when no element name is set. The bar compares current HP
        /// with the top level's HP and the gain of the next level.
        /// </summary>
        private void CalculateHpStats()
        {
            var item = StateManager.Display.LoadPrefab("UiBuildingInfoProgressBarItemView");
            GameObject itemObj = NGUITools.AddChild(StatsGrid.gameObject, item);
            itemObj.name = "StatItem" + _statsList.Count;
            var itemView = itemObj.GetComponent<UiBuildingInfoItemView>();

            ContentView iconContent = StateManager.Views.ContentsView["icon_info_hp"];

            itemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(iconContent);
            itemView.ItemSprite.spriteName = iconContent.Sprite;

            itemView.TitleLabel.text = Localization.Get("info-hp");
            string elementName = _buildingTemplateView.LevelsView[_building.Level.Id].Match3Element;
            if (string.IsNullOrEmpty(elementName))
            {
                elementName = _buildingTemplateView.LevelsView[_building.Level.Id].Match3ElementTrigger;
            }
            int hp = StateManager.Views.Match3View.ElementsView[elementName].Hp;
            itemView.AmountLabel.text = hp.ToString();

            int hpAdd = 0;
            string nextLevel = (int.Parse(_building.Level.Id) + 1).ToString();
            if (_buildingTemplateView.LevelsView.Exist(nextLevel))
            {
                elementName = _buildingTemplateView.LevelsView[nextLevel].Match3Element;
                if (string.IsNullOrEmpty(elementName))
                {
                    elementName = _buildingTemplateView.LevelsView[nextLevel].Match3ElementTrigger;
                }
                // Example: current element 120 HP, next 150 HP gives hpAdd 30 and the label " +
                // 30". A drop or no change leaves the label unset, but the bar still receives the
                // value.
                hpAdd = StateManager.Views.Match3View.ElementsView[elementName].Hp - hp;
                if (hpAdd > 0)
                {
                    itemView.AmountAddLabel.text = " + " + hpAdd;
                }
            }

            // Assumes level ids run from "0" with no gaps: five levels "0" to "4" give Count 5 and
            // top id "4".
            int maximum = _buildingTemplateView.LevelsView.Count() - 1;
            elementName = _buildingTemplateView.LevelsView[maximum.ToString()].Match3Element;
            if (string.IsNullOrEmpty(elementName))
            {
                elementName = _buildingTemplateView.LevelsView[maximum.ToString()].Match3ElementTrigger;
            }
            int hpMax = StateManager.Views.Match3View.ElementsView[elementName].Hp;
            itemObj.GetComponent<UiBuildingInfoProgressBarItemView>().SetBarAmount(hpMax, hp, hpAdd);

            _statsList.Add(itemView);
        }

        /// <summary>
        /// Adds two rows when the building has a renewable resource reward, i.e. its reward Type is
        /// non-empty: production per hour and capacity. Each row shows the current value and the
        /// gain at the next level, with the bar scaled to the top level.
        /// </summary>
        private void CalculateRenewableResourceStats()
        {
            var item = StateManager.Display.LoadPrefab("UiBuildingInfoProgressBarItemView");
            var reward = _building.DynamicRenewableResource.Reward;
            if (reward.Type != string.Empty)
            {
                // The reward Type selects which SetAmountRewardView the factory builds; it
                // supplies the icon keys for both rows.
                var rewardView = (SetAmountRewardView) FactoryManager.Instance.Build<StateManager, SetAmountReward>(typeof (SetAmountRewardView), reward.Type, StateManager, reward);

                string iconContentKey = rewardView.IconAmount;
                ContentView iconContent = StateManager.Views.ContentsView[iconContentKey];

                GameObject itemCreationObj = NGUITools.AddChild(StatsGrid.gameObject, item);
                itemCreationObj.name = "StatItem" + _statsList.Count;
                var itemCreationView = itemCreationObj.GetComponent<UiBuildingInfoItemView>();

                itemCreationView.ItemSprite.atlas = StateManager.Display.LoadAtlas(iconContent);
                itemCreationView.ItemSprite.spriteName = iconContent.Sprite;

                itemCreationView.TitleLabel.text = Localization.Get("info-makes");

                // Rate per hour is RecoveryStep items every RecoveryTime seconds scaled to 3600 s:
                // step 5 every 600 s gives 5 * 3600 / 600 = 30, shown truncated as "30".
                float itemCreationCount = (_building.DynamicRenewableResource.LevelResource.RecoveryStep*3600f)/
                                          _building.DynamicRenewableResource.LevelResource.RecoveryTime;
                itemCreationView.AmountLabel.text = (int)itemCreationCount + " " + Localization.Get("info-per_hour");

                // This variable holds the current level id. The next level's info is fetched with
                // id + 1 on the following line. At the top level, the current level's info is used
                // instead.
                int nextLevel = int.Parse(_building.Level.Id);
                // Existence is checked on the model levels while the top level below comes from
                // the template view's level count, so both collections must list the same ids.
                DynamicRenewableResourceLevelInfo nextLevelInfo = _building.Levels.Exist((nextLevel + 1).ToString())
                    ? _building.DynamicRenewableResource.GetLevelInfo((nextLevel + 1).ToString())
                    : _building.DynamicRenewableResource.GetLevelInfo(_building.Level.Id);

                int maximum = _buildingTemplateView.LevelsView.Count() - 1;
                DynamicRenewableResourceLevelInfo maximumInfo = _building.DynamicRenewableResource.GetLevelInfo(maximum.ToString());
                float itemCreationMax = (maximumInfo.RecoveryStep*3600f)/maximumInfo.RecoveryTime;

                float itemCreationCountAdd = (nextLevelInfo.RecoveryStep*3600f)/nextLevelInfo.RecoveryTime;
                // At the top level nextLevelInfo is the current level's info, so this difference
                // is 0 and the add label is cleared.
                float itemCreationCountAdd2 = itemCreationCountAdd - itemCreationCount;

                if (itemCreationCountAdd2 > 0)
                {
                    itemCreationView.AmountAddLabel.text = " + " + (int) itemCreationCountAdd2;
                }
                else
                {
                    itemCreationView.AmountAddLabel.text = string.Empty;
                }
                // Values are truncated to int for the bar; a rate of 30.9 per hour counts as 30.
                itemCreationObj.GetComponent<UiBuildingInfoProgressBarItemView>().SetBarAmount((int)itemCreationMax, (int)itemCreationCount, (int)itemCreationCountAdd2);
                _statsList.Add(itemCreationView);

                // The same loaded prefab is reused for the capacity row.
                itemCreationObj = NGUITools.AddChild(StatsGrid.gameObject, item);
                itemCreationObj.name = "StatItem" + _statsList.Count;
                var itemCreationView2 = itemCreationObj.GetComponent<UiBuildingInfoItemView>();

                iconContentKey = rewardView.IconStored;
                iconContent = StateManager.Views.ContentsView[iconContentKey];
                itemCreationView2.ItemSprite.atlas = StateManager.Display.LoadAtlas(iconContent);
                itemCreationView2.ItemSprite.spriteName = iconContent.Sprite;

                itemCreationView2.TitleLabel.text = Localization.Get("info-capacity");

                int itemCreationMaximum = _building.DynamicRenewableResource.LevelResource.RenewableMaximum;
                itemCreationView2.AmountLabel.text = GameHelper.GetDigitString(itemCreationMaximum);
                // Capacity gain: current maximum 100 and next 150 give " + 50".
                int itemCreationMaximumAdd = nextLevelInfo.RenewableMaximum - itemCreationMaximum;
                if (itemCreationMaximumAdd > 0)
                {
                    itemCreationView2.AmountAddLabel.text = " + " + itemCreationMaximumAdd;
                }
                itemCreationObj.GetComponent<UiBuildingInfoProgressBarItemView>().SetBarAmount(maximumInfo.RenewableMaximum, itemCreationMaximum, nextLevelInfo.RenewableMaximum - itemCreationMaximum);
                _statsList.Add(itemCreationView2);
            }
        }

        /// <summary>
        /// Adds a storage capacity row when the current level's storage price has a path that
        /// resolves to a limited resource. The shown number is the current storage price amount;
        /// the bar uses the template's top level amount as its maximum and the next level's amount
        /// minus the current one as its gain.
        /// </summary>
        private void CalculateStorageStats()
        {
            if (_building.Level.StorageEffectPrice.Path != null)
            {
                var storageEffectPrice = (ResourcePrice) _building.Level.StorageEffectPrice;
                LimitedResource limitedResource = _building.Level.StorageEffectPrice.Path.PathResult.GetObject<LimitedResource>();
                if (limitedResource != null)
                {
                    var storageStat = StateManager.Display.LoadPrefab("UiBuildingInfoProgressBarItemView");
                    string iconContentKey = StateManager.Views.LimitedResourcesView[limitedResource.Id].IconStored;
                    ContentView iconContent = StateManager.Views.ContentsView[iconContentKey];
                    GameObject statItemObj = NGUITools.AddChild(StatsGrid.gameObject, storageStat);
                    statItemObj.name = "StatItem" + _statsList.Count;
                    var statItemView = statItemObj.GetComponent<UiBuildingInfoItemView>();

                    statItemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(iconContent);
                    statItemView.ItemSprite.spriteName = iconContent.Sprite;

                    statItemView.TitleLabel.text = Localization.Get("info-capacity");
                    // Amounts are evaluated with the player's Randoms, so the label and the bar
                    // values read below each evaluate the amount again.
                    statItemView.AmountLabel.text = GameHelper.GetDigitString(storageEffectPrice.Amount.Number(StateManager.Player.Randoms));
                    _statsList.Add(statItemView);

                    var progressBar = statItemObj.GetComponent<UiBuildingInfoProgressBarItemView>();
                    // Top level is taken from the template model's levels, not the view's, unlike
                    // the HP and renewable rows.
                    int maximum = _buildingTemplate.Levels.Count() - 1;
                    var storageEffectPriceMax = (ResourcePrice) _buildingTemplate.Levels[maximum.ToString()].StorageEffectPrice;
                    int maxAmount = storageEffectPriceMax.Amount.Number(StateManager.Player.Randoms);
                    int nowAmount = storageEffectPrice.Amount.Number(StateManager.Player.Randoms);
                    int addedAmount = 0;
                    string nextLevel = (int.Parse(_building.Level.Id) + 1).ToString();
                    if (_buildingTemplate.Levels.Exist(nextLevel))
                    {
                        // Example: current storage 500 and next 800 give addedAmount 300 and the
                        // label " + 300"; at the top level it stays 0.
                        addedAmount = ((ResourcePrice) _buildingTemplate.Levels[nextLevel].StorageEffectPrice).Amount.Number(StateManager.Player.Randoms) - nowAmount;
                    }
                    progressBar.SetBarAmount(maxAmount, nowAmount, addedAmount);
                    if (addedAmount > 0)
                    {
                        statItemView.AmountAddLabel.text = " + " + addedAmount;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one text row per entry in the current level's special stats, using a separate
        /// prefab without a progress bar. Icon is a content key, and Type and Description are
        /// localization keys. With no stats object, no rows are added.
        /// </summary>
        private void CalculateSpecialStats()
        {
            LevelStatsView levelStatView = _buildingTemplateView.LevelsView[_building.Level.Id].LevelStatsView;
            if (levelStatView != null) {
                GameObject specialInfoItemPrefab = StateManager.Display.LoadPrefab("UiBuildingSpecialInfoItemView");
                foreach (KeyValuePair<string, LevelStatView> view in levelStatView) {
                        GameObject statItemObj = NGUITools.AddChild(StatsGrid.gameObject, specialInfoItemPrefab);
                        statItemObj.name = "StatItem" + _statsList.Count;
                        var statItemView = statItemObj.GetComponent<UiBuildingInfoItemView>();
                        ContentView iconContent = StateManager.Views.ContentsView[view.Value.Icon];
                        statItemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(iconContent);
                        statItemView.ItemSprite.spriteName = iconContent.Sprite;
                        statItemView.TitleLabel.text = Localization.Get(view.Value.Type);
                        statItemView.AmountLabel.text = Localization.Get(view.Value.Description);
                        _statsList.Add(statItemView);
                }
            }
        }

        /// <summary>
        /// At the top level the button is hidden and the method returns before _resourcePrice is
        /// set. Otherwise the label shows the next level's price amount, turned red when the price
        /// check fails, and the icon shows the price currency when the price path resolves to a
        /// limited resource.
        /// </summary>
        private void CalculateUpgradePrices()
        {
            string nextLevel = (int.Parse(_building.Level.Id) + 1).ToString();
            if (!_building.Levels.Exist(nextLevel))
            {
                _upgradeButton.gameObject.SetActive(false);
                return;
            }

            _resourcePrice = (ResourcePrice) _building.Levels[nextLevel].Price;
            _upgradeButton.Label.text = GameHelper.GetDigitString(_resourcePrice.Amount.Number(StateManager.Player.Randoms));
            if (!_resourcePrice.Check())
            {
                // Red label with a dark red outline marks an unaffordable price; UpdateView
                // restores white and black.
                _upgradeButton.Label.color = new Color32(230, 20, 20, 255);
                _upgradeButton.Label.effectColor = new Color32(100, 10, 10, 255);
            }

            if (_resourcePrice.Path != null)
            {
                LimitedResource priceCurrency = _resourcePrice.Path.PathResult.GetResult<LimitedResource>();
                if (priceCurrency != null)
                {
                    string iconContentKey = StateManager.Views.LimitedResourcesView[priceCurrency.Id].IconMedium;
                    ContentView iconContent = StateManager.Views.ContentsView[iconContentKey];
                    _upgradeButton.Icon.atlas = StateManager.Display.LoadAtlas(iconContent);
                    _upgradeButton.Icon.spriteName = iconContent.Sprite;
                }
            }
        }

        /// <summary>
        /// The lower panel shows either the unlock view listing buildings that the upgrade unlocks,
        /// or one description row. That row is storage when the level has a storage price path,
        /// else mining when the building has a renewable reward. Buildings with neither get
        /// nothing.
        /// </summary>
        private void InitBuildingUnlocks()
        {
            if (_buildingView.UnlockedBuildingsOnUpgrade.Count > 0 || _buildingView.UnlockedNewBuildingsOnUpgrade.Count > 0)
            {
                // The unlock view prefab is named after the template id, e.g.
                // "<id>_UpgradeUnlockView".
                _upgradeUnlockView = StateManager.Display.AddChild(UnlockObjectsPlacer, _buildingTemplate.Id + "_UpgradeUnlockView").GetComponent<BuildingUpgradeView.UpgradeUnlockView>();
                _upgradeUnlockView.Init(StateManager, _buildingView);
            }
            else
            {
                if (_building.Level.StorageEffectPrice.Path != null)
                {
                    var storageEffectPrice = (ResourcePrice) _building.Level.StorageEffectPrice;
                    LimitedResource limitedResource = _building.Level.StorageEffectPrice.Path.PathResult.GetObject<LimitedResource>();
                    if (limitedResource != null)
                    {
                        var item = StateManager.Display.LoadPrefab("UiBuildingDescriptionView");

                        string iconContentKey = StateManager.Views.LimitedResourcesView[limitedResource.Id].IconStoredLarge;
                        ContentView iconContent = StateManager.Views.ContentsView[iconContentKey];

                        GameObject itemObj = NGUITools.AddChild(UnlockObjectsPlacer, item);
                        var itemView = itemObj.GetComponent<UiBuildingInfoItemView>();

                        itemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(iconContent);
                        itemView.ItemSprite.spriteName = iconContent.Sprite;

                        itemView.TitleLabel.text = Localization.Get("info-maximum_resource");
                        // The base figure is the resource's current total limit, Maximum plus
                        // Boost, not the building's own storage.
                        int amount = limitedResource.Maximum + limitedResource.Boost;
                        itemView.AmountLabel.text = GameHelper.GetDigitString(amount);
                        int amountAdd = storageEffectPrice.Amount.Number(StateManager.Player.Randoms);
                        int nextLevel = int.Parse(_building.Level.Id) + 1;
                        if (_buildingTemplate.Levels.Exist(nextLevel.ToString()))
                        {
                            // Example: Maximum 1000 and Boost 200 give 1200; storage 500 now and
                            // 800 at the next level give 300 more, so the label reads 1500. When
                            // there is no gain or no next level, 1200 stays.
                            int stored = ((ResourcePrice) _buildingTemplate.Levels[nextLevel.ToString()].StorageEffectPrice).Amount.Number(StateManager.Player.Randoms) - amountAdd;
                            if (stored > 0)
                            {
                                itemView.AmountLabel.text = GameHelper.GetDigitString(stored + amount);
                            }
                        }
                    }
                }
                else if (_building.DynamicRenewableResource.Reward.Type != string.Empty)
                {
                    int nextLevel = int.Parse(_building.Level.Id) + 1;
                    if (!_buildingTemplate.Levels.Exist(nextLevel.ToString()))
                    {
                        // At the top level no mining row is added.
                        return;
                    }
                    SetAmountReward reward = _building.DynamicRenewableResource.Reward;
                    var rewardView = (SetAmountRewardView) FactoryManager.Instance.Build<StateManager, SetAmountReward>(typeof (SetAmountRewardView), reward.Type, StateManager, reward);

                    // Total mining per hour after the upgrade: this building's next-level rate
                    // plus the current rate of every other building of the same template on map
                    // "0".
                    DynamicRenewableResourceLevelInfo nextLevelInfo = _building.DynamicRenewableResource.GetLevelInfo(nextLevel.ToString());
                    float nextAmount = (nextLevelInfo.RecoveryStep*3600f)/nextLevelInfo.RecoveryTime;

                    BuildingTemplates templates = StateManager.Player.BuilderMaps["0"].Buildings;
                    foreach (KeyValuePair<string, BuildingTemplate> template in templates) {
                        foreach (KeyValuePair<string, object> model in template.Value.GetCollection())
                        {
                            var building = (Building) model.Value;
                            // Buildings of other templates are skipped, and this building is
                            // excluded so that its next-level rate is not counted twice. Example:
                            // 40 per hour next level here and two others at 30 each give 100.
                            if (_buildingTemplate.Id == template.Value.Id && building.Id != _building.Id)
                            {
                                DynamicRenewableResourceLevelInfo nextLevelInfo2 = building.DynamicRenewableResource.GetLevelInfo(building.Level.Id);
                                float nextAmount2 = (nextLevelInfo2.RecoveryStep*3600f)/nextLevelInfo2.RecoveryTime;
                                nextAmount += nextAmount2;
                            }
                        }
                    }

                    string iconContentKey = StateManager.Views.LimitedResourcesView[rewardView.TargetResource].IconStoredLarge;
                    ContentView iconContent = StateManager.Views.ContentsView[iconContentKey];
                    var item = StateManager.Display.LoadPrefab("UiBuildingDescriptionView");
                    GameObject itemObj = NGUITools.AddChild(UnlockObjectsPlacer, item);
                    var itemView = itemObj.GetComponent<UiBuildingInfoItemView>();

                    itemView.ItemSprite.atlas = StateManager.Display.LoadAtlas(iconContent);
                    itemView.ItemSprite.spriteName = iconContent.Sprite;

                    itemView.TitleLabel.text = Localization.Get("info-mine_resource");
                    // Truncated to an integer: 99.7 per hour shows "99".
                    itemView.AmountLabel.text = ((int) nextAmount) + "";
                }
            }
        }

        /// <summary>
        /// During the tutorial the click also reports a tutorial condition; the upgrade runs either
        /// way.
        /// </summary>
        private void OnUpgradeClicked(GameObject go)
        {
            if (StateManager.TutorialDirector.IsEnabled)
            {
                StateManager.TutorialDirector.SkipCondition("window_upgrade_button_clicked");
            }
            Upgrade();
        }

        /// <summary>
        /// Tries the upgrade; a confirmed dialog calls this method again. With no available
        /// construction slot, it first looks for a building that blocks one. One under construction
        /// opens a speed-up dialog, and one almost completed is completed at once. Either case
        /// stops this attempt. Otherwise, if the next level is allowed and its requirement holds,
        /// an affordable price upgrades and hides the dialog. An unaffordable price either offers
        /// buying the missing resource for crystals or warns that storage is too small.
        /// </summary>
        public void Upgrade()
        {
            string nextLevel = _building.NextLevelId();
            IPrice resourcePrice = _buildingTemplate.Levels[nextLevel].Price;

            bool isShow = false;
            int underConstructionBuildingCount = 0;
            // Counts construction entries marked Available; the search for a blocking building
            // runs only when this count is 0.
            foreach (KeyValuePair<string, CurrentConstruction> construction in StateManager.Player.BuilderMaps["0"].CurrentConstructions)
            {
                if (construction.Value.Available)
                {
                    underConstructionBuildingCount++;
                }
            }
            if (underConstructionBuildingCount == 0)
            {
                foreach (KeyValuePair<string, BuildingTemplate> template in StateManager.Player.BuilderMaps["0"].Buildings) {
                    foreach (KeyValuePair<string, object> buildingObject in template.Value.GetCollection())
                    {
                        var building = (Building) buildingObject.Value;
                        if (building.CheckIsUnderConstruction())
                        {
                            isShow = true;
                            // The speed-up dialog targets the building found under construction;
                            // confirming calls Upgrade again, and the analytics event is sent
                            // after that call.
                            var model = new UiConfirmSpeedForCrystals(StateManager, _buildingView.UiBuilderView, building, _buildingTemplate, template.Value);
                            UiDialogController view = StateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object> {{"dialogModel", model}});
                            view.OnConfirmed = delegate(bool isConfirmed)
                            {
                                if (isConfirmed)
                                {
                                    Upgrade();
                                    StateManager.GameAnalyticsManager.SendCrystalsAmountChangedDesignEvent("building_upgrade", _buildingTemplate.Id, true);
                                }
                            };
                            // Stops at the first blocking building; isShow also ends the outer
                            // loop and prevents the upgrade below on this call.
                            break;
                        }
                        else if (building.CheckAlmostCompleted())
                        {
                            // An almost finished construction is completed directly, but isShow
                            // still blocks the upgrade, so another click is needed.
                            building.Complete();
                            isShow = true;
                            break;
                        }
                    }
                    if (isShow)
                    {
                        break;
                    }
                }
            }
            if (_building.CheckUpgrade(nextLevel) && _building.Levels[nextLevel].Requirement.Check() && !isShow)
            {
                if (resourcePrice.Check())
                {
                    _building.Upgrade();
                    Hide();
                }
                else
                {
                    // An unaffordable price must be a LimitedResourcePrice, or this cast throws
                    // InvalidCastException.
                    var resourcePriceCurrency = (LimitedResourcePrice) resourcePrice;
                    LimitedResource resource = resourcePriceCurrency.Resource();
                    var priceView = (PriceView) FactoryManager.Instance.Build<StateManager, LimitedResourcePrice>(typeof (PriceView), resourcePriceCurrency.Type, StateManager, resourcePriceCurrency);
                    // Buying only helps when the resource limit can hold the full price: with
                    // limit 1000 + 200, a price of 1500 shows the storage warning instead.
                    if (resource.Maximum + resource.Boost >= priceView.Amount)
                    {
                        var model = new UiBuyForCrystalsDialog(StateManager, resourcePriceCurrency);
                        UiDialogController view = StateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object> {{"dialogModel", model}});
                        // Confirming the purchase calls Upgrade again, which now finds the price
                        // affordable if the purchase succeeded.
                        view.OnConfirmed = delegate(bool isConfirmed)
                        {
                            if (isConfirmed)
                            {
                                Upgrade();
                                StateManager.GameAnalyticsManager.SendCrystalsAmountChangedDesignEvent("building_upgrade", _buildingTemplate.Id, true);
                            }
                        };
                    }
                    else
                    {
                        StateManager.Display.ShowDialog("UIConfirmView", new Dictionary<string, object>
                        {
                            {"title", "ui-warning"},
                            {"text", "ui-storages_too_small"},
                            {"onlyYesButton", true},
                            {"yesButtonText", "ui-continue"}
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Restores the normal label colours once the price is affordable; it never turns them red
        /// again.
        /// </summary>
        private void UpdateView()
        {
            if (_resourcePrice.Check())
            {
                _upgradeButton.Label.color = new Color32(255, 255, 255, 255);
                _upgradeButton.Label.effectColor = new Color32(0, 0, 0, 255);
            }
        }

        /// <summary>
        /// While the tutorial is enabled, closing only reports the tutorial condition and the
        /// dialog stays open.
        /// </summary>
        public override void OnCloseClicked(GameObject go)
        {
            if (StateManager.TutorialDirector.IsEnabled)
            {
                StateManager.TutorialDirector.SkipCondition("window_upgrade_close_button_clicked");
            }
            else
            {
                base.OnCloseClicked(go);
            }
        }

        /// <summary>
        /// The unlock view is told about the hide only when it was created in InitBuildingUnlocks.
        /// </summary>
        protected override void OnHide()
        {
            base.OnHide();
            if (_upgradeUnlockView != null)
            {
                _upgradeUnlockView.OnHide();
            }
        }
    }
}
