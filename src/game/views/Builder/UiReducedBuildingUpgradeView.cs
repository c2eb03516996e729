/*
 * Drives the compact panel shown for a placed building: its title, level and HP, the cost or
 * requirement text for the next level, and an upgrade button. Init must receive the template, the
 * building and its UiBuildingView in that order; it fills the panel and keeps Root hidden until
 * SetActive. Show and Hide play animations and toggle the builder's HUD. Upgrade either upgrades
 * at once when the price is met or opens a dialog to pay in crystals, and Hide is blocked while
 * that dialog is open. The panel can also move a building or an illusion to the inventory.
 */
using System.Collections.Generic;
using Assets.framework.models.buildings;
using Assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using Assets.game.Components;
using Assets.game.modelsView.buildings;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Builder.Illusion;
using Assets.game.views.Dialogs;
using Assets.game.views.Prices;
using Assets.game.views.requirements.requirementStrings;
using UnityEngine;
using assets.framework.core.factories;
using assets.framework.models.prices;

namespace Assets.game.views.Builder
{
    public class UiReducedBuildingUpgradeView : MonoBehaviour
    {
        #region prefabs

        public GameObject RequirementItemPrefab;

        public GameObject Root;
        public GameObject RequirementsPlacer;
        public GameObject MoveToInventoryPanel;
        public GameObject TavernPanel;
        public UiReducedBuildingUpgradeIllusionView IllusionPanel;

        public UILabel LevelLabel;
        public UILabel LevelTextLabel;

        public UILabel HpLabel;

        public UISprite UpgradeButtonSprite;

        public UILabel UpgradeButtonTimeLabel;

        public UILabel TitleLabel;

        public UILabel RequirementsLabel;

        public UILabel RequirementText;

        public UISprite InfoSprite;

        public UIGrid RequirementGrid;

        public UiBuildingInfoView InfoPanel;

        public GameObject UpgradeButton;

        private Building _building;
        private StateManager _stateManager;
        private UiBuilderView _uiBuilderView;
        private UiBuildingView _uiBuildingView;
        private BuildingTemplate _buildingTemplate;
        /// <summary>
        /// Holds the item views that LoadRequirements creates, so that each rebuild can destroy the
        /// previous ones.
        /// </summary>
        private List<UiBuildingRequirementItemView> _requirements = new List<UiBuildingRequirementItemView>();
        /// <summary>
        /// Set while the buy-for-crystals dialog is open. Hide does nothing until
        /// OnCrystalsDialogClosed clears it.
        /// </summary>
        private bool _crystalsDialogOpened;
        #endregion

        public void Init(StateManager stateManager, params object[] objects)
        {
            // Finds the builder field by tag. The panel uses it for the HUD toggle, the building
            // list and the grid cells.
            _uiBuilderView = GameObject.FindWithTag("BuilderFiledView").GetComponent<UiBuilderView>();
            // The casts fix the argument order: template, then building, then the building's view.
            // Any other order throws InvalidCastException.
            _buildingTemplate = (BuildingTemplate)objects[0];
            _building = (Building)objects[1];
            _uiBuildingView = (UiBuildingView)objects[2];
            _stateManager = stateManager;
            UpgradeButtonTimeLabel.text = Localization.Get("ui-upgrade", string.Empty);
            LoadState();
            LoadRequirements();

            // The panel starts hidden, and SetActive shows Root later.
            Root.gameObject.SetActive(false);
            MoveByTopPanel();

            // The illusion panel is filled only when it is active and the building is not a
            // friend's.
            if (IllusionPanel.gameObject.activeSelf && !_uiBuildingView.IsFriend)
            {
                IllusionPanel.Init(stateManager, _uiBuilderView);
            }
        }

