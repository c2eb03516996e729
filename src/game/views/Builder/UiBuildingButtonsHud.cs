/*
 * Builds and lays out the pop-up button menu for one building on the builder field. Init takes the
 * template, building, building view, friend flag and cell id, creates the info, upgrade and
 * inventory buttons through the state manager's display, then hides the menu. On mobile outside
 * inventory mode, buttons sit in fixed placer layouts chosen by button count, and the whole menu
 * is offset by the cell's column. Otherwise buttons are spread along an arc around AxisObject.
 * Update polls CheckButtonsMode every frame to switch between the normal, construction and
 * inventory button sets. Upgrade either upgrades the building or opens a buy-for-crystals dialog,
 * and Hide leaves the menu visible while that dialog is open.
 */
using System;
using System.Collections.Generic;
using assets.framework.core;
using assets.framework.core.factories;
using Assets.framework.models.buildings;
using assets.framework.models.prices;
using assets.framework.models.resources.limitedResources;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using Assets.game.views.Prices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.game.views.Builder
{
    public class UiBuildingButtonsHud : MonoBehaviour
    {
        
        /// <summary>
        /// Created in Init; for a friend's building only InfoButton is set, and the upgrade,
        /// instant-upgrade and inventory buttons stay null.
        /// </summary>
        public UiButtonController InfoButton { get; private set; }
        public UiButtonController UpgradeButton { get; private set; }
        public UiButtonController InstantUpgradeButton { get; private set; }
        public UiButtonController InfoInventoryButton { get; private set; }
        public UiButtonController MoveInventoryButton { get; private set; }
        /// <summary>
        /// Filled by AddActionButton; GetAmountButtons and UpdatePosition count an entry only while
        /// its IsActiveGO is true.
        /// </summary>
        public List<UiButtonController> ActionButtons
        {
            get { return _actionButtons; }
        }
        public List<UiButtonController> IllusionButtons { get { return _illusionButtons; } }
        /// <summary>
        /// Set by Show and cleared by Hide; Show returns early while it is true, so repeated Show
        /// calls do not lay the menu out again.
        /// </summary>
        public bool IsShowing { get; private set; }

        public GameObject ButtonsParentObject;

        /// <summary>
        /// SetParrentOffset copies one of these local positions onto ButtonsParentObject, depending
        /// on the cell's column.
        /// </summary>
        public Transform ButtonsParentRightPosition;
        public Transform ButtonsParentLeftPosition;
        public Transform ButtonsParentTopPosition;

        public UISprite RightArrow;
        public UISprite LeftArrow;
        public UISprite TopArrow;

        /// <summary>
        /// Mobile layouts: SetupButtons activates exactly one of the four count placers and points
        /// InfoButtonPlacer and UpgradeButtonPlacer at the matching slots.
        /// </summary>
        public GameObject OneButtonPlacer;
        public GameObject TwoButtonsPlacer;
        public GameObject ThreeButtonsPlacer;
        public GameObject FourButtonsPlacer;
        public GameObject InfoButtonPlacer1;
        public GameObject InfoButtonPlacer2;
        public GameObject InfoButtonPlacer3;
        public GameObject InfoButtonPlacer4;
        public GameObject UpgradeButtonPlacer2;
        public GameObject UpgradeButtonPlacer3;
        public GameObject UpgradeButtonPlacer4;
        public GameObject ActionButtonPlacer2;
        public GameObject ActionButtonPlacer3;
        /// <summary>
        /// On mobile, illusion buttons are parented to this grid; it is repositioned after each one
        /// is added and on every Show.
        /// </summary>
        public UIGrid IllusionButtonsPlacer;
        /// <summary>
        /// Parent of the requirement tooltip; ShowTooltipText moves it according to the cell's
        /// column.
        /// </summary>
        public Transform RequiremenTextPlacer;

        /// <summary>
        /// AxisObject is the centre of the button arc, and TopObject's vertical distance from it is
        /// the arc radius. On desktop, TopObject also gives the instant-upgrade button's position.
        /// </summary>
        public GameObject AxisObject;
        public GameObject TopObject;
        /// <summary>
        /// On mobile these two are replaced by the count-specific placers in SetupButtons, so the
        /// values set in the inspector are used only on desktop.
        /// </summary>
        public GameObject InfoButtonPlacer;
        public GameObject UpgradeButtonPlacer;
        public GameObject Root;
		/// <summary>
		/// Parent of the normal-mode buttons, and on desktop of the action and illusion buttons
		/// too; CheckButtonsMode switches it against InventoryModeButtons.
		/// </summary>
		public GameObject BaseButtons;
        public GameObject InventoryModeButtons;
        public GameObject InstantUpgradeButtonPlacer;

        /// <summary>
        /// Cached dialogs; ShowInfo and ShowUpgradeWindow open a new dialog only while the matching
        /// field is null.
        /// </summary>
        public UiBuildingInfoView InfoPanel;
        public UiBuildingUpgradeView UpgradePanel;
        /// <summary>
        /// Invoked by Show after Root is activated and the name view is filled, and before the
        /// desktop re-layout.
        /// </summary>
        public Action OnShowAction;

        private readonly List<UiButtonController> _actionButtons = new List<UiButtonController>();
        private List<UiButtonController> _illusionButtons = new List<UiButtonController>();

        private Building _building;
        private StateManager _stateManager;
        private UiBuilderView _uiBuilderView;
        private UiBuildingView _uiBuildingView;
        private BuildingTemplate _buildingTemplate;

        private bool _isFriend;
        private GameObject _requirementGo;
        /// <summary>
        /// Set when Upgrade opens the buy-for-crystals dialog and cleared when that dialog is
        /// destroyed; while it is true, Hide keeps Root and the name view visible.
        /// </summary>
        private bool _crystalsDialogOpened;

        /// <summary>
        /// Both are refreshed every frame by CheckButtonsMode from the building view and the
        /// building.
        /// </summary>
        private bool _constructionMode;
        private bool _inventoryMode;


        /// <summary>
        /// Radius computed by CalculatePlaceParams; _gridCellAngle is the spacing in degrees
        /// between neighbouring buttons on the arc.
        /// </summary>
        private float _circleGridRadius;
        private readonly float _gridCellAngle = 56f;
        /// <summary>
        /// Button count the current layout was built for; on mobile, Show compares it with a fresh
        /// count to decide whether to rebuild the placers.
        /// </summary>
        private int _numOfButtons;
        /// <summary>
        /// Index of the building's grid cell; cellId % 8 gives its column in the menu and tooltip
        /// placement.
        /// </summary>
        private int _cellId;

        /// <summary>
        /// Records which side SetParrentOffset placed the menu on.
        /// </summary>
        private HudPosition _currentPosition;

        /// <summary>
        /// Sets only the state manager; Init assigns it again.
        /// </summary>
        public void InitStateManager(StateManager stateManager)
        {
            _stateManager = stateManager;
        }

        /// <summary>
        /// objects must hold, in this order, a BuildingTemplate, a Building, a UiBuildingView, a
        /// bool friend flag and an int cell id; a shorter array or a wrong type throws when indexed
        /// or cast.
        /// </summary>
        public void Init(StateManager stateManager, params object[] objects)
        {
            // The builder field view is found by tag, so an object tagged BuilderFiledView must
            // exist before Init runs; otherwise GetComponent is called on null.
            _uiBuilderView = GameObject.FindWithTag("BuilderFiledView").GetComponent<UiBuilderView>();

            _buildingTemplate = (BuildingTemplate) objects[0];
            _building = (Building) objects[1];
            _uiBuildingView = (UiBuildingView) objects[2];
            _isFriend = (bool) objects[3];
            _cellId = (int)objects[4];
            _stateManager = stateManager;

            // The mobile layout is picked before any button is created, so InfoButtonPlacer and
            // UpgradeButtonPlacer already point at the count-specific slots when the buttons are
            // parented to them.
            if (ScreenInfo.IsMobile && !_inventoryMode)
            {
                SetupButtons();

            }
            else
            {
                // Desktop and inventory mode use neither the arrows nor the fixed placers; buttons
                // are positioned on the arc instead.
                LeftArrow.enabled = false;
                RightArrow.enabled = false;
                TopArrow.enabled = false;

                OneButtonPlacer.SetActive(false);
                TwoButtonsPlacer.SetActive(false);
                ThreeButtonsPlacer.SetActive(false);
                FourButtonsPlacer.SetActive(false);
            }

            // An empty icon key leaves the prefab's sprite unchanged; the last argument is the
            // label text or its localization key.
            InfoButton = InstantiateButton(InfoButtonPlacer, "building_menu_button_info", "",
                "ui-information");
            UIEventListener.Get(InfoButton.gameObject).onClickCustom += InfoButtonOnClick;
            // A friend's building gets only the info button.
            if (!_isFriend)
            {
                UpgradeButton = InstantiateButton(UpgradeButtonPlacer, "building_menu_button_upgrade", "",
                    "ui-upgrade");
                InstantUpgradeButton = InstantiateButton(InstantUpgradeButtonPlacer, "building_menu_button_upgrade_speedup", "",
                    "ui-speed_up");

                // Both inventory-mode buttons share the InventoryModeButtons parent;
                // UpdatePosition spreads them as a two-button arc.
                InfoInventoryButton = InstantiateButton(InventoryModeButtons, "building_menu_button_info", "",
                    "ui-information");

                MoveInventoryButton = InstantiateButton(InventoryModeButtons, "building_menu_button_inventory", "",
                    "ui-move_to_inventory");

                UIEventListener.Get(UpgradeButton.gameObject).onClickCustom += UpgradeButtonOnClick;
                UIEventListener.Get(InfoInventoryButton.gameObject).onClickCustom += InfoButtonOnClick;
                UIEventListener.Get(MoveInventoryButton.gameObject).onClickCustom += InventoryMoveButtonOnClick;
            }

            // Sets the button set for the building's current mode before the layout is computed.
            CheckButtonsMode();

            // The radius must be known before UpdatePosition turns slot angles into positions.
            CalculatePlaceParams();
            if (!ScreenInfo.IsMobile || _inventoryMode)
            {
                UpdatePosition();
            }
            


            // The menu starts hidden; Show makes it visible.
            Hide();

        }
        /// <summary>
        /// Cells come in rows of 8. Column 0 (e.g. cell 16) puts the menu on the right with the
        /// left arrow. Column 7 (e.g. cell 23, since 24 % 8 == 0) puts it on the left with the
        /// right arrow. Any other column puts it on top with the top arrow.
        /// </summary>
        private void SetParrentOffset()
        {
            if (_cellId % 8 == 0)
            {
                _currentPosition = HudPosition.Right;
                RightArrow.enabled = false;
                LeftArrow.enabled = true;
                TopArrow.enabled = false;
                ButtonsParentObject.transform.localPosition = ButtonsParentRightPosition.localPosition;
            }
            else if ((_cellId + 1) % 8 == 0)
            {
                _currentPosition = HudPosition.Left;
                RightArrow.enabled = true;
                LeftArrow.enabled = false;
                TopArrow.enabled = false;
                ButtonsParentObject.transform.localPosition = ButtonsParentLeftPosition.localPosition;
            }
            else
            {
                _currentPosition = HudPosition.Top;
                RightArrow.enabled = false;
                LeftArrow.enabled = false;
                TopArrow.enabled = true;
                ButtonsParentObject.transform.localPosition = ButtonsParentTopPosition.localPosition;
            }
        }
        private void SetupButtons()
        {
            _numOfButtons = GetAmountButtons();

            OneButtonPlacer.SetActive(_numOfButtons == 1);
            TwoButtonsPlacer.SetActive(_numOfButtons == 2);
            ThreeButtonsPlacer.SetActive(_numOfButtons == 3);
            FourButtonsPlacer.SetActive(_numOfButtons > 3);

            // With one button only the info slot is reassigned and UpgradeButtonPlacer keeps its
            // previous value; counts above 3 share the four-button layout.
            switch (_numOfButtons)
            {
                case 1:
                    InfoButtonPlacer = InfoButtonPlacer1;
                    break;
                case 2:
                    InfoButtonPlacer = InfoButtonPlacer2;
                    UpgradeButtonPlacer = UpgradeButtonPlacer2;
                    break;
                case 3:
                    InfoButtonPlacer = InfoButtonPlacer3;
                    UpgradeButtonPlacer = UpgradeButtonPlacer3;
                    break;
                default:
                    InfoButtonPlacer = InfoButtonPlacer4;
                    UpgradeButtonPlacer = UpgradeButtonPlacer4;
                    break;
            }
        }

        /// <summary>
        /// Counts the info button always, the upgrade button when a next level exists and
        /// CheckUpgrade accepts it, plus each action and illusion button whose IsActiveGO is true.
        /// For example, an upgradable building with one active action button gives 3. A friend's
        /// building always gives 1.
        /// </summary>
        private int GetAmountButtons()
        {

            int i = 1;
            if (_isFriend)
            {

                return i;
            }
            string nextLevelId = _building.NextLevelId();
            if (nextLevelId != null && _building.CheckUpgrade(nextLevelId))
            {

                i++;
            }
            foreach (var button in _actionButtons)
            {
                if (button.IsActiveGO)
                {
                    i++;
                }
            }
            foreach (var button in _illusionButtons)
            {
                if (button.IsActiveGO)
                {
                    i++;
                }
            }
            return i;
        }


        /// <summary>
        /// Unlike GetAmountButtons, this counts the upgrade slot by the upgrade button's
        /// activeSelf, which is the state CheckButtonsMode last set.
        /// </summary>
        private void UpdatePosition()
        {
            if (_isFriend)
            {
                _numOfButtons = 1;
            }
            else
            {
                int upgraded = UpgradeButton.gameObject.activeSelf ? 1 : 0;
                _numOfButtons = 1 + upgraded;
                foreach (var button in _actionButtons)
                {
                    if (button.IsActiveGO)
                    {
                        _numOfButtons++;
                    }
                }
                foreach (var button in _illusionButtons)
                {
                    if (button.IsActiveGO)
                    {
                        _numOfButtons++;
                    }
                }
            }
            // On desktop, info takes slot 0, the leftmost point of the arc, and upgrade takes the
            // last slot, the rightmost. Placer transforms are moved, so their children follow.
            if (!ScreenInfo.IsMobile)
            {
                SetButtonParams(InfoButton, InfoButtonPlacer.transform, 0);
            }
            if (!_isFriend)
            {
                if (!ScreenInfo.IsMobile)
                {
                    // The instant-upgrade button sits at TopObject, the top of the arc.
                    InstantUpgradeButton.transform.localPosition = TopObject.transform.localPosition;
                    SetButtonParams(UpgradeButton, UpgradeButtonPlacer.transform, _numOfButtons - 1);
                }

                // The inventory pair is always laid out as a two-button arc, at 118° and 62°,
                // independent of _numOfButtons, and the buttons' own transforms are moved.
                SetButtonParams(InfoInventoryButton, InfoInventoryButton.transform, 0, 2);
                SetButtonParams(MoveInventoryButton, MoveInventoryButton.transform, 1, 2);


                if (!ScreenInfo.IsMobile)
                {
                    // k is incremented before use, so active action and then illusion buttons take
                    // the slots from 1 upward, between info and upgrade.
                    int k = 0;
                    
                    foreach (var button in _actionButtons)
                    {
                        if (button.IsActiveGO)
                        {
                            k++;
                            SetButtonParams(button, button.transform, k);
                        }
                    }
                    foreach (var button in _illusionButtons)
                    {
                        if (button.IsActiveGO && button.gameObject.activeSelf)
                        {
                            k++;
                            SetButtonParams(button, button.transform, k);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing if already showing; otherwise places the menu for cellId, refreshes the
        /// layout and the name view, and activates Root.
        /// </summary>
        public void Show(int cellId)
        {
            if (IsShowing) return;
            IsShowing = true;
            _cellId = cellId;
            if (ScreenInfo.IsMobile && !_inventoryMode)
            {
                SetParrentOffset();
               
            }
            
            // The count is taken again because upgrade availability or active buttons may have
            // changed since the last layout; on mobile a different count rebuilds the placers.
            var amountOfButtons = GetAmountButtons();
            if (ScreenInfo.IsMobile && !_inventoryMode && _numOfButtons != amountOfButtons)
            {
                SetupButtons();
                if (_actionButtons.Count > 0)
                {
                    // Only when an action button exists: the first one moves to the three-button
                    // action slot when 3 buttons are shown, otherwise to the two-button upgrade
                    // slot, and the info button moves to the newly chosen info slot.
                    _actionButtons[0].transform.parent = (amountOfButtons == 3 ? ActionButtonPlacer3 : UpgradeButtonPlacer2).transform;
                    _actionButtons[0].transform.localPosition = Vector3.zero;
                    InfoButton.transform.parent = InfoButtonPlacer.transform;
                    InfoButton.transform.localPosition = Vector3.zero;
                }
                // Storing the count makes later Show calls skip the rebuild while it stays the
                // same.
                _numOfButtons = amountOfButtons;
            }
            

            
           
            Root.SetActive(true);
            if (_uiBuildingView.UiBuildingNameView != null)
            {

                _uiBuildingView.UiBuildingNameView.NameLabel.text = Localization.Get(_uiBuildingView.BuildingView.Name, "");
                // When there is no next level and the level id is "0", the level label is hidden.
                // Otherwise the zero-based id is shown plus one, e.g. id "2" displays as level 3.
                // int.Parse throws if the id is not a decimal integer.
                if (_uiBuildingView.Building.NextLevelId() == null && _uiBuildingView.Building.Level.Id == "0")
                {
                    _uiBuildingView.UiBuildingNameView.LevelLabel.enabled = false;
                }
                else
                {
                    _uiBuildingView.UiBuildingNameView.LevelLabel.text = Localization.Get("ui-level", "") + " " + (int.Parse(_uiBuildingView.Building.Level.Id) + 1);
                }
                _uiBuildingView.UiBuildingNameView.gameObject.SetActive(true);
            }

            if (OnShowAction != null)
            {
                OnShowAction();
            }
            // Runs after OnShowAction, so the arc counts button states as they are at that point.
            if (!ScreenInfo.IsMobile || _inventoryMode)
            {
                UpdatePosition();
            }
            IllusionButtonsPlacer.Reposition();
        }

        /// <summary>
        /// IsShowing is cleared before the crystals check, so while that dialog is open the menu
        /// stays visible, yet a later Show will run in full.
        /// </summary>
        public void Hide()
        {
            IsShowing = false;
            if (_crystalsDialogOpened)
                return;
            if (_uiBuildingView.UiBuildingNameView != null)
            {
                _uiBuildingView.UiBuildingNameView.gameObject.SetActive(false);
            }
            Root.SetActive(false);
        }

        /// <summary>
        /// Creates the requirement tooltip only once; while _requirementGo exists, further calls do
        /// nothing, even with different text.
        /// </summary>
        public void ShowTooltipText(string text)
        {
            if (_requirementGo == null)
            {
                ContentView requirementTextContent = _stateManager.Views.ContentsView["UIRequirementText"];
                // The load callback is empty and the returned asset is used right away, so this
                // relies on LoadAsset returning the prefab synchronously.
                var requirementTextPrefab = AssetLib.AssetManager.LoadAsset(requirementTextContent.Prefab,
                    requirementTextContent.Path, requirementTextContent.Extension, requirementTextContent.Source,
                    typeof(GameObject),
                    obj =>
                    {
                    }) as GameObject;
                _requirementGo = Instantiate(requirementTextPrefab) as GameObject;
                if (_requirementGo != null)
                {
                    _requirementGo.transform.parent = RequiremenTextPlacer;
                    if (ScreenInfo.IsMobile)
                    {

                        // Same column rule as SetParrentOffset: column 0 shifts the text 100 units
                        // right, column 7 shifts it 100 units left, and other columns leave it
                        // centred.
                        if (_cellId % 8 == 0)
                        {
                            RequiremenTextPlacer.localPosition = new Vector3(100, 0);
                        }
                        else if ((_cellId + 1) % 8 == 0)
                        {
                            RequiremenTextPlacer.localPosition = new Vector3(-100, 0);
                        }
                        else
                        {
                            RequiremenTextPlacer.localPosition = new Vector3(0, 0);
                        }
                    }
                    else
                    {
                        RequiremenTextPlacer.localPosition = new Vector3(0, 0);
                    }
                    Debug.Log("_requirementGo.transform.localPosition " + _requirementGo.transform.localPosition);
                    // Assigning transform.parent keeps the world transform, so the local scale is
                    // reset to one to take the placer's scale.
                    _requirementGo.transform.localScale = Vector3.one;
                    string message = text;
                    // text may be a localization key or literal text; it is used unchanged when no
                    // key exists.
                    if (Localization.Exists(text))
                    {
                        message = Localization.Get(text);
                    }
                    _requirementGo.GetComponent<RequirementText>().Init(message);
                }
            }
        }

        /// <summary>
        /// Uses the count the current layout was built for as the number of slots.
        /// </summary>
        private void SetButtonParams(UiButtonController button, Transform rootObj, int buttonId)
        {
            SetButtonParams(button, rootObj, buttonId, _numOfButtons);
        }

        /// <summary>
        /// Rotated buttons get half their angle's offset from vertical: slot angle 146° gives (146
        /// - 90) * 0.5 = 28°, and 90° gives 0°.
        /// </summary>
        private void SetButtonParams(UiButtonController button, Transform rootObj, int buttonId, int buttonsAmount)
        {
            if (button is UiButtonControllerScaleModRotated)
            {
                (button as UiButtonControllerScaleModRotated).SetAngle((GetButtonAngle(buttonsAmount, buttonId) - 90f)*0.5f);
            }
            rootObj.localPosition = GetPlacerPosition(buttonsAmount, buttonId);
        }

        /// <summary>
        /// The mode is polled every frame, because inventory mode and construction state change
        /// outside this class.
        /// </summary>
        private void Update()
        {
            CheckButtonsMode();
        }

        private void CheckButtonsMode()
        {
            // Skips a friend's building, and runs before Init has supplied the building and its
            // view.
            if (_building == null || _uiBuildingView == null || _isFriend)
                return;
            bool modeChanged = false;
            if (_inventoryMode != _uiBuildingView.InventoryMode)
            {
                modeChanged = true;
            }
            _inventoryMode = _uiBuildingView.InventoryMode;
            _constructionMode = _building.CheckIsUnderConstruction();
            // Inventory mode takes priority over construction mode; under construction only the
            // instant-upgrade button is shown.
            if (_inventoryMode)
            {
                // Objects are toggled only when their state differs from the target, so steady
                // frames cost no SetActive calls.
                if (BaseButtons.activeSelf ||
                    !InventoryModeButtons.activeSelf ||
                    InstantUpgradeButton.gameObject.activeSelf)
                {
                    BaseButtons.SetActive(false);
                    InventoryModeButtons.SetActive(true);

                    InstantUpgradeButton.gameObject.SetActive(false);
                }
            }
            else if (_constructionMode)
            {
                if (BaseButtons.activeSelf ||
                    InventoryModeButtons.activeSelf ||
                    !InstantUpgradeButton.gameObject.activeSelf)
                {
                    InventoryModeButtons.SetActive(false);
                    BaseButtons.SetActive(false);
                    InstantUpgradeButton.gameObject.SetActive(true);
                }
            }
            else
            {
                if (!BaseButtons.activeSelf ||
                    InventoryModeButtons.activeSelf ||
                    InstantUpgradeButton.gameObject.activeSelf)
                {
                    // Upgrade visibility is recomputed only when switching back to the normal set,
                    // not on every frame.
                    string nextLevelId = _building.NextLevelId();
                    UpgradeButton.gameObject.SetActive(nextLevelId != null && _building.CheckUpgrade(nextLevelId));

                    BaseButtons.SetActive(true);
                    InstantUpgradeButton.gameObject.SetActive(false);

                    InventoryModeButtons.SetActive(false);

                    // Switching back to the normal set closes the menu.
                    Hide();
                }
            }
            // The arc is recomputed only when the inventory flag flips; entering or leaving
            // construction does not move buttons.
            if (modeChanged)
            {
                if (!ScreenInfo.IsMobile || _inventoryMode)
                {
                    UpdatePosition();
                }
            }
        }

        /// <summary>
        /// A building view with a non-empty IllusionFor is removed by MoveIllusionToInventory; any
        /// other building is handled by the view's own MoveToInventory.
        /// </summary>
        private void InventoryMoveButtonOnClick(GameObject go)
        {
            if (!string.IsNullOrEmpty(_uiBuildingView.BuildingView.IllusionFor))
            {
                MoveIllusionToInventory();
            }
            else
            {
                _uiBuildingView.MoveToInventory();
            }
            Hide();
        }

        /// <summary>
        /// Ignored while the tutorial is enabled; the upgrade button instead reports
        /// "upgrade_button_clicked" to the tutorial and still opens its window.
        /// </summary>
        private void InfoButtonOnClick(GameObject go)
        {
            if (_stateManager.TutorialDirector.IsEnabled) return;
            ShowInfo();
            Hide();
        }

        private void UpgradeButtonOnClick(GameObject go)
        {
            if (_stateManager.TutorialDirector.IsEnabled)
            {
                _stateManager.TutorialDirector.SkipCondition("upgrade_button_clicked");
            }
            ShowUpgradeWindow();
            Hide();
        }


        /// <summary>
        /// Only the vertical distance counts: TopObject at y 120 and AxisObject at y 20 give a
        /// radius of 100.
        /// </summary>
        private void CalculatePlaceParams()
        {
            _circleGridRadius = TopObject.transform.localPosition.y - AxisObject.transform.localPosition.y;
        }

        /// <summary>
        /// Converts the slot angle to a point on the circle around AxisObject. With radius 100 and
        /// angle 90° this gives (axis.x, axis.y + 100), TopObject's height; z is always 0.
        /// </summary>
        private Vector3 GetPlacerPosition(int numOfButtons, int buttonId)
        {
            float angle = GetButtonAngle(numOfButtons, buttonId);
            Vector3 objPos = AxisObject.transform.localPosition;
            float x = objPos.x + Mathf.Cos(angle*Mathf.Deg2Rad)*_circleGridRadius;
            float y = objPos.y + Mathf.Sin(angle*Mathf.Deg2Rad)*_circleGridRadius;
            return new Vector3(x, y, 0);
        }

        /// <summary>
        /// Slots are centred on 90° and spaced _gridCellAngle (56°) apart, with angles falling as
        /// buttonId rises. For 3 buttons, ids 0, 1 and 2 lie at 146°, 90° and 34°. For 2 buttons
        /// they lie at 118° and 62°.
        /// </summary>
        private float GetButtonAngle(int numOfButtons, int buttonId)
        {
            return -((-((numOfButtons - 1)/2f) + buttonId)*_gridCellAngle - 90);
        }

        /// <summary>
        /// On mobile, canUpgrade picks the slot used when an upgrade button is also shown
        /// (three-button layout), otherwise the two-button slot. On desktop the button goes under
        /// BaseButtons and UpdatePosition later places it on the arc.
        /// </summary>
        public UiButtonController AddActionButton(string icon = "", string labelText = "", string buttonPrefab = "",
            bool canUpgrade = true)
        {
            UiButtonController newbutton = null;
            if (ScreenInfo.IsMobile)
            {
                if (canUpgrade)
                {
                    newbutton = InstantiateButton(ActionButtonPlacer3, buttonPrefab, icon, labelText);
                }
                else
                {
                    newbutton = InstantiateButton(ActionButtonPlacer2, buttonPrefab, icon, labelText);
                }

            }
            else
            {
                newbutton = InstantiateButton(BaseButtons, buttonPrefab, icon, labelText);
            }
            _actionButtons.Add(newbutton);
            return newbutton;
        }

        /// <summary>
        /// Both branches record the button in _illusionButtons; only on mobile is it parented to
        /// the grid, which is repositioned immediately.
        /// </summary>
        public UiButtonController AddIllusionButton(string icon = "", string labelText = "", string buttonPrefab = "")
        {
            UiButtonController newbutton = null;
            if (ScreenInfo.IsMobile)
            {
                newbutton = InstantiateButton(IllusionButtonsPlacer.gameObject, buttonPrefab, icon, labelText);

                _illusionButtons.Add(newbutton);
                IllusionButtonsPlacer.Reposition();
            }
            else
            {
                newbutton = InstantiateButton(BaseButtons, buttonPrefab, icon, labelText);
                _illusionButtons.Add(newbutton);
            }
             
            return newbutton;
        }

        /// <summary>
        /// An empty prefab name falls back to "building_menu_button". The icon is a ContentsView
        /// key whose atlas and sprite are loaded. The label is localized when a key exists, and
        /// button.Init runs last.
        /// </summary>
        private UiButtonController InstantiateButton(GameObject placer, string prefabName = "", string icon = "", string labelText = "")
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                prefabName = "building_menu_button";
            }
            var buttonGO = _stateManager.Display.AddChild(placer, prefabName);
            var button = buttonGO.GetComponent<UiButtonController>();

            if (!string.IsNullOrEmpty(icon))
            {
                ContentView iconView = _stateManager.Views.ContentsView[icon];
                button.Icon.atlas = _stateManager.Display.LoadAtlas(iconView);
                button.Icon.spriteName = iconView.Sprite;
                // Resizes the icon to its sprite's native pixel size after the sprite is swapped.
                button.Icon.MakePixelPerfect();
            }
            if (!string.IsNullOrEmpty(labelText))
            {
                string message = labelText;
                if (Localization.Exists(labelText))
                {
                    message = Localization.Get(labelText);
                }
                if (button.Label != null)
                {
                    button.Label.text = message;
                }
            }

            button.Init(_stateManager);

            return button;
        }

        /// <summary>
        /// Returns without action at the last level, for a friend's building, or when the next
        /// level's requirement or CheckUpgrade fails. An affordable price upgrades the building at
        /// once. Otherwise the price is cast to LimitedResourcePrice, and any other price type
        /// throws. The crystals dialog opens only if the resource capacity Maximum + Boost can hold
        /// the needed amount: with capacity 500 + 100, a price of 550 opens it and 700 does
        /// nothing.
        /// </summary>
        public void Upgrade()
        {
            string nextLevelId = _building.NextLevelId();
            if (nextLevelId == null || _uiBuildingView.IsFriend || !_building.Levels[nextLevelId].Requirement.Check() ||
                !_building.CheckUpgrade(nextLevelId))
                return;
            IPrice upgradePrice = _building.Levels[nextLevelId].Price;
            if (upgradePrice.Check())
            {
                UpgradeBuilding();
            }
            else
            {
                var limitedResourcePrice = (LimitedResourcePrice)upgradePrice;
                LimitedResource limitedResource = limitedResourcePrice.Resource();
                var priceView =
                    (PriceView)
                        FactoryManager.Instance.Build<StateManager, LimitedResourcePrice>(typeof (PriceView),
                            limitedResourcePrice.Type,
                            _stateManager, limitedResourcePrice);
                if (limitedResource.Maximum + limitedResource.Boost >= priceView.Amount)
                {
                    _crystalsDialogOpened = true;
                    // The flag is cleared through OnDestroyedDialog, which lets Hide close the
                    // menu again.
                    var dialogModel = new UiBuyForCrystalsDialog(_stateManager, limitedResourcePrice);

                    var dialog = _stateManager.Display.ShowDialog("UiSkipRequirement", new Dictionary<string, object>
                     {
                         {"dialogModel", dialogModel}
                     });
                    dialog.OnDestroyedDialog += OnCrystalsDialogClosed;
                }
            }
        }

        private void OnCrystalsDialogClosed()
        {
            _crystalsDialogOpened = false;
        }

        /// <summary>
        /// Upgrades the building model, then closes the menu.
        /// </summary>
        private void UpgradeBuilding()
        {
            _building.Upgrade();
            Hide();
        }

        /// <summary>
        /// Opens at most one info dialog while InfoPanel is null, passing the building, its view
        /// and its template under the keys the dialog reads.
        /// </summary>
        public void ShowInfo()
        {
            if (InfoPanel == null)
            {
                InfoPanel = _stateManager.Display.ShowDialog("UIBuildingInfoView", new Dictionary<string, object>
                {
                    {"building", _building},
                    {"buildingView", _uiBuildingView},
                    {"buildingTemplate", _buildingTemplate}
                }) as UiBuildingInfoView;
            }
        }

        /// <summary>
        /// Same single-dialog rule as ShowInfo, for the upgrade window.
        /// </summary>
        public void ShowUpgradeWindow()
        {
            if (UpgradePanel == null)
            {
                UpgradePanel = _stateManager.Display.ShowDialog("UIBuildingUpgradeView", new Dictionary<string, object>
                {
                    {"building", _building},
                    {"buildingView", _uiBuildingView},
                    {"buildingTemplate", _buildingTemplate}
                }) as UiBuildingUpgradeView;
            }
        }


        /// <summary>
        /// Frees the building's cells before the list is cleared. It then removes the building from
        /// the map through a BuildingObjectView with CellId -1 and from the builder's building
        /// list, and refreshes the inventory blanks. The view is destroyed last.
        /// </summary>
        private void MoveIllusionToInventory()
        {
            foreach (var index in _uiBuildingView.InventoryCells)
            {
                _uiBuilderView.Cells[index].IsBusy = false;
            }

            var buildingView = new BuildingObjectView
            {
                Building = _building,
                Template = _uiBuildingView.BuildingTemplate,
                CellId = -1
            };

            _uiBuilderView.BuilderMap.Remove(new List<BuildingObjectView>{buildingView}, true);

            _uiBuildingView.InventoryCells.Clear();
            _uiBuilderView.Buildings.Remove(_uiBuildingView.Building);
            _uiBuildingView.UpdateInventoryBlankItemsState();
            _uiBuildingView.DoDestroy();
        }

    }
}
