/*
 * Runs the game's main island screen: it builds the heads-up display (resource bars, battle, map
 * and build buttons, a side panel, inventory-mode buttons, chat and offer buttons), loads the
 * builder view, then starts sound, weather, tutorials and the shop. Init starts the
 * InitedResources coroutine, which runs the resource, button and scene-object setups in sequence,
 * requests the "ui_builder" prefab and waits until two flags are set by handlers on the builder's
 * OnFinishInited event. Every orientation change re-parents buttons and grids onto the placers of
 * the current MainScreenOrientationController. Inventory mode is entered through OnInventoryClick
 * and left through save or exit, which fade the battle buttons and the inventory buttons in
 * opposite directions. OnDestroyed detaches model events, stops the timer and coroutine, and
 * destroys the shop, inventory and builder views.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.AssetLib.VPlayer;
using Assets.framework.models.buildings;
using Assets.framework.models.incoming.pvp;
using Assets.framework.models.resources;
using Assets.framework.models.resources.renewableResources;
using Assets.framework.models.transactions;
using Assets.game.Components;
using Assets.game.Components.Resources;
using Assets.game.Components.ResourcesLoad;
using Assets.game.Components.SocialAuth;
using Assets.game.modelsView.backgrounds;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.content;
using Assets.game.modelsView.tutorials;
using Assets.game.stateManager.display;
using Assets.game.transactions;
using Assets.game.views.Builder;
using Assets.game.views.Builder.Buildings;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Inventory;
using Assets.game.views.JabberChat;
using Assets.game.views.Orientation;
using Assets.game.views.UiScenario;
using assets.framework.core.events;
using assets.framework.models.requirement;
using assets.framework.models.resources.limitedResources;
using assets.framework.models.resources.staticResources;
using assets.framework.models.time;




namespace Assets.game.views
{
	public class UiMainScreenView : UiScreenView
	{
		/// <summary>
		/// Refreshed in Init and in every OnChangeOrientation, so each button placer is read from
		/// the layout that is active at that moment.
		/// </summary>
		public Orientation.MainScreenOrientationController CurrentOrientation{ get; private set;}
		public Color InventoryEraseBtnLabelColor;
		public MeshRenderer Vignette;
		public TextMesh BackgroundText;

		/// <summary>
		/// Static, so it outlives this screen instance: only the first InitedResources run in the
		/// process adds the extra post-load wait.
		/// </summary>
		private static bool _isFirstLoaded;

		[HideInInspector]
		public GameObject CrystalsView;
		[HideInInspector]
		public GameObject FoodView;
		[HideInInspector]
		public GameObject GoldView;
		[HideInInspector]
		public GameObject PveEnergyView;
		[HideInInspector]
		public GameObject ShieldView;
		[HideInInspector]
		public GameObject ExtraBuilderView;
		[HideInInspector]
		public int AmountAllowBuildings;

		/// <summary>
		/// Created only when the BadLanguages requirement passes; otherwise it stays null, which is
		/// why OnChangeOrientation checks it.
		/// </summary>
		[HideInInspector]public Assets.game.views.JabberChat.JabberChatButton ChatButton;

		public GameObject GameCamera{ get; private set;}
		private GameObject _uiCamera;

		public Builder.UiBuilderView UiBuilderView{ get; private set;}

		/// <summary>
		/// Holds "gold", "food" and, unless the player has version "pvp_start_e", "energy". It is
		/// handed to the builder view as "ResourceViews", and RefreshResourceBars reads it.
		/// </summary>
		private Dictionary<string, GameObject> _resourceViews = new Dictionary<string, GameObject>();

		public UiScenarioPlayer ScenarioPlayer{ get; private set;}
		public UiConversationController CurrentTalkDialog{ get; private set;}
		public UiInventoryView InventoryView { get; private set; }

		/// <summary>
		/// Updated by OnShopClosed through Shop.OnChangeCategory and passed as "currentCategory"
		/// when the shop is created.
		/// </summary>
		private string _lastOpenShopCategory;
		private GameObject _levelView;
		private GameObject _defLimitView;
		private MiniTutorialManager _miniTutorialManager;
		public MiniTutorialManager MiniTutorialManager { get { return _miniTutorialManager; } private set { _miniTutorialManager = value;} }
		
		private GameObject _presentsButton;
		private GameObject _achievementsButton;
		private GameObject _ratingButton;
		private GameObject _replaysButton;
		private UiBuildButton _buildButton;

		private GameObject _companySign;
		
		private VirtualPlayer _virtualPlayer;
		/// <summary>
		/// Kept so that OnDestroyed can stop the talk if it is still waiting.
		/// </summary>
		private Coroutine _newBuildingsTalkCoroutine;

		/// <summary>
		/// Maps a resource id to an amount, taken from the "reward" parameter. After Init it is
		/// never null, because a missing parameter becomes an empty dictionary.
		/// InitResourcePvpReward spreads it over storage buildings.
		/// </summary>
		private Dictionary<string, int> _reward;
		/// <summary>
		/// Set by the lambda in OnLoadBuilder once the builder view reports it has finished
		/// initialising. InitedResources, FirstAppearCoroutine and OnChangeOrientation all wait on
		/// or check it.
		/// </summary>
		private bool _isInitedBuilder = false;
		/// <summary>
		/// Set by OnFinishBuilderInited. InitedResources resets it to false before requesting the
		/// builder and then waits for it together with _isInitedBuilder.
		/// </summary>
		private bool _isCompletedInitResorce = false;
		
		public UiShopView Shop { get; private set;}

		/// <summary>
		/// Toggled by the erase button and reset to false once the builder has loaded.
		/// </summary>
		public bool InventoryEraseMode{get;private set;}
		public GameObject InventoryButton{get;private set;}

		private UiButtonControllerAttention _mapController;
		private UiButtonTextController _inventorySaveButton;
		private UiButtonTextController _eraseButtonController;
		private UiButtonTextController _inventoryDeleteButton;
		/// <summary>
		/// The offer behind the starter pack button. It stays null until InitStarterPackButton
		/// finds an eligible offer, and both offer click paths return early while it is null.
		/// </summary>
		private TransactionView _currentSaleView;

		private bool _startedSound = false;
		public bool StartedSound
		{
			get{ return _startedSound; }
		}

		private bool _isRain = false;
		public bool IsRain
		{
			get{ return _isRain; }
		}

		/// <summary>
		/// Created in InitButtons with InitStarterPackButton as its callback and disposed in
		/// OnDestroyed.
		/// </summary>
		private Timer _timerOffer;

		/// <summary>
		/// Offers already picked up as active, so an offer is attached and shown at most once while
		/// it stays eligible.
		/// </summary>
		private List<TransactionView> _saleViews = new List<TransactionView>();
		private UiButtonTextController _inventoryExitButton;
		public UIGrid SidePanelGrid;
		public UIGrid LeftSideResourcesGrid;
		public UIGrid RightSideResourcesGrid;

		private UiGetFriendButtonView _getFriendButtonView;

		private UiButtonController _settingsButton;

		public GameObject StarterPackButton { get; private set; }
		public GameObject BattleButton { get; private set; }
		public UiBattleSelectionController BattleSelection { get; private set; }
		public GameObject MapButton { get; private set; }
		public GameObject PvpButton { get; private set; }
		public GameObject BuildButton { get; private set; }

		/// <summary>
		/// Container of the side-panel grid. OnUpdate copies its active state onto the settings
		/// button, which lives on a separate placer.
		/// </summary>
		private GameObject SidePanelGo;
		private GameObject _settingsButtonGo;

		/// <summary>
		/// This is one of two handlers on the builder's OnFinishInited event. Together with the
		/// lambda in OnLoadBuilder it releases the wait loop in InitedResources.
		/// </summary>
		private void OnFinishBuilderInited()
		{
			_isCompletedInitResorce = true;
		}

		/// <summary>
		/// Depends on UiBuilderView, so it only returns a texture after OnLoadBuilder has run.
		/// </summary>
		public override UITexture GetTextureBackground()
		{
			return UiBuilderView.TextureForBackground;
		}

		/// <summary>
		/// Callback of LoadPrefab("ui_builder"). It instantiates the builder under the display root
		/// and fills its parameters with builder map "0", that map's view, IsFriend false and the
		/// shared resource views. Both OnFinishInited handlers are subscribed before Init, so they
		/// are already registered whenever Init raises the event.
		/// </summary>
		private void OnLoadBuilder(object obj)
		{
			var prefab = obj as GameObject;
			UiBuilderView = NGUITools.AddChild(StateManager.Display.Root, prefab).GetComponent<UiBuilderView>();

			UiBuilderView.OnFinishInited += OnFinishBuilderInited;
			Dictionary<string, object> paramBuilderUI = new Dictionary<string, object>()
			{
				{"BuilderMap", StateManager.Player.BuilderMaps["0"]},
				{"BuilderMapView", StateManager.Views.BuilderMapsView["0"]},
				{"IsFriend", false},
				{"ResourceViews", _resourceViews}
			};
			// Of all tutorial marks, only "BuildFence" is forwarded to the builder.
			if (Param.ContainsKey("tutorialMark") && (string) Param["tutorialMark"] == "BuildFence")
			{
				paramBuilderUI.Add("TutorialMark","BuildFence");
			}
			
			if(Param.ContainsKey("totemsShipPrefab"))
			{
				paramBuilderUI.Add("totemsShipPrefab", Param["totemsShipPrefab"]);
			}

			// Once the builder is ready: the PvP reward animation starts after 1 second, damaged
			// buildings begin recovering, the batch background is turned off outside tutorials,
			// and orientation is re-applied now that the _isInitedBuilder check passes.
			UiBuilderView.OnFinishInited += () =>
			{
				StartCoroutine(InitResourcePvpReward(1f));
				InitBuildingsRecovering();

				if (!StateManager.TutorialDirector.IsEnabled)
				{
					StateManager.Display.EnableBatchBackground(false, this);
				}
				_isInitedBuilder = true;
				OnChangeOrientation();
			};
			UiBuilderView.Init(StateManager, paramBuilderUI);
			// Runs straight after Init, so the builder's own orientation step is skipped unless
			// the builder has already finished initialising.
			OnChangeOrientation();
		}

		/// <summary>
		/// Dereferences the map controller, build button, settings button and the four inventory
		/// buttons without checks, so it expects InitButtons to have run first.
		/// </summary>
		protected override void OnChangeOrientation()
		{
			base.OnChangeOrientation();
			
			CurrentOrientation = GetOrientation<MainScreenOrientationController>();
			
			if (BattleSelection != null)
			{
				BattleSelection.OnChangeOrientation();
			}

			if (UiBuilderView != null && _isInitedBuilder)
			{
				UiBuilderView.OnChangeOrientation(false);
			}

			// With battle selection active, the map and PvP buttons sit inside BattleSelection's
			// own placers, so only BattleButton moves to this screen's map placer. Otherwise the
			// map and PvP buttons move directly.
			var isBattleSelectionActive = StateManager.Views.CommonSettings["UiBattleSelection"].IsActive;

			if (isBattleSelectionActive)
			{
				BattleButton.GetComponent<UiButtonController>().OnChangeOrientation(CurrentOrientation.MapButtonPlacer);
			}
			else
			{
				PvpButton.GetComponent<UiButtonController>().OnChangeOrientation(CurrentOrientation.PvpButtonPlacer);
				_mapController.OnChangeOrientation(CurrentOrientation.MapButtonPlacer);
			}

			_buildButton.GetComponent<UiButtonController>().OnChangeOrientation(CurrentOrientation.BuildButtonPlacer);
			if (StarterPackButton != null)
			{
				StarterPackButton.GetComponent<UiButtonController>().OnChangeOrientation(CurrentOrientation.StarterPackButtonPlacer);
			}
		
			if (ChatButton != null)
			{
				ChatButton.GetComponent<UiButtonController>().OnChangeOrientation(CurrentOrientation.JabberButtonPlacer);
				ChatButton.OnChangeOrientation();
			}
			_inventorySaveButton.OnChangeOrientation(CurrentOrientation.InventorySaveButtonPlacer);
			_eraseButtonController.OnChangeOrientation(CurrentOrientation.InventoryEraseButtonPlacer);
			_inventoryDeleteButton.OnChangeOrientation(CurrentOrientation.InventoryDeleteButtonPlacer);
			_inventoryExitButton.OnChangeOrientation(CurrentOrientation.InventoryExitButtonPlacer);

			_settingsButton.OnChangeOrientation(CurrentOrientation.SettingsButtonPlacer);

			// Passing false for worldPositionStays keeps the grid's local offset relative to the
			// new placer instead of its old world position.
			SidePanelGrid.transform.SetParent(CurrentOrientation.SidePanelPlacer.transform, false);

			// Landscape stacks the side panel vertically and portrait lays it out in a row. These
			// are the same choices InitButtons makes at creation.
			SidePanelGrid.arrangement = ScreenInfo.IsHorizontal
				? UIGrid.Arrangement.Vertical
				: UIGrid.Arrangement.Horizontal;

			// Cells are 140 on mobile in portrait and 110 in every other case, matching the values
			// set in InitButtons.
			SidePanelGrid.cellHeight = ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal ? 140 : 110;
			SidePanelGrid.cellWidth = ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal ? 140 : 110;
			SidePanelGrid.Reposition();

			LeftSideResourcesGrid.transform.SetParent(CurrentOrientation.LeftResourcesPlacer.transform, false);
			RightSideResourcesGrid.transform.SetParent(CurrentOrientation.RightResourcesPlacer.transform, false);

			// The placers have just changed, so anchors are reset to make the inventory buttons
			// recompute against the new layout.
			CurrentOrientation.InventoryDeleteButtonPlacer.GetComponent<UIWidget>().ResetAndUpdateAnchors();
			CurrentOrientation.InventoryEraseButtonPlacer.GetComponent<UIWidget>().ResetAndUpdateAnchors();
			CurrentOrientation.InventoryExitButtonPlacer.GetComponent<UIWidget>().ResetAndUpdateAnchors();
			CurrentOrientation.InventorySaveButtonPlacer.GetComponent<UIWidget>().ResetAndUpdateAnchors();
		}

		/// <summary>
		/// The order matters: the resource bars fill _resourceViews before OnLoadBuilder passes it
		/// on, and the buttons must exist before the builder's completion lambda calls
		/// OnChangeOrientation and before the shop is given the build button.
		/// </summary>
		private IEnumerator InitedResources()
		{
			// LoadSceneObjects parents the tavern under this root, and OnDestroyed destroys it
			// through ScreenObjects.
			ObjectsRoot = NGUITools.AddChild(gameObject);
			ObjectsRoot.name = "ObjectsRoot";
			ObjectsRoot.transform.position = Vector3.up*10000;

			yield return StartCoroutine(InitRightSideResources());
			yield return StartCoroutine(InitLeftSideResources());
			yield return StartCoroutine(InitButtons());
			yield return StartCoroutine(LoadSceneObjects());
			// Reset before the load so that a value left from earlier cannot satisfy the wait
			// below early.
			_isCompletedInitResorce = false;
			StateManager.Display.LoadPrefab("ui_builder", true, OnLoadBuilder);
			// Both flags are set by handlers on the same builder event. Polling once per frame
			// continues until both are set.
			while (!_isCompletedInitResorce || !_isInitedBuilder)
			{
				yield return new WaitForEndOfFrame();
			}

			// Runs only on the first load in the process: WebGL waits one second, while other
			// platforms wait a single end-of-frame.
			if (!_isFirstLoaded)
			{
				_isFirstLoaded = true;

				if (Application.platform == RuntimePlatform.WebGLPlayer)
				{
					yield return new WaitForSeconds(1f);
				}
				else
				{
					yield return new WaitForEndOfFrame();
				}
			}

			InventoryEraseMode = false;
			// ScenarioPlayer only exists from this point on, so InitScenario must not run before
			// the builder has loaded.
			ScenarioPlayer = gameObject.AddComponent<UiScenarioPlayer>();

			// The "FirstLoad" tutorial skips music, atmosphere and weather here, so _startedSound
			// stays false. FirstAppearCoroutine later starts the atmosphere sounds for that path.
			if (!Param.ContainsKey("tutorialMark") || ((string)Param["tutorialMark"] != "FirstLoad"))
			{
				_startedSound = true;
				StateManager.SoundManager.CrossFadePlaySound("builder", LoopType.CrossFade, 1);
				if(!StateManager.SoundManager.CheckIfPlaying("builder_island_atmosphere"))
				{
					StateManager.SoundManager.PlayFxSound ("builder_island_atmosphere", ChannelType.Center, LoopType.CrossFade, -1, 1f);
				}
				BackgroundView viewBg = StateManager.Views.BackgroundsView ["city"];
				// An explicit "IsRain" parameter decides: true forces rain and false forbids it.
				// Only when the key is absent does the random roll run. Range(0, 100) on ints
				// yields 0 to 99, so with PercentRain 30 rain occurs for 30 of 100 outcomes.
				_isRain = Param.ContainsKey ("IsRain") && (bool)Param ["IsRain"];
				if (_isRain || (!Param.ContainsKey ("IsRain") && (viewBg.PercentRain > 0) && (UnityEngine.Random.Range (0, 100) < viewBg.PercentRain))) {
					StateManager.Display.AddChild (gameObject, "fx_rain_atmosphere");
					_isRain = true;
					// Puddles are placed count times. listId holds field indices 8 through 71,
					// which is 64 entries, and each pick is removed so no two puddles share an
					// index.
					int count = 0;
					GameObject prefab = StateManager.Display.LoadPrefab ("fx_puddle");
					List<AnimationView> puddles = new List<AnimationView> ();
					List<int> listId = new List<int>();
					for (int i = 8; i < 72; i++) {
						listId.Add(i);
					}
					for (int i = 0; i < count; i++) {
						AnimationView puddle = NGUITools.AddChild (UiBuilderView.Grid.gameObject, prefab).GetComponent<AnimationView> ();
						puddles.Add (puddle);
						int id = listId[UnityEngine.Random.Range (0, listId.Count)];
						listId.Remove(id);
						puddle.transform.localPosition = ElementView.TransformIndexToPosition (id);
					}
					foreach (AnimationView item in puddles) {
						item.Play ();
					}
				}
				// Rain switches to the background's special atmosphere list, otherwise its normal
				// list plays.
				List<string> soundAtmosphere = _isRain ? viewBg.SpecialSoundAtmosphere : viewBg.SoundAtmosphere;
				foreach (string item in soundAtmosphere) {
					StateManager.SoundManager.PlaySoundAtmosphere (item);
				}
			}

		    // Only the presence of "disableMapButton" matters; its value is not read.
		    if (Param.ContainsKey("disableMapButton") && (MapButton != null))
			{
				MapButton.SetActive(false);
			}

			// A tutorial talk can be requested with an optional start step. It defaults to 0 and
			// is shown one second later.
			if (Param.ContainsKey("showTalkDialog"))
			{
				int step = 0;
				if (Param.ContainsKey("talkDialogStep"))
				{
					step = (int) Param["talkDialogStep"];
				}
				StartCoroutine(ShowTutorialTalk((string)Param["showTalkDialog"], 1f, step));
			}

			if (Param.ContainsKey("showWithFadeIn"))
			{
				StateManager.Display.Vignette.ShowWithFadeVignette(null, 1);
			}

			yield return new WaitForEndOfFrame();

			// Applied one frame after the talk and fade are started.
			if (Param.ContainsKey("LockClickOnBuildings"))
			{
				UiBuilderView.LockClickOnBuildings((bool)Param["LockClickOnBuildings"]);
			}
			// The click handlers call HasActiveTutorial on this manager, so they rely on this line
			// having run.
			MiniTutorialManager = gameObject.AddComponent<MiniTutorialManager>();
			MiniTutorialManager.Init(StateManager);

			// Needs both the parameter set to true and the "NewBuildingUnlockedTalkMainScreen"
			// common setting active.
			if (Param.ContainsKey("newBuildingsTalk") && (bool)Param["newBuildingsTalk"] 
				&& StateManager.Views.CommonSettings["NewBuildingUnlockedTalkMainScreen"].IsActive)
			{
				_newBuildingsTalkCoroutine = StartCoroutine(ShowAvailableBuildingsCharacter());
			}
			yield return new WaitForEndOfFrame();

			// The shop is created once per screen instance, using the mobile prefab on mobile. It
			// receives the builder, the last category and the build button.
			Shop = StateManager.Display.ShowShop(ScreenInfo.IsMobile ? "UIShopView_Mobile" : "UIShopView", new Dictionary<string, object>()
			{
				{"builderView", UiBuilderView},
				{"currentCategory", _lastOpenShopCategory},
				{"buildButton", _buildButton.GetComponent<UiBuildButton>()}
			});
			Shop.OnChangeCategory += OnShopClosed;
			yield return new WaitForEndOfFrame();
			// Marked and announced only at the very end, after the shop exists.
			StateManager.Display.FirstStartedMainScreen = true;
			if(OnObjectsInitialized != null)
				OnObjectsInitialized();
		}

		/// <summary>
		/// Listens for the townhall template's upgrade_completed event. The third argument is a tag
		/// string. The subscription is removed in TownhallUpgradeDetach from OnDestroyed.
		/// </summary>
		private void TownhallUpgradeAttach()
		{
			var townhall = StateManager.Player.BuilderMaps["0"].Buildings["townhall"];
				townhall.Event.Attach(townhall.BuildingTemplateEvent.Building.upgrade_completed, UpgradeTownhall, "MainScreenView->Init");
		}

		private void TownhallUpgradeDetach()
		{
			var townhall = StateManager.Player.BuilderMaps["0"].Buildings["townhall"];
			townhall.Event.Detach(townhall.BuildingTemplateEvent.Building.upgrade_completed, UpgradeTownhall);
		}

		/// <summary>
		/// Finds the first hero whose requirement is a BuildingLevelRequirement for the townhall's
		/// newly reached level and shows that hero's conversation. It returns at the first match
		/// even when the conversation id is empty, so at most one conversation appears per upgrade.
		/// </summary>
		private void UpgradeTownhall(CoreParams coreParams, IModelParams modelParams)
		{
			var param = (BuildingParams) modelParams;
			foreach (var item in StateManager.Player.Heroes)
			{
				if (item.Value.Requirement is BuildingLevelRequirement)
				{
					var levelId = (item.Value.Requirement as BuildingLevelRequirement).LevelId;
					if (levelId == param.Level.Id)
					{
						var conversationId = StateManager.Views.HeroesView[item.Value.Id].ConversationId;
						if (string.IsNullOrEmpty(conversationId)) return;
						StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>(){{"conversationId", conversationId}});
						return;
					}
				}
			}
		}

		/// <summary>
		/// Only the tavern is created. OnDestroyed destroys every entry of ScreenObjects.
		/// </summary>
		private IEnumerator LoadSceneObjects()
		{
			ScreenObjects = new Dictionary<string, GameObject>
			{
				{"tavern", StateManager.Display.AddChild(ObjectsRoot, "Tavern")},
			};
			yield break;
		}
		
		/// <summary>
		/// Resets the game camera to the origin and neutralises dragging: the drag script is
		/// disabled and the camera's scroll factor and scale are zeroed. For the "FirstLoad"
		/// tutorial the camera starts at y 1800, and CameraSlide brings it back down to 0.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			CurrentOrientation = GetOrientation<MainScreenOrientationController>();
			
			GameCamera = StateManager.Display.GameCamera.gameObject;
			GameCamera.transform.localPosition = Vector3.zero;

			var cameraDrag = GameCamera.GetComponent<UIDraggableCamera>();
			DragCamera.draggableCamera = cameraDrag;
			DragCamera.enabled = false;
			cameraDrag.scrollWheelFactor = 0;
			cameraDrag.scale = Vector2.zero;
			_uiCamera = StateManager.Display.UIMainCamera.gameObject;

			if (Param.ContainsKey("tutorialMark") && ((string)Param["tutorialMark"] == "FirstLoad"))
				GameCamera.transform.localPosition = new Vector3(0, 1800, 0);

			// Attached before loading starts, so a townhall upgrade at any point in the screen's
			// life can trigger a hero conversation.
			TownhallUpgradeAttach();

			StartCoroutine(InitedResources());
			transform.localPosition = new Vector3(0,0,-100);

			// Assigned after the coroutine starts; it is only read in InitResourcePvpReward, after
			// the builder is ready and a further 1 second wait.
			_reward = GetParam<Dictionary<string, int>>("reward", null) ?? new Dictionary<string, int>();
		}

		/// <summary>
		/// Builds one of two button layouts depending on the "UiBattleSelection" common setting,
		/// then the build button, the side panel, the inventory-mode buttons, the offer timer and
		/// the optional chat button.
		/// </summary>
		private IEnumerator InitButtons()
		{
			var isBattleSelectionActive = StateManager.Views.CommonSettings["UiBattleSelection"].IsActive;

			if (isBattleSelectionActive)
			{
				var battleSelectionGo = StateManager.Display.AddChild(gameObject, "UIBattleSelection");
				
				BattleSelection = battleSelectionGo.GetComponent<UiBattleSelectionController>();
				BattleSelection.Init(StateManager);

				// In the battle-selection layout, large map and PvP buttons live inside
				// BattleSelection. A "pvp_button" prefab relabelled with "ui-button_attack" sits
				// on the screen's map placer. Clicking it opens the selection unless a tutorial
				// runs or a dialog is open.
				var mapNewButtonPlacer = BattleSelection.CurrentOrientation.PveButtonPlacer.GetComponent<ButtonPlacer>();
				MapButton = StateManager.Display.AddChild(BattleSelection.CurrentOrientation.PveButtonPlacer, "large_map_button", true);
				_mapController = MapButton.GetComponent<UiButtonControllerAttention>();
				_mapController.Init(StateManager, mapNewButtonPlacer);

				var pvpNewButtonPlacer = BattleSelection.CurrentOrientation.PvpButtonPlacer.GetComponent<ButtonPlacer>();
				PvpButton = StateManager.Display.AddChild(BattleSelection.CurrentOrientation.PvpButtonPlacer, "large_pvp_button", true);
				PvpButton.GetComponent<UiButtonController>().Init(StateManager, pvpNewButtonPlacer);

				BattleButton = StateManager.Display.AddChild(CurrentOrientation.MapButtonPlacer, "pvp_button");
				var battleButtonController = BattleButton.GetComponent<UiButtonController>();
				battleButtonController.Label.GetComponent<UILocalize>().key = "ui-button_attack";
				battleButtonController.Label.text = Localization.Get("ui-button_attack", "");

				UIEventListener.Get(BattleButton).onClickCustom = (go) =>
				{
					if (!StateManager.TutorialDirector.IsEnabled && StateManager.Display.CurrentDialog == null)
					{
						BattleSelection.Show(false);
					}
				};
			}
			else
			{
				MapButton = StateManager.Display.AddChild(CurrentOrientation.MapButtonPlacer, "map_button");
				_mapController = MapButton.GetComponent<UiButtonControllerAttention>();
				_mapController.Init(StateManager);

				PvpButton = StateManager.Display.AddChild(CurrentOrientation.PvpButtonPlacer, "pvp_button");
				PvpButton.GetComponent<UiButtonController>().Init(StateManager);
			}

			// Both layouts must produce a PvP button carrying UiGetFriendButtonView, because
			// OnPvpClick relies on it.
			_getFriendButtonView = PvpButton.GetComponent<UiGetFriendButtonView>();
			_getFriendButtonView.Init(StateManager, string.Empty);

			UIEventListener.Get(PvpButton).onClickCustom += OnPvpClick;

			// If the first PvE battle of map "0" is locked, the map button shows a lock with
			// crystal progress as "current/required", for example 3/10, and the crystal icon. It
			// expects an OrRequirement that contains a StaticResourceRequirement; the last such
			// entry wins.
			var mapRequirement = StateManager.Player.PveMaps["0"].Zones["0"].Battles["0"].Requirement;
			if (!mapRequirement.Check())
			{
				_mapController.LockedObject.SetActive(true);
				OrRequirement orRequirements = mapRequirement as OrRequirement;
				StaticResourceRequirement gemsRequirement = null;
				foreach(var requirement in orRequirements.Requirements)
				{
					if (requirement is StaticResourceRequirement)
					{
						gemsRequirement = requirement as StaticResourceRequirement;
					}
				}
				var crystals = gemsRequirement.Path.PathResult.GetResult<StaticResource>();
				var curAmount = crystals.Amount;
				var requirementAmount = gemsRequirement.Amount;
				_mapController.LockedObjectText.text = curAmount + "/" + requirementAmount;
				var resourceView = StateManager.Views.StaticResourcesView[crystals.Id];
				var description = StateManager.Views.ContentsView[resourceView.IconMedium];
				var atlas = StateManager.Display.LoadAtlas(description);
				_mapController.LockedObjectSprite.atlas = atlas;
				_mapController.LockedObjectSprite.spriteName = description.Sprite;
			}
			UIEventListener.Get(MapButton).onClickCustom += OnMapClick;

			var buildButtonGo = StateManager.Display.AddChild(CurrentOrientation.BuildButtonPlacer, "build_button");
			_buildButton = buildButtonGo.GetComponent<UiBuildButton>();
			_buildButton.Init(StateManager);
			buildButtonGo.GetComponent<UiButtonController>().Init(StateManager);
			UIEventListener.Get(_buildButton.gameObject).onClickCustom += OnBuildClick;

			
				// The side panel sorts alphabetically, so the numeric name prefixes set below fix
				// the order: presents (1), achievements (2), rating (3), replays (4), inventory
				// (6). Inactive children are hidden from the layout.
				SidePanelGo = NGUITools.AddChild(CurrentOrientation.SidePanelPlacer);
				SidePanelGo.name = "Grid";

				
				SidePanelGrid = SidePanelGo.AddComponent<UIGrid>();
				SidePanelGrid.cellHeight = ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal ? 140 : 110;
				SidePanelGrid.cellWidth = ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal ? 140 : 110;
				SidePanelGrid.arrangement = ScreenInfo.IsHorizontal ? UIGrid.Arrangement.Vertical : UIGrid.Arrangement.Horizontal;
				SidePanelGrid.sorting = UIGrid.Sorting.Alphabetic;
				SidePanelGrid.pivot = UIWidget.Pivot.Center;
				SidePanelGrid.hideInactive = true;
				
			InventoryButton = StateManager.Display.AddChild(SidePanelGo, "inventory_button");
			InventoryButton.name = "6_inventory_button";
			InventoryButton.GetComponent<UiButtonController> ().Init (StateManager);
			UIEventListener.Get(InventoryButton).onClickCustom += OnInventoryClick;

			_presentsButton = StateManager.Display.AddChild(SidePanelGo, "presents_button");
			_presentsButton.name = "1_presents_button";
			_presentsButton.GetComponent<UIPresentsBtn>().Init(StateManager);
			_presentsButton.GetComponent<UiButtonController>().Init(StateManager);
			UIEventListener.Get(_presentsButton).onClickCustom += OnPresentsClick;

			_achievementsButton = StateManager.Display.AddChild(SidePanelGo, "achievements_button");
			_achievementsButton.name = "2_achievements_button";
			_achievementsButton.GetComponent<UIAchievementsBtn>().Init(StateManager);
			_achievementsButton.GetComponent<UiButtonController>().Init(StateManager);
			UIEventListener.Get(_achievementsButton).onClickCustom += OnAchievementClick;

			_ratingButton = StateManager.Display.AddChild(SidePanelGo, "rating_button");
			_ratingButton.name = "3_rating_button";
			_ratingButton.GetComponent<UiButtonController>().Init(StateManager);
			UIEventListener.Get(_ratingButton).onClickCustom += OnRatingClick;

			_replaysButton = StateManager.Display.AddChild(SidePanelGo, "replays_button");
			_replaysButton.name = "4_replays_button";
			_replaysButton.GetComponent<UiReplaysButton>().Init(StateManager);
			_replaysButton.GetComponent<UiButtonController>().Init(StateManager);
			UIEventListener.Get(_replaysButton).onClickCustom += OnReplayClick;

			// The settings button gets the "5_" prefix but sits on its own placer, outside the
			// grid.
			_settingsButtonGo = StateManager.Display.AddChild(CurrentOrientation.SettingsButtonPlacer, "settings_button");
			_settingsButtonGo.name = "5_settings_button";
			_settingsButton = _settingsButtonGo.GetComponent<UiButtonController>();
			_settingsButton.Init(StateManager);
			_settingsButtonGo.GetComponent<UiSettingsButton>().Init(StateManager);

			SidePanelGrid.Reposition();

			// Each inventory-mode button loads the prefab "button_<ButtonSize>_<ButtonType>" from
			// its placer. It sets the label text and a UILocalize key so the label follows
			// language changes, and starts fully transparent until inventory mode fades it in.
			var placer = CurrentOrientation.InventorySaveButtonPlacer.GetComponent<ButtonPlacer>();
			_inventorySaveButton = StateManager.Display.AddChild(CurrentOrientation.InventorySaveButtonPlacer, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true).GetComponent<UiButtonTextController>();
			_inventorySaveButton.Init(StateManager, placer);
			_inventorySaveButton.TextLabel.text = Localization.Get("ui-inventory_save", "");
			var localize = _inventorySaveButton.TextLabel.GetComponent<UILocalize>() ?? _inventorySaveButton.TextLabel.gameObject.AddComponent<UILocalize>();
			localize.key = "ui-inventory_save";

			UIEventListener.Get(_inventorySaveButton.gameObject).onClickCustom += OnInventorySaveClicked;
			ToggleButtonAlpha(_inventorySaveButton.gameObject, false);

			placer = CurrentOrientation.InventoryDeleteButtonPlacer.GetComponent<ButtonPlacer>();
			_inventoryDeleteButton = StateManager.Display.AddChild(CurrentOrientation.InventoryDeleteButtonPlacer, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true).GetComponent<UiButtonTextController>();
			_inventoryDeleteButton.Init(StateManager, placer);
			_inventoryDeleteButton.TextLabel.text = Localization.Get("ui-inventory_erase-all", "");
			localize = _inventoryDeleteButton.TextLabel.GetComponent<UILocalize>() ?? _inventoryDeleteButton.TextLabel.gameObject.AddComponent<UILocalize>();
			localize.key = "ui-inventory_erase-all";

			UIEventListener.Get(_inventoryDeleteButton.gameObject).onClickCustom += OnInventoryDeleteClicked;
			ToggleButtonAlpha(_inventoryDeleteButton.gameObject, false);

			placer = CurrentOrientation.InventoryEraseButtonPlacer.GetComponent<ButtonPlacer>();
			_eraseButtonController = StateManager.Display.AddChild(CurrentOrientation.InventoryEraseButtonPlacer, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true).GetComponent<UiButtonTextController>();
			_eraseButtonController.Init(StateManager, placer);
			_eraseButtonController.TextLabel.text = Localization.Get("ui-inventory_erase", "");
			localize = _eraseButtonController.TextLabel.GetComponent<UILocalize>() ?? _eraseButtonController.TextLabel.gameObject.AddComponent<UILocalize>();
			localize.key = "ui-inventory_erase";

			UIEventListener.Get(_eraseButtonController.gameObject).onClickCustom += OnInventoryEraseClicked;
			ToggleButtonAlpha(_eraseButtonController.gameObject, false);

			placer = CurrentOrientation.InventoryExitButtonPlacer.GetComponent<ButtonPlacer>();
			_inventoryExitButton = StateManager.Display.AddChild(CurrentOrientation.InventoryExitButtonPlacer, "button_" + placer.ButtonSize + "_" + placer.ButtonType, true).GetComponent<UiButtonTextController>();
			_inventoryExitButton.Init(StateManager, placer);
			_inventoryExitButton.TextLabel.text = Localization.Get("ui-inventory_exit", "");
			localize = _inventoryExitButton.TextLabel.GetComponent<UILocalize>() ?? _inventoryExitButton.TextLabel.gameObject.AddComponent<UILocalize>();
			localize.key = "ui-inventory_exit";

			UIEventListener.Get(_inventoryExitButton.gameObject).onClickCustom += OnInventoryExitPressed;
			ToggleButtonAlpha(_inventoryExitButton.gameObject, false);

			var isTutorial = StateManager.TutorialDirector.IsEnabled;

			// The timer's callback is InitStarterPackButton, which picks up newly eligible offers.
			_timerOffer = Timer.Create(1, InitStarterPackButton);

			// The side panel is hidden during the tutorial. OnUpdate carries the same state over
			// to the settings button.
			SidePanelGo.SetActive(!isTutorial);

			if(StateManager.Views.BadLanguages.RequirementEnabled.Check())
			{
				ChatButton = StateManager.Display.AddChild(CurrentOrientation.JabberButtonPlacer, "JabberChatButton").GetComponent<JabberChatButton>();
				ChatButton.Init(StateManager);
				UIEventListener.Get(ChatButton.gameObject).onClickCustom += OnChatClick;
			}
			yield break;
		}

		/// <summary>
		/// Opens the chat dialog only while the chat manager reports a connection. Otherwise it
		/// shows a red HUD message 300 units above centre.
		/// </summary>
		private void OnChatClick(GameObject go)
		{
			if(StateManager.Display.JabberChatManager.IsConnected)
			{
				StateManager.Display.ShowJabberDialog();
			}
			else
			{
				StateManager.Display.ShowHUDText(Localization.Get("ui-chat_unvailable",""), Color.red, new Vector3(0, 300, 0));
			}
		}

		/// <summary>
		/// Drops tracked offers whose requirement no longer holds, then collects active "main"
		/// offers whose requirement passes and that are not tracked yet. Only the first new offer
		/// is attached and given a button before the loop breaks. For example, with A tracked and
		/// expired and B and C newly eligible, A is removed, B becomes _currentSaleView with a
		/// button, and C is only tracked.
		/// </summary>
		public void InitStarterPackButton()
		{
			var expiredSaleViews = new List<TransactionView>();
			foreach (var saleView in _saleViews)
			{
				if (!saleView.Requirement.Check())
					expiredSaleViews.Add(saleView);
			}
			foreach (var saleView in expiredSaleViews)
			{
				_saleViews.Remove(saleView);
			}
			var newSaleViews = new List<TransactionView>();
			foreach (var transactionView in StateManager.Views.TransactionsView)
			{
				if (transactionView.Value.Active && transactionView.Value.IsOffer 
					&& transactionView.Value.Offer.OfferCategory == "main"
					&& transactionView.Value.Requirement.Check() 
					&& !_saleViews.Contains(transactionView.Value))
				{
					newSaleViews.Add(transactionView.Value);
					_saleViews.Add(transactionView.Value);
				}
			}
			if (newSaleViews.Count > 0)
			{
				foreach (var saleView in newSaleViews)
				{
					Transaction transaction = StateManager.Player.Transactions[saleView.Id];
					transaction.Event.Attach(transaction.TransactionEvent.Use, OnTransactionUse, "UiMainScreenView->InitStarterPackButton()");
					
					{
						StarterPackButton = StateManager.Display.AddChild(CurrentOrientation.StarterPackButtonPlacer, "starter_pack_button");
						StarterPackButton.name = "buy_starterpack_button";
						StarterPackButton.GetComponent<UiStarterPackButton>().Init(StateManager, saleView.Id);

						StarterPackButton.GetComponent<UiButtonController>().Init(StateManager);

						UIEventListener.Get(StarterPackButton).onClickCustom += OnStarterPackClick;

						// The button is created but kept inactive while a tutorial runs.
						StarterPackButton.SetActive(!StateManager.TutorialDirector.IsEnabled);
						
						_currentSaleView = saleView;
						break;
					}
				}
			}
		}

		/// <summary>
		/// One-shot handler: it finds its transaction on the event stack and detaches itself, so
		/// each offer reacts to its first use only.
		/// </summary>
		private void OnTransactionUse(CoreParams coreParams, IModelParams param)
		{
			var transaction = coreParams.stack.GetSelf<Transaction>();
			transaction.Event.Detach(transaction.TransactionEvent.Use, OnTransactionUse);
		}

		/// <summary>
		/// Left column of 300 by 90 cells, top-pivoted and skipping inactive entries. It holds the
		/// level bar (the "pvp" static resource), the building limit, PvE energy when version
		/// "pvp_start_e" is absent, and the shield timer.
		/// </summary>
		private IEnumerator InitLeftSideResources()
		{
			GameObject gridGo = NGUITools.AddChild(CurrentOrientation.LeftResourcesPlacer);
			gridGo.name = "Grid";

			LeftSideResourcesGrid = gridGo.AddComponent<UIGrid>();
			LeftSideResourcesGrid.cellWidth = 300;
			LeftSideResourcesGrid.cellHeight = 90;
			LeftSideResourcesGrid.arrangement = UIGrid.Arrangement.Vertical;
			LeftSideResourcesGrid.pivot = UIWidget.Pivot.Top;
			LeftSideResourcesGrid.hideInactive = true;

			_levelView = StateManager.Display.AddChild(gridGo, "UiStaticResourceNBView");
			_levelView.GetComponent<UiStaticResourceView>().Init(StateManager, StateManager.Player.StaticResources["pvp"], default(int?), true, true, true);

			_defLimitView = StateManager.Display.AddChild(gridGo, "UiLimitedResourceUncountableView");
			_defLimitView.GetComponent<UiLimitedResourceUncountableView>().Init(StateManager,
				StateManager.Player.LimitedResources["buildings"]);

			if (!StateManager.Player.Versions.Check("pvp_start_e"))
			{
				PveEnergyView = StateManager.Display.AddChild(gridGo, "UiRenewableResourceView");
				var pveEnergy = PveEnergyView.GetComponent<UiRenewableResourceView>();
				pveEnergy.Init(StateManager, StateManager.Player.RenewableResources["pve_energy"], true);
				// Registered only when the energy bar exists, which is why RefreshResourceBars
				// repeats the same version check.
				_resourceViews["energy"] = pveEnergy.gameObject;
			}

			ShieldView = StateManager.Display.AddChild(gridGo, "UiTimeResourceView");
			ShieldView.GetComponent<UiTimeResourceView>().Init(StateManager, StateManager.Player.TimeResources["shield"]);

			LeftSideResourcesGrid.Reposition();

			yield break;
		}

		/// <summary>
		/// Right column in the same cell size holds gold, food, crystals and the extra-builder
		/// view. Gold and food are registered in _resourceViews for the builder.
		/// </summary>
		private IEnumerator InitRightSideResources()
		{
			GameObject gridGo = NGUITools.AddChild(CurrentOrientation.RightResourcesPlacer);
			gridGo.name = "Grid";

			RightSideResourcesGrid = gridGo.AddComponent<UIGrid>();
			RightSideResourcesGrid.cellWidth = 300;
			RightSideResourcesGrid.cellHeight = 90;
			RightSideResourcesGrid.arrangement = UIGrid.Arrangement.Vertical;
			RightSideResourcesGrid.pivot = UIWidget.Pivot.Top;
			RightSideResourcesGrid.hideInactive = true;

			GoldView = StateManager.Display.AddChild(gridGo, "UiLimitedResourceView");
			var gold = GoldView.GetComponent<UiLimitedResourceView>();
			gold.Init(StateManager, StateManager.Player.LimitedResources["gold"]);
			_resourceViews["gold"] = gold.gameObject;

			FoodView = StateManager.Display.AddChild(gridGo, "UiLimitedResourceView");
			var food = FoodView.GetComponent<UiLimitedResourceView>();
			food.Init(StateManager, StateManager.Player.LimitedResources["food"]);
			_resourceViews["food"] = food.gameObject;

			CrystalsView = StateManager.Display.AddChild(gridGo, "UiStaticResourceView");
			CrystalsView.GetComponent<UiStaticResourceView>().Init(StateManager, StateManager.Player.StaticResources["crystals"], default(int?), true, true, false);

			ExtraBuilderView = StateManager.Display.AddChild(gridGo, "UiExtraBuilderResourceView");
			ExtraBuilderView.GetComponent<UiExtraBuilderResourceView>().Init(StateManager);

			RightSideResourcesGrid.Reposition();

			yield break;
		}

		/// <summary>
		/// Updates the buy buttons of energy (under the same version rule as its creation),
		/// crystals and shield, and re-applies the tutorial-based visibility of the side panel.
		/// </summary>
		public void RefreshResourceBars()
		{
			if (!StateManager.Player.Versions.Check("pvp_start_e"))
			{
				_resourceViews["energy"].GetComponent<UiResourceView>().RefreshBuyButtonState();
			}

			CrystalsView.GetComponent<UiResourceView>().RefreshBuyButtonState();
			ShieldView.GetComponent<UiResourceView>().RefreshBuyButtonState();
			SidePanelGrid.gameObject.SetActive(!StateManager.TutorialDirector.IsEnabled);
		}

		/// <summary>
		/// Groups placed buildings (those with at least one cell) by storage key, records each
		/// one's storage amount, and sums them per key. Each reward is split by share, for example
		/// capacity 300 of 1000 with reward 500 gives amount 150. The fill shown is amount over
		/// capacity, 0.5 here, clamped to between 0.1 and 1.
		/// </summary>
		private IEnumerator InitResourcePvpReward(float timeWait)
		{
			yield return new WaitForSeconds(timeWait);

			var buildingsAmount = new Dictionary<Building, int>();
			var buildings = new Dictionary<string, List<Building>>();
			var templates = StateManager.Player.BuilderMaps["0"].Buildings;
			var maxStorage = new Dictionary<string, int>();
			foreach (var item in templates)
			{
				var storageKey = StateManager.Views.BuilderMapsView["0"].BuildingsView[item.Key].Storage;
				if (!string.IsNullOrEmpty(storageKey))
				{
					if (!buildings.ContainsKey(storageKey))
						buildings[storageKey] = new List<Building>();
					
					foreach (var itemBuilding in item.Value.GetCollection())
					{
						var building = (Building)itemBuilding.Value;
						if (building.Cells.Count > 0)
						{
							buildings[storageKey].Add(building);

							// Every building with a storage key is expected to carry a
							// LimitedResourceBoostReward as its storage effect.
							var storageEffect = (LimitedResourceBoostReward)building.Level.StorageEffectReward;
							var storageEffectAmount = storageEffect.Amount.Number(StateManager.Player.Randoms);
							buildingsAmount[building] = storageEffectAmount;
							if (!maxStorage.ContainsKey(storageKey))
								maxStorage[storageKey] = 0;
							maxStorage[storageKey] += storageEffectAmount;
						}
					}
				}
			}
			var durationWait = 0f;
			foreach (var item in _reward)
			{
				if (buildings.ContainsKey(item.Key))
				{
					var buildingsStorage = buildings[item.Key];
					foreach (var storage in buildingsStorage)
					{
						var percent = (float) buildingsAmount[storage]/(float) maxStorage[item.Key];
						var amount = (int) (item.Value*percent);
						percent = Mathf.Max(0.1f, Mathf.Min(1, (float) amount/(float) buildingsAmount[storage]));
						// Buildings without a view on the field, or whose share rounds down to 0,
						// get no animation.
						if (UiBuilderView.Buildings.ContainsKey(storage) && amount != 0)
						{
							var viewBuilding = UiBuilderView.Buildings[storage];
							var animView = StateManager.Display.AddChild(viewBuilding.gameObject, "fx_PVP_resource_reward")
								.GetComponent<AnimationView>();
							var resourceView = StateManager.Views.LimitedResourcesView[item.Key];
							var paramAnim = new Dictionary<string, object>()
							{
								{"percent", percent},
								{"icon", resourceView.FlyingIcon},
								{"collected_icon", resourceView.CollectedIcon},
								{"amount", amount},
								{"building_view", viewBuilding}
							};
							animView.Init(StateManager, paramAnim);
							// Delays are cumulative, so each animation starts 0 to 0.3 seconds
							// after the previous one, for example 0.2, then 0.45, then 0.5.
							durationWait += UnityEngine.Random.Range(0f,0.3f);
							StartCoroutine(PlayAnimation(animView, durationWait));
						}
					}
				}
			}
		}

		/// <summary>
		/// A delay of exactly 0 plays in the same frame without waiting.
		/// </summary>
		private IEnumerator PlayAnimation(AnimationView animView, float waitDuration)
		{
			if (waitDuration != 0)
				yield return new WaitForSeconds(waitDuration);
			
			animView.Play();
		}

		/// <summary>
		/// Looks at incoming PvP replays newer than the stored "lastLoginTime". Any lost defence
		/// sets attack, and the highest replay percent is kept. Only when that percent is above 0
		/// is the timestamp advanced, so later calls count only newer replays.
		/// </summary>
		private void InitBuildingsRecovering()
		{
			var attack = false;
			float percent = 0;
			var lastLoginTime = StateManager.Player.Settings.GetInt("lastLoginTime", 0);
			foreach (var item in StateManager.Player.IncomingPvp.Items)
			{
				var replay = item.Value;
				if (replay.Ts > lastLoginTime)
				{
					if (!replay.IsWin)
					{
						attack = true;
					}
					if ((replay.Replay != null) && (replay.Replay.Percent > percent))
					{
						percent = replay.Replay.Percent;
					}
				}
			}
			if (percent > 0)
			{
				StateManager.Player.Settings.SetValue("lastLoginTime", (int) TimeValue.GetUnixTimeDouble(0));
				// The recovery budget is a share of all building views: 20 buildings at 45 percent
				// gives 9.
				var buildingsLeft = (int) (UiBuilderView.Buildings.Values.Count*percent/100);
				// After a lost defence the townhall recovers first and uses up part of the budget.
				// The remaining budget then goes to other buildings in dictionary order.
				if (attack)
				{
					foreach (var item in UiBuilderView.Buildings.Values)
					{
						if (item.BuildingTemplate.Id == "townhall")
						{
							item.RecoverBuilding(1.5f);
							--buildingsLeft;
						}
					}
				}
				foreach (var item in UiBuilderView.Buildings.Values)
				{
					if ((buildingsLeft > 0) && (item.BuildingTemplate.Id != "townhall"))
					{
						item.RecoverBuilding(1.5f);
						--buildingsLeft;
					}
				}
			}
		}

		/// <summary>
		/// Restarts recovery on every building view with the given time, with no budget or attack
		/// check.
		/// </summary>
		public void InitBuildingsRecoveringForPvpTutor(float yieldTime)
		{
			foreach (var item in UiBuilderView.Buildings.Values)
			{
				item.RecoverBuilding(yieldTime);
			}
		}

		/// <summary>
		/// New buildings qualify when the template requirement and the level "0" requirement and
		/// price all pass. Upgrades qualify when a next level exists and its requirement and price
		/// pass. A random new building is preferred; otherwise a random upgradable one is chosen.
		/// </summary>
		private IEnumerator ShowAvailableBuildingsCharacter()
		{
			var newBuildings = new List<BuildingView>();
			var upgradeBuildings = new Dictionary<Building, BuildingView>();

			foreach (var buildingTemplate in StateManager.Player.BuilderMaps["0"].Buildings)
			{
				if (buildingTemplate.Value.Requirement.Check() && buildingTemplate.Value.Levels["0"].Requirement.Check() && buildingTemplate.Value.Levels["0"].Price.Check())
					newBuildings.Add(StateManager.Views.BuilderMapsView["0"].BuildingsView[buildingTemplate.Key]);

				foreach (var buildingKeyValue in buildingTemplate.Value.GetCollection())
				{
					var building = (Building) buildingKeyValue.Value;
					if (building != null && building.NextLevelId()!=null && building.Levels[building.NextLevelId()].Requirement.Check() && building.Levels[building.NextLevelId()].Price.Check())
					{
						upgradeBuildings[building] = StateManager.Views.BuilderMapsView["0"].BuildingsView[buildingTemplate.Key];
					}
				}
			}
			var buildingName = string.Empty;
			var isNew = false;
			if (newBuildings.Count > 0)
			{
				buildingName = newBuildings[UnityEngine.Random.Range(0, newBuildings.Count)].Name;
				isNew = true;
			}
			else if (upgradeBuildings.Count > 0)
			{
				// A dictionary cannot be indexed, so it walks the entries to the randomly chosen
				// position.
				var i = 0;
				var position = UnityEngine.Random.Range(0, upgradeBuildings.Count);
				foreach (var template in upgradeBuildings)
				{
					if (i == position)
					{
						buildingName = template.Value.Name;
						break;
					}
					++i;
				}
			}


			// After one second it polls every half second until no conversation or dialog is open,
			// then inserts the localised building name as entry "0" of the talk.
			yield return new WaitForSeconds(1);
			if (!string.IsNullOrEmpty(buildingName))
			{
				while (StateManager.Display.CurrentConversationController != null ||
				       StateManager.Display.CurrentDialog != null)
				{
					yield return new WaitForSeconds(0.5f);
				}
				var insertDict = new Dictionary<string, List<string>>()
				{
					{ "0", new List<string> { Localization.Get(buildingName, "")} }
				};
				StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>()
				{
					{"conversationId", (isNew ? "allow_buildings_talk_new" : "allow_buildings_talk_upgrade")},
					{"defaultInsertStringDictionary", insertDict}
				});
			}
		}

		/// <summary>
		/// Shows the named conversation after the delay, starting at the given step, and keeps it
		/// as CurrentTalkDialog so OnBuildingBought can report to it.
		/// </summary>
		private IEnumerator ShowTutorialTalk(string name, float delay, int step = 0)
		{
		    yield return new WaitForSeconds(delay);

		    CurrentTalkDialog = StateManager.Display.ShowConversation("UIConversations", new Dictionary<string, object>()
		    {
		        {"conversationId", name},
		        {"startId", step}
		    });
		}

		/// <summary>
		/// Like the other side-panel handlers below, it does nothing while a dialog is open. It
		/// reports the click to an active mini tutorial.
		/// </summary>
		public void OnPresentsClick(GameObject go)
		{
			if (StateManager.Display.CurrentDialog == null)
			{
				StateManager.Display.ShowDialog("UIPresents");

				if (MiniTutorialManager.HasActiveTutorial())
					MiniTutorialManager.ActionMade("presents_clicked");
			}
		}

		public void OnAchievementClick(GameObject go)
		{
			if (StateManager.Display.CurrentDialog == null)
			{
				StateManager.Display.ShowDialog("UIAchievementsView");

				if(MiniTutorialManager.HasActiveTutorial())
					MiniTutorialManager.ActionMade("achievements_clicked");
			}
		}

		public void OnRatingClick(GameObject go)
		{
			if (StateManager.Display.CurrentDialog == null)
			{
				StateManager.Display.ShowDialog("UIRatingView");

				if (MiniTutorialManager.HasActiveTutorial())
					MiniTutorialManager.ActionMade("rating_clicked");
			}
		}

		public void OnReplayClick(GameObject go)
		{
			if (StateManager.Display.CurrentDialog == null)
			{
				StateManager.Display.ShowDialog("UIOfflineLogView");

				if (MiniTutorialManager.HasActiveTutorial())
					MiniTutorialManager.ActionMade("replays_clicked");
			}
		}

		/// <summary>
		/// Despite the name, it is subscribed to the shop's category change. It keeps the latest
		/// category.
		/// </summary>
		private void OnShopClosed(string category)
		{
			_lastOpenShopCategory = category;
		}

		/// <summary>
		/// Pending building placements are applied first. During a tutorial the click only
		/// satisfies the "pvp_button_clicked" condition. Otherwise it asks the friend button to
		/// open the tavern and, when that happens, hides the battle selection.
		/// </summary>
		private void OnPvpClick(GameObject go)
		{
		    UiBuilderView.ApplyNewBuildingsPlaces();
			if (MiniTutorialManager.HasActiveTutorial())
			{
				MiniTutorialManager.ActionMade("pvp_button_clicked");
			}

			if (StateManager.TutorialDirector.IsEnabled)
				StateManager.TutorialDirector.SkipCondition("pvp_button_clicked");
		    else
		    {
				var uiGetFriendButtonView = go.GetComponent<UiGetFriendButtonView>();
				uiGetFriendButtonView.OnShowTavern += OnTavernShowed;
				go.GetComponent<UiGetFriendButtonView>().OnButtonClick();
			}
		}

		private void OnTavernShowed()
		{
			var isBattleSelectionActive = StateManager.Views.CommonSettings["UiBattleSelection"].IsActive;

			if (isBattleSelectionActive)
			{
				BattleSelection.Hide(true);
			}
		}

		/// <summary>
		/// Outside tutorials it opens the map screen only if the first PvE battle is unlocked, and
		/// otherwise shows the locked dialog.
		/// </summary>
		public void OnMapClick(GameObject go)
		{
		    UiBuilderView.ApplyNewBuildingsPlaces();
            if (StateManager.TutorialDirector.IsEnabled)
				StateManager.TutorialDirector.SkipCondition("map_button_clicked");
			else
			{
				if (StateManager.Player.PveMaps["0"].Zones["0"].Battles["0"].Requirement.Check())
				{
					StateManager.Display.ShowScreen("UIMapScreenView");
				}
				else
				{
					StateManager.Display.ShowDialog("UIPveLockedView");
				}
			}
		}

		/// <summary>
		/// Blocked while a conversation is on screen. It opens the offer's own dialog prefab with
		/// the transaction id.
		/// </summary>
		private void OnStarterPackClick(GameObject go)
		{
			if (_currentSaleView == null) return;

			if (StateManager.Display.CurrentConversationController == null)
			{
				StateManager.Display.ShowDialog(_currentSaleView.Offer.OfferDialogPrefab, 
					new Dictionary<string, object>
				{
					{"transactionView", _currentSaleView.Id}
				});
			}
		}

		/// <summary>
		/// Same dialog as the starter-pack click but without the conversation check. It returns the
		/// dialog controller, or null when no offer is current.
		/// </summary>
		public UiDialogController ShowOfferClick()
		{
			if (_currentSaleView == null) return null;
			
			return StateManager.Display.ShowDialog(_currentSaleView.Offer.OfferDialogPrefab,
				new Dictionary<string, object>
				{
					{"transactionView", _currentSaleView.Id}
				});
		}

		/// <summary>
		/// Acts only when no dialog is open and nothing is being dragged, meaning DragObjectPlace
		/// has no children. A tutorial consumes the click; otherwise it toggles the shop.
		/// </summary>
		public void OnBuildClick(GameObject go)
		{
			if (StateManager.Display.CurrentDialog == null &&
				UiBuilderView.DragObjectPlace.transform.childCount == 0)
			{
				if (StateManager.TutorialDirector.IsEnabled)
					StateManager.TutorialDirector.SkipCondition("build_button_clicked");
				else if (!Shop.IsShow)
				{
					Shop.Show(true);
				}
				else
				{
					Shop.CloseShop();
				}
			}
		}

		/// <summary>
		/// Does nothing if the shop is already showing. Parameters are forwarded to ShowWithParams
		/// when given.
		/// </summary>
		public void ShowShop(Dictionary<string, object> paramDict = null)
		{
			if (Shop.IsShow == false)
			{
				if(paramDict != null)
					Shop.ShowWithParams(paramDict);
				else
					Shop.Show(true);
			}
		}

		/// <summary>
		/// Enters inventory mode only when no inventory view exists and nothing is being dragged.
		/// It applies pending placements, opens the inventory with this screen and the builder,
		/// fades battle buttons out and inventory buttons in, and switches the builder mode.
		/// </summary>
		public void OnInventoryClick(GameObject go)
		{
			if (StateManager.Display.CurrentInventoryView == null &&
				UiBuilderView.DragObjectPlace.transform.childCount == 0)
			{
				UiBuilderView.ApplyNewBuildingsPlaces();
				InventoryView = StateManager.Display.ShowInventory("UIInventoryView", new Dictionary<string, object>()
			    {
			        {"builderView", UiBuilderView},
			        {"mainScreenView", this}
			    });

			    TogglePveAndPvPButtonsAlpha(false);
			    UiBuilderView.SwitchToInventoryMode();
			    if (MiniTutorialManager.HasActiveTutorial())
			    {
			        MiniTutorialManager.ActionMade("inventory_clicked");
			    }
			}
		}

		/// <summary>
		/// Blue marks erase mode on and Yellow marks it off.
		/// </summary>
		public void OnInventoryEraseClicked(GameObject go)
		{
			InventoryEraseMode = !InventoryEraseMode;
			_eraseButtonController.ChangeState(!InventoryEraseMode ? ButtonColor.Yellow : ButtonColor.Blue);
		}

		/// <summary>
		/// Buildings under construction are checked first. Then the builder tries to apply the
		/// changes. Either failure shows a confirmation whose OnConfirmed runs
		/// PlaceAllNeededBuildingsOnMap, which acts only when it receives true. A successful apply
		/// refreshes the build count, hides the inventory and restores the buttons.
		/// </summary>
		public void OnInventorySaveClicked(GameObject go)
		{
			if (InventoryView!=null)
			{
				if (!UiBuilderView.CheckUnderConstructionBuildings())
				{
					var confirm = StateManager.Display.ShowDialog("UIConfirmView",
						new Dictionary<string, object>()
						{
							{"title", "ui-warning"},
							{"text", "ui-remove_constructions_from_inventory"},
							{"noButtonText", "ui-continue"},
							{"yesButtonText", "ui-help_me_in_inventory"},
							{"noButtonColor", ButtonColor.Yellow}
						}) as UiConfirmView;
					confirm.OnConfirmed += PlaceAllNeededBuildingsOnMap;
				}
				else if (UiBuilderView.ApplyInventoryChanges())
				{
					_buildButton.SetAmountAllowBuildings();
					InventoryView.Hide();
					TogglePveAndPvPButtonsAlpha(true);
				}
				else
				{
					var confirm = StateManager.Display.ShowDialog("UIConfirmView",
					new Dictionary<string, object>()
					{
						{"title", "ui-warning"},
						{"text", "ui-need_to_place_all_econ"},
						{"noButtonText", "ui-continue"},
						{"yesButtonText", "ui-help_me_in_inventory"},
						{"noButtonColor", ButtonColor.Yellow}
					}) as UiConfirmView;
				confirm.OnConfirmed += PlaceAllNeededBuildingsOnMap;
				}
			}
		}

		/// <summary>
		/// Ignored outside inventory mode; otherwise it clears the inventory's map.
		/// </summary>
		public void OnInventoryDeleteClicked(GameObject go)
		{
			if (InventoryView == null)
			{
				return;
			}
			ClearMap(true);
		}

		private void ClearMap(bool clear)
		{
			if (clear)
			{
				InventoryView.ClearMap();
			}
		}

	    private void PlaceAllNeededBuildingsOnMap(bool needToPlace)
	    {
		    if (needToPlace)
		    {
			    InventoryView.PlaceAllEconomicsOnMap();
			    InventoryView.PlaceUnderConstructionBuildingOnMap();
		    }
	    }

		/// <summary>
		/// With unsaved changes it asks first; CloseInventory acts only on a true answer. Without
		/// changes it closes straight away.
		/// </summary>
		public void OnInventoryExitClicked()
		{
			if (InventoryView == null)
			{
				return;
			}

			if (InventoryView.IsSomethingChanged())
			{
				var dialog = StateManager.Display.ShowDialog("UIConfirmView",
					new Dictionary<string, object>()
					{
						{"title", "ui-quit_question"},
						{"text", "ui-question_quit_builder_mode"},
					}) as UiConfirmView;

				dialog.OnConfirmed += CloseInventory;
			}
			else
			{
				CloseInventory(true);
			}
		}

		public void OnInventoryExitPressed(GameObject go)
		{
			OnInventoryExitClicked();
		}

		/// <summary>
		/// Reverts unsaved inventory changes before hiding. Clearing InventoryView afterwards turns
		/// later save, delete and exit presses into no-ops.
		/// </summary>
		private void CloseInventory(bool close)
		{
			if (close)
			{
				UiBuilderView.RevertInventoryChanges();
				InventoryView.Hide();
				_buildButton.SetAmountAllowBuildings();
				TogglePveAndPvPButtonsAlpha(true);
				UiBuilderView.SwitchToBuilderMode();
				InventoryView = null;
			}
		}

		/// <summary>
		/// Battle buttons and inventory buttons always fade in opposite directions. BattleButton is
		/// included only in the battle-selection layout.
		/// </summary>
		public void TogglePveAndPvPButtonsAlpha(bool enable)
		{
			ToggleButtonAlpha(MapButton, enable);
			ToggleButtonAlpha(PvpButton, enable);
			if (StateManager.Views.CommonSettings["UiBattleSelection"].IsActive)
				ToggleButtonAlpha(BattleButton, enable);
			ToggleButtonAlpha(_buildButton.gameObject, enable);
			ToggleButtonAlpha(_inventoryDeleteButton.gameObject, !enable);
			ToggleButtonAlpha(_eraseButtonController.gameObject, !enable);
			ToggleButtonAlpha(_inventoryExitButton.gameObject, !enable);
			ToggleButtonAlpha(_inventorySaveButton.gameObject, !enable);
		}

		/// <summary>
		/// Fades to fully opaque or fully transparent over 0.6 seconds without changing active
		/// state.
		/// </summary>
		private void ToggleButtonAlpha(GameObject buttonGO, bool enable)
		{
			TweenAlpha.Begin(buttonGO, 0.6f, enable ? 1 : 0);
		}

		/// <summary>
		/// Uses ScenarioPlayer, which exists only after the builder has loaded.
		/// </summary>
		public void InitScenario(string scenarioId)
		{
		    ScenarioPlayer.Init(StateManager, "main_screen", scenarioId);
		    LinkButtonsToScenario(ScenarioPlayer);
		}

		/// <summary>
		/// Also listens for building purchases so the talk can check "building_bought_" conditions.
		/// OnDestroyed detaches this only when CurrentTalkDialog is set.
		/// </summary>
		public void ShowTalkDialog(string dialogId)
		{
			CurrentTalkDialog = StateManager.Display.ShowConversation("UIConversations",
				new Dictionary<string, object>()
				{
					{"conversationId", dialogId}
				});
			UiBuilderView.BuilderMap.Event.Attach(UiBuilderView.BuilderMap.Buildings.BuildingTemplateEvent.bought, OnBuildingBought, "*UiMainScreenView -> ShowTalkDialog");
		}

	    /// <summary>
	    /// The string ids are the names scenarios use to reach these objects. The starter pack and
	    /// energy entries are linked only when those objects exist.
	    /// </summary>
	    private void LinkButtonsToScenario(UiScenarioPlayer player)
		{
			player.LinkButton("build_button", _buildButton.gameObject);
			player.LinkButton("pve_button", MapButton);
			player.LinkButton("pvp_button", PvpButton);
			if (StateManager.Views.CommonSettings["UiBattleSelection"].IsActive)
				player.LinkButton("battle_button", BattleButton);
			player.LinkButton("inventory_button", InventoryButton);
			player.LinkButton("offline_log_button", _replaysButton);
			player.LinkButton("rating_button", _ratingButton);
			player.LinkButton("achievements_button", _achievementsButton);
			player.LinkButton("presents_button", _presentsButton);
			player.LinkButton("side_panel", SidePanelGrid.gameObject);
			player.LinkButton("shield", ShieldView);
			player.LinkButton("level", _levelView);
			player.LinkButton("crystals", CrystalsView);
			player.LinkButton("gold", GoldView);
			player.LinkButton("food", FoodView);
			player.LinkButton("building_defence_limit", _defLimitView);
			
			if (StarterPackButton != null)
				player.LinkButton("starter_pack_button", StarterPackButton);
		    if (!StateManager.Player.Versions.Check("pvp_start_e"))
		        player.LinkButton("pve_energy", PveEnergyView);
		    player.LinkButton("right_resources_grid", RightSideResourcesGrid.gameObject);
		    player.LinkButton("left_resources_grid", LeftSideResourcesGrid.gameObject);
		}
		
		/// <summary>
		/// Reports "building_bought_" plus the template id, for example "building_bought_townhall",
		/// to the current talk.
		/// </summary>
		private void OnBuildingBought(CoreParams cp, IModelParams param)
		{
			var buildingParams = param as BuildingTemplateParams;
			var templateParams = buildingParams.Template;

			if (CurrentTalkDialog != null)
				CurrentTalkDialog.CheckPassCondition("building_bought_" + templateParams.Id);
		}

		/// <summary>
		/// Plays the "map" music. Players with "pvp_start_b" or "pvp_start_e" get the pirate intro,
		/// and everyone else, including "pvp_start_a", gets the standard one.
		/// </summary>
		public void FirstAppear()
		{
			StateManager.SoundManager.CrossFadePlaySound("map", LoopType.CrossFade, 1);
			if (StateManager.Player.Versions.Check("pvp_start_a"))
			{
				StartCoroutine(FirstAppearCoroutine());
			}
			else if (StateManager.Player.Versions.Check("pvp_start_b") || StateManager.Player.Versions.Check("pvp_start_e"))
			{
				StartCoroutine(FirstAppearCoroutinePirates());
			}
			else
			{
				StartCoroutine(FirstAppearCoroutine());
			}
		}

		/// <summary>
		/// GarbageCleaned unsubscribes itself, so each SetGarbage call yields one "field_cleaned"
		/// check.
		/// </summary>
		public void SetGarbage()
		{
			UiBuilderView.SetGarbage();
			UiBuilderView.GarbageCleaned += GarbageCleaned;
		}

		/// <summary>
		/// Spawns the comet under the background's comet placer, resets its scale and position, and
		/// fires the "Start" animator trigger.
		/// </summary>
		private void SpawnComet()
		{
			GameObject prefab = StateManager.Display.LoadPrefab("intro_comet");
			var comet = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			if (comet != null)
			{
				UiBuilderView.BackgroundController.Comet_Placer.SetActive(true);
				comet.transform.parent = UiBuilderView.BackgroundController.Comet_Placer.transform;
				comet.transform.localScale = Vector3.one;
				comet.transform.localPosition = Vector3.zero;
				var animator = comet.GetComponent<Animator>();
				animator.SetTrigger("Start");
			}
		}

		/// <summary>
		/// Waits for the builder, then runs a timed intro with every delay halved by timeMultipl
		/// 0.5: 0.75 s, camera slide, 1.25 s, comet, 0.75 s, company sign, 3 s, ship, 2.25 s,
		/// citizen click, 1.25 s, atmosphere. That is 9.25 seconds of waits in all. It ends by
		/// satisfying the "main_screen_ready" tutorial condition.
		/// </summary>
		private IEnumerator FirstAppearCoroutine()
		{
			while (!_isInitedBuilder)
			{
				yield return new WaitForEndOfFrame();
			}
			float timeMultipl = 0.5f;

			// The loaded prefab is replaced by its instance on the sign placer, which stays hidden
			// until ShowAndHideNguiObject fades it.
			_companySign = StateManager.Display.LoadPrefab("company_sign");
			_companySign = NGUITools.AddChild(CurrentOrientation.CompanySignPlacer, _companySign);
			_companySign.SetActive(false);

			UiBuilderView.LockClickOnBuildings(true);
			yield return new WaitForSeconds(1.5f*timeMultipl);

			StartCoroutine(CameraSlide());
			yield return new WaitForSeconds(2.5f*timeMultipl);

			SpawnComet();
			yield return new WaitForSeconds(1.5f*timeMultipl);

			StartCoroutine(ShowAndHideNguiObject(_companySign, 0.8f*timeMultipl, 3*timeMultipl, 0.8f*timeMultipl));
			yield return new WaitForSeconds(6f*timeMultipl);

			UiBuilderView.TotemShip.StartShipAnimation();
			yield return new WaitForSeconds(4.5f*timeMultipl);

			UiBuilderView.CityManager.ClickOnRandomCitizen();
			yield return new WaitForSeconds(2.5f*timeMultipl);

			var backgroundName = "city";
			var viewBG = StateManager.Views.BackgroundsView[backgroundName];
			_startedSound = true;
			foreach (string item in viewBG.SoundAtmosphere) {
				StateManager.SoundManager.PlaySoundAtmosphere (item);
			}
			if (StateManager.TutorialDirector.IsEnabled)
				StateManager.TutorialDirector.SkipCondition("main_screen_ready");
		}

		/// <summary>
		/// Moves the game camera down to y 0, raising its speed by 1 each frame up to 280 units per
		/// second. From 1800 it moves slowly at first. The loop ends once y reaches 0 or below,
		/// with no clamp on the final step.
		/// </summary>
		private IEnumerator CameraSlide()
		{
			var currentCamPosition = GameCamera.transform.localPosition;

			_uiCamera.transform.localPosition = Vector3.zero;

			var camSpeed = 0f;
			var camPosY = currentCamPosition.y;

			while (camPosY > 0)
			{
				if (camSpeed < 280)
				{
					camSpeed += 1;
				}
				camPosY -= Time.deltaTime*camSpeed;
				currentCamPosition.y = camPosY;
				GameCamera.transform.localPosition = currentCamPosition;
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Same timeline as FirstAppearCoroutine, except the ship step plays a pirate attack effect
		/// flagged "is_tutorial", the ship's attack animation and its sound.
		/// </summary>
		private IEnumerator FirstAppearCoroutinePirates()
		{
			while (!_isInitedBuilder)
			{
				yield return new WaitForEndOfFrame();
			}
			float timeMultipl = 0.5f;

			_companySign = NGUITools.AddChild(CurrentOrientation.CompanySignPlacer, StateManager.Display.LoadPrefab("company_sign"));
			_companySign.SetActive(false);

			UiBuilderView.LockClickOnBuildings(true);
			yield return new WaitForSeconds(1.5f*timeMultipl);

			StartCoroutine(CameraSlide());
			yield return new WaitForSeconds(2.5f*timeMultipl);

			SpawnComet();
			yield return new WaitForSeconds(1.5f*timeMultipl);

			StartCoroutine(ShowAndHideNguiObject(_companySign, 0.8f*timeMultipl, 3*timeMultipl, 0.8f*timeMultipl));
			yield return new WaitForSeconds(6f*timeMultipl);

			var attackAnimation = StateManager.Display.AddChild(UiBuilderView.gameObject, "fx_ship_pvp_animation").GetComponent<AnimationView>();
			attackAnimation.Init(StateManager, new Dictionary<string, object>()
			{
				{"is_tutorial", true}
			});
			attackAnimation.Play();

			UiBuilderView.TotemShip.StartAttackAnimation();
			UiBuilderView.TotemShip.PlayAttackShipSoundClick();
			yield return new WaitForSeconds(4.5f*timeMultipl);

			UiBuilderView.CityManager.ClickOnRandomCitizen();
			yield return new WaitForSeconds(2.5f*timeMultipl);

			var backgroundName = "city";
			var viewBG = StateManager.Views.BackgroundsView[backgroundName];
			_startedSound = true;
			foreach (string item in viewBG.SoundAtmosphere) {
				StateManager.SoundManager.PlaySoundAtmosphere(item);
			}
			if (StateManager.TutorialDirector.IsEnabled)
				StateManager.TutorialDirector.SkipCondition("main_screen_ready");
		}

		/// <summary>
		/// Same slide as CameraSlide with faster acceleration, 2.5 per frame, and a lower top speed
		/// of 220.
		/// </summary>
		private IEnumerator CameraSlidePirates()
		{
			var currentCamPosition = GameCamera.transform.localPosition;

			_uiCamera.transform.localPosition = Vector3.zero;
		
			var camSpeed = 0f;
			var camPosY = currentCamPosition.y;

			while (camPosY > 0)
			{
				if (camSpeed < 220)
				{
					camSpeed += 2.5f;
				}
				camPosY -= Time.deltaTime*camSpeed;
				currentCamPosition.y = camPosY;
				GameCamera.transform.localPosition = currentCamPosition;
				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Fades the widget in linearly, holds, fades out and deactivates it. With fadeInTime 0.4,
		/// alpha is 0.5 at 0.2 seconds.
		/// </summary>
		private IEnumerator ShowAndHideNguiObject(GameObject go, float fadeInTime, float showTime, float fadeOutTime)
		{
			var widget = go.GetComponent<UIWidget>();
			widget.alpha = 0;
			if(!go.activeSelf)
			{
				go.SetActive(true);
			}
			var currentTime = 0f;
			while (currentTime < fadeInTime)
			{
				widget.alpha = currentTime/fadeInTime;
				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(showTime);

			currentTime = 0f;
			while (currentTime < fadeOutTime)
			{
				widget.alpha = 1 - currentTime/fadeOutTime;
				currentTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			go.SetActive(false);
		}

		/// <summary>
		/// Opens the social invite box only when at least one friend does not use the app and no
		/// dialog is open.
		/// </summary>
		public void ShowSendFriendInvite()
		{
			var socialAuth = StateManager.SocialServices.SocialService;
			var notAvalibleFriendsAmount = 0;
			foreach (var friend in socialAuth.Friends)
			{
				if (!friend.Value.IsAppUser)
				{
					notAvalibleFriendsAmount++;
				}
			}
			if (notAvalibleFriendsAmount > 0 && StateManager.Display.CurrentDialog==null)
			{
				socialAuth.ShowInviteBox();
			}
		}

		private void GarbageCleaned()
		{
			UiBuilderView.GarbageCleaned -= GarbageCleaned;
			if (StateManager.Display.CurrentConversationController != null)
			{
				StateManager.Display.CurrentConversationController.CheckPassCondition("field_cleaned");
			}
		}

		/// <summary>
		/// Each frame, the settings button's active state is made to match the side panel, since
		/// the two live on different placers.
		/// </summary>
		protected override void OnUpdate()
		{
			base.OnUpdate();
			if (_settingsButtonGo != null && SidePanelGo != null)
			{
				if (_settingsButtonGo.activeInHierarchy != SidePanelGo.activeInHierarchy)
				{
					_settingsButtonGo.SetActive(SidePanelGo.activeInHierarchy);
				}
			}
		}

		/// <summary>
		/// Resets the game camera, so it expects Init to have run. The builder view is torn down
		/// only while StateManager and its Display are present, and the purchase listener is
		/// detached under the same condition under which ShowTalkDialog set it.
		/// </summary>
		protected override void OnDestroyed()
		{
			base.OnDestroyed();
			if (_timerOffer != null)
				_timerOffer.Dispose();
			_timerOffer = null;
			TownhallUpgradeDetach();
			
			GameCamera.transform.localPosition = Vector3.zero;
			var camScale = GameCamera.GetComponent<CameraScale>();
			camScale.ResetScale();
			camScale.enabled = false;

			if (ScreenObjects != null)
			{
				foreach (var item in ScreenObjects)
				{
					Destroy(item.Value);
				}
				ScreenObjects.Clear();
				ScreenObjects = null;
			}

			if (Shop != null && Shop.gameObject != null)
			{
				Shop.DoDestroy(true);
			}
			Shop = null;

			if (InventoryView != null)
			{
				InventoryView.DoDestroy(true);
			}
			InventoryView = null;
			if (_newBuildingsTalkCoroutine != null)
				StopCoroutine(_newBuildingsTalkCoroutine);


			BattleSelection = null;
			
			if (StateManager != null && StateManager.Display != null)
			{
				StateManager.Display.DisableBatchBackground(this);
				StateManager.SoundManager.StopSound("builder_island_atmosphere");

				if (StateManager.Display.CurrentConversationController != null)
						StateManager.Display.CurrentConversationController.Hide();

				if (UiBuilderView != null)
				{
					if (CurrentTalkDialog != null)
						UiBuilderView.BuilderMap.Event.Detach(UiBuilderView.BuilderMap.Buildings.BuildingTemplateEvent.bought, OnBuildingBought);
					UiBuilderView.ResetCameras(StateManager);
					UiBuilderView.DoDestroy();
					UiBuilderView = null;
				}
			}
		}
	}
}