        private void LoadState()
        {
            BuildingView view = _stateManager.Views.BuilderMapsView["0"].BuildingsView[_buildingTemplate.Id];

            TitleLabel.text = Localization.Get(view.Name, string.Empty);


            LevelTextLabel.text = Localization.Get("ui-lev", string.Empty);
            // The label shows the level id plus one, so an id of "0" displays as "1".
            LevelLabel.text = (int.Parse(_building.Level.Id) + 1).ToString();

            // Looks up the current level's view, keyed by _building.Level.Id.
            var currentLevelView = view.LevelsView[_building.Level.Id];

            // The HP shown comes from the Match3 element linked to the current level.
            string elementId = currentLevelView.Match3Element;
            HpLabel.text = _stateManager.Views.Match3View.ElementsView[elementId].Hp + " HP";
        }

        private void LoadRequirements()
        {
            string nextLevel = _building.NextLevelId();

            // When there is no next level, or the building is a friend's, the whole requirement
            // area is hidden and nothing else is built.
            if (nextLevel == null || _uiBuildingView.IsFriend)
            {
                RequirementsPlacer.SetActive(false);
                return;
            }

            // LoadRequirements runs from Init, from Show and after the crystals dialog closes, so
            // it destroys the old item views first to avoid duplicates.
            if (_requirements != null && _requirements.Count > 0)
            {
                foreach (var requirement in _requirements)
                {
                    Destroy(requirement.gameObject);
                }
                _requirements.Clear();
                RequirementGrid.Reposition();
            }

            // When the next level's requirement passes, the cost is listed as icon items;
            // otherwise a text is shown instead.
            if (_building.Levels[nextLevel].Requirement.Check())
            {
                RequirementText.gameObject.SetActive(false);
                RequirementGrid.gameObject.SetActive(true);
                RequirementsLabel.text = Localization.Get("ui-upgrading", string.Empty);
                IPrice price = _building.Levels[_building.NextLevelId()].Price;
                PriceView priceView = (PriceView)FactoryManager.Instance.Build(typeof(PriceView), price.Type, _stateManager, price);

                foreach (var templatePriceView in priceView.PricesView)
                {
                    var content = _stateManager.Views.ContentsView[templatePriceView.IconMedium];
                    var atlas = _stateManager.Display.LoadAtlas(content);

                    var go = NGUITools.AddChild(RequirementGrid.gameObject, RequirementItemPrefab);
                    var requirement = go.GetComponent<UiBuildingRequirementItemView>();
                    requirement.AmountLabel.text = templatePriceView.Amount.ToString();
                    requirement.ItemSprite.atlas = atlas;
                    requirement.ItemSprite.spriteName = content.Sprite;

                    // price.Check() tests the whole price, so when it fails every item is tinted
                    // red, not only the one that falls short.
                    if (!price.Check())
                    {
                        requirement.AmountLabel.color = Color.red;
                    }
                    _requirements.Add(requirement);
                }
            }
            else
            {
                string underConstructionText = string.Empty;
                // If any building on the field is under construction or almost complete, that
                // message takes the place of the requirement string.
                foreach (var pair in _uiBuilderView.Buildings)
                {
                    if (pair.Key.CheckIsUnderConstruction() || pair.Key.CheckAlmostCompleted())
                    {
                        underConstructionText = "ui-under_construction_requirement";
                    }
                }

                RequirementGrid.gameObject.SetActive(false);
                RequirementsLabel.text = Localization.Get("ui-requirements", string.Empty);
                RequirementStringView requirementStringView = (RequirementStringView)FactoryManager.Instance.Build(typeof(RequirementStringView), _building.Levels[nextLevel].Requirement.Id(), _stateManager, _building.Levels[nextLevel].Requirement);
                // The text is shown when either message is non-empty and hidden when both are
                // empty.
                if (requirementStringView.RequirementShortString != string.Empty || underConstructionText != string.Empty)
                {
                    RequirementText.gameObject.SetActive(true);
                    RequirementText.text = underConstructionText != string.Empty ? Localization.Get(underConstructionText, string.Empty) : requirementStringView.RequirementShortString;
                }
                else
                {
                    RequirementText.gameObject.SetActive(false);
                }
            }

            // Repositions the grid after items are added or removed so that the layout matches the
            // current item set.
            RequirementGrid.Reposition();
        }

        public void OnEnterTavernClick()
        {
            _stateManager.Display.ShowDialog("UITavern", null, null);
        }

        public void SetActive()
        {
            Root.gameObject.SetActive(true);
            IllusionPanel.RepositionIllusionsGridInAnimation();
        }

        public void Show()
        {
            // In inventory mode, or for an illusion (IllusionFor is set), the move-to-inventory
            // panel replaces the requirements.
            if (_uiBuildingView.InventoryMode || !string.IsNullOrEmpty(_uiBuildingView.BuildingView.IllusionFor))
            {
                RequirementsPlacer.SetActive(false);
                MoveToInventoryPanel.SetActive(true);
            }
            else
            {
                RequirementsPlacer.SetActive(true);
                MoveToInventoryPanel.SetActive(false);

                LoadRequirements();
            }

            if (IllusionPanel.gameObject.activeSelf && !_uiBuildingView.IsFriend)
            {
                IllusionPanel.Init(_stateManager, _uiBuilderView);
            }

            SetUpgradeButton();

            GetComponent<Animation>().Play("show");

            // Hides the builder's building HUD while this panel is shown; Hide turns it back on
            // unless the builder is in inventory mode.
            _uiBuilderView.ToggleBuildingsHud(false);
        }

        private void SetUpgradeButton()
        {
            // Computes the next level by adding one to the current id, so "2" gives "3". Upgrade
            // uses NextLevelId() instead.
            string nextLevel = (int.Parse(_building.Level.Id) + 1).ToString();
            // The button is enabled only when both CheckUpgrade and the next level's requirement
            // pass; otherwise it is greyed out and its UIButton is disabled.
            if (_building.CheckUpgrade(nextLevel))
            {
                if (!_building.Levels[nextLevel].Requirement.Check())
                {
                    UpgradeButtonSprite.color = Color.gray;
                    UpgradeButton.GetComponent<UIButton>().enabled = false;
                }
                else
                {
                    UpgradeButton.GetComponent<UIButton>().enabled = true;
                    UpgradeButtonSprite.color = Color.white;
                }
            }
            else
            {
                UpgradeButtonSprite.color = Color.gray;
                UpgradeButton.GetComponent<UIButton>().enabled = false;
            }
        }

        public void MoveIllusionToInventory()
        {
            // Frees every grid cell the illusion occupied. This has to run before InventoryCells
            // is cleared below.
            foreach (var cellId in _uiBuildingView.InventoryCells)
            {
                _uiBuilderView.Cells[cellId].IsBusy = false;
            }

            BuildingObjectView buildingObjectView = new BuildingObjectView
                                                                  {
                                                                      Building = _building,
                                                                      Template = _uiBuildingView.BuildingTemplate,
                                                                      CellId = -1,
                                                                  };

            _uiBuilderView.BuilderMap.Remove(new List<BuildingObjectView> { buildingObjectView }, true);
            _uiBuildingView.InventoryCells.Clear();
            // After the model removal, the building is taken out of the builder's list and its
            // view is destroyed.
            _uiBuilderView.Buildings.Remove(_uiBuildingView.Building);
            _uiBuildingView.DoDestroy();
        }

        public void Hide()
        {
            // While the crystals dialog is open the panel stays up, so that closing the dialog can
            // refresh it.
            if (_crystalsDialogOpened)
            {
                return;
            }

            GetComponent<Animation>().Play("hide");
            // Uses Unity's object test, so only a live info dialog is hidden.
            if (InfoPanel)
            {
                InfoPanel.Hide();
            }

            if (!_uiBuilderView.InventoryMode)
            {
                _uiBuilderView.ToggleBuildingsHud(true);
            }
        }

        public void DeactivateView()
        {
            Root.gameObject.SetActive(false);
            if (InfoPanel)
            {
                InfoPanel.Hide();
            }
        }

        public void MoveToInventory()
        {
            if (!string.IsNullOrEmpty(_uiBuildingView.BuildingView.IllusionFor))
            {
                MoveIllusionToInventory();
            }
            else
            {
                _uiBuildingView.MoveToInventory();
            }

            // Both paths end by hiding Root and the info panel without playing the hide animation.
            DeactivateView();
        }

        public void Upgrade()
        {
            string nextLevel = _building.NextLevelId();

            // Returns in the same cases that hide the requirement area in LoadRequirements.
            if (nextLevel == null || _uiBuildingView.IsFriend)
            {
                return;
            }

            // Upgrading needs both the next level's requirement and CheckUpgrade to pass; if
            // either fails, the click does nothing.
            if (_building != null
                && _building.Levels[nextLevel].Requirement.Check()
                && _building.CheckUpgrade(nextLevel))
            {
                IPrice price = _building.Levels[nextLevel].Price;

                // If the price is met, the building upgrades at once. Otherwise the price is
                // treated as a LimitedResourcePrice and a crystals offer is considered.
                if (price.Check())
                {
                    UpgradeBuilding();
                }
                else
                {
                    LimitedResourcePrice templatePriceModel;
                    templatePriceModel = (LimitedResourcePrice)price;
                    LimitedResource limitedResource = templatePriceModel.Resource();

                                
                    PriceView view = (PriceView)FactoryManager.Instance.Build(typeof(PriceView), templatePriceModel.Type, _stateManager, templatePriceModel);
                                

                    // The offer opens only if the resource can hold the price at all. For example,
                    // a Maximum of 100 and a Boost of 20 allow an Amount of 110 (120 ≥ 110), but
                    // not 130, in which case nothing happens.
                    if (limitedResource.Maximum + limitedResource.Boost >= view.Amount)
                    {
                        _crystalsDialogOpened = true;
                        UiBuyForCrystalsDialog skipRequirementDialogModel = new UiBuyForCrystalsDialog(_stateManager, templatePriceModel);
                        UiDialogController component = _stateManager.Display.ShowDialog(
                            "UiSkipRequirement",
                            new Dictionary<string, object>
                                {
                                    { "dialogModel", skipRequirementDialogModel }
                                }, null) as UiDialogController;
                        // On close, the flag is cleared and the button and items are refreshed to
                        // reflect any purchase.
                        component.OnDestroyedDialog += OnCrystalsDialogClosed;
                    }
                }
            }
        }

        private void OnCrystalsDialogClosed()
        {
            _crystalsDialogOpened = false;
            SetUpgradeButton();
            LoadRequirements();
        }

        private void UpgradeBuilding()
        {
            // Upgrades the model, refreshes the title, level and HP, then hides the panel.
            _building.Upgrade();
            LoadState();
            Hide();
        }

        public void ShowInfo()
        {
            // Opens the info dialog only when none is live, so repeated clicks reuse one instance.
            if (!InfoPanel)
            {
                InfoPanel = _stateManager.Display.ShowDialog(
                    "UIBuildingInfoView",
                    new Dictionary<string, object>
                        {
                            { "building", _building },
                            { "buildingView", _uiBuildingView },
                            { "buildingTemplate", _buildingTemplate }
                        }, null) as UiBuildingInfoView;
            }
        }

        public void MoveByTopPanel()
        {
            if (gameObject.transform.parent != null)
            {
                var localPosition = gameObject.transform.parent.localPosition;
                // Mirrors the parent's y position: with the parent at (10, 50), this object moves
                // to (10, -50, 0). The z value is reset to zero.
                gameObject.transform.localPosition = new Vector3(localPosition.x, -localPosition.y);
            }
        }
    }
}
