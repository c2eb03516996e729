/*
 * Builds and runs one zone's section of the PvE map. Init wires up the draggable camera and stores
 * the progress state passed in. It then spawns battle markers, chests, flotsam and the player
 * marker along the road spline, and places the camera. OnSectorsPlaced then either animates the
 * player marker from the passed battle to the next one, or goes straight into the after-battle
 * dialog chain. That chain (ShowNextDialog, OpenNextDialog, ShowRateUs, OpenNextLevelDialog) is
 * linked through OnDestroyedDialog events and ends in a flotsam tooltip, while camera x is held
 * within plus or minus _maxCameraOffset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.factories;
using assets.framework.models.requirement;
using Assets.game.views.requirements.requirementStrings;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.game.modelsView.map;
using Assets.game.modelsView.pve_maps.zones;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.framework.models.ratings;
using Assets.game.stateManager.display;
using Assets.game.stateManager;
using Assets.framework.models.pve_maps;
using Assets.game.Components;
using UnityEngine;

namespace Assets.game.views.Map
{
	/// <summary>
	/// Init must run before anything else. Until it does, _dragCamera is null and Update returns
	/// early.
	/// </summary>
	public class MapSector : MonoBehaviour
	{
		public GameObject Road;
		public GameObject PlayerPrefab;
		public GameObject FriendMarkerPrefab;
		public GameObject SectorsRoot;
		public GameObject Levels;
		public GameObject Chests;
		public GameObject NextButtonPlacer;
		public GameObject PrevButtonPlacer;
		public GameObject OnTapWaves;
		public GameObject Drag;
		public GameObject Bounds;

		public float MaxOffset;
		/// <summary>
		/// Maps normalized time 0..1 to the fraction of the spline parameter gap covered in
		/// AnimatePlayerMove. That fraction is multiplied by the gap between the start and end
		/// markers.
		/// </summary>
		public AnimationCurve AnimationCurve;

		/// <summary>
		/// Called by the next and prev buttons with the neighbouring zone id as a string, plus the
		/// flags false and true. If it is null, clicks only animate the button and hide the global
		/// map.
		/// </summary>
		public Action<string, bool, bool> ChangeSectorAction;

		/// <summary>
		/// Lifts the player marker slightly above its road point, both when it is placed at init
		/// and on every animation frame.
		/// </summary>
		private readonly Vector3 UserMarkerOffset = new Vector3(0f, 0.1f, 0f);

		private StateManager _stateManager;
		private PveMap _pveMap;
		private UiPlayerMarkerView _playerMarkerView;
		/// <summary>
		/// Marker views keyed by zone id, then by battle id. InitRoad fills only the current zone's
		/// entry, so CheckId fails for any other zone.
		/// </summary>
		private Dictionary<string, Dictionary<string, UiMapMarkerView>> _battleMarkers = new Dictionary<string, Dictionary<string, UiMapMarkerView>>();

		private Zone _curZone;
		private ZoneView _curZoneView;
		/// <summary>
		/// This is the battle just played, or null when the map opens without one.
		/// OnClearFlotsamAction overwrites it with the last open battle.
		/// </summary>
		private Zone _passedBattleZone;
		private PveBattle _passedPveBattle;
		private Zone _lastOpenBattleZone;
		private PveBattle _lastOpenPveBattle;
		private PveBattle _unlockedPveBattle;

		private UiMapNextButton _nextButton;
		private UiMapNextButton _prevButton;

		private List<UiChestView> _chestViews = new List<UiChestView>();

		private Spline _roadSpline;
		/// <summary>
		/// _isVictory together with _oldScore == 0 marks a first-time win. Only that case moves the
		/// marker and opens the friends, rate-us and next-level dialogs.
		/// </summary>
		private bool _isVictory;

		private GlobalMap _globalMap;
		private Vector3 _boundsSize;
		private float _maxCameraOffset;
		private int _oldScore;
		private UIDraggableCamera _dragCamera;
		private List<FriendRating> _currentBattleFriends;
		/// <summary>
		/// When true, the move animation counts as done, so IsMovePlayer is false and the marker is
		/// placed statically.
		/// </summary>
		private bool _playerMarkerIsMoved;
		private List<UiFlotsamController> _listFlotsam = new List<UiFlotsamController>();
		/// <summary>
		/// Set after the first flotsam tooltip is shown, so each sector instance shows at most one.
		/// </summary>
		private bool _tooltipIsOpened;
		/// <summary>
		/// Set by EnableMapMarkersClick(false). While set, OnClearFlotsamAction does not move the
		/// marker.
		/// </summary>
		private bool _markerIsLocked;

		public void Init (StateManager stateManager, PveMap pveMap, GlobalMap globalMap, Zone curZone,
			Zone passedBattleZone, PveBattle passedPveBattle, Zone unlockedBattleZone, PveBattle unlockedPveBattle,
			Zone lastOpenBattleZone, PveBattle lastOpenPveBattle, bool isVictory, int oldScore, UIDraggableCamera dragCamera, bool playerMarkerIsMoved)
		{
			// The camera is reset to the sector center, and its drag bounds are set to this
			// sector, before any offsets are computed.
			_dragCamera = dragCamera;
			_dragCamera.transform.localPosition = Vector3.zero;
			_dragCamera.rootForBounds = transform;
			Drag.GetComponent<UIDragCamera>().draggableCamera = _dragCamera;

			// _boundsSize has to be read first, because SetMaxOffset derives the camera limit from
			// its width.
			_boundsSize = (Vector3) (Bounds.GetComponent<UIWidget>().localSize);
			SetMaxOffset();
			
			_playerMarkerIsMoved = playerMarkerIsMoved;

			_stateManager = stateManager;
			_pveMap = pveMap;
			_curZone = curZone;
			_passedBattleZone = passedBattleZone;
			_passedPveBattle = passedPveBattle;
			_lastOpenBattleZone = lastOpenBattleZone;
			_lastOpenPveBattle = lastOpenPveBattle;
			_unlockedPveBattle = unlockedPveBattle;
			_roadSpline = Road.GetComponent<Spline>();

			// Flattens every road waypoint to z = 0, so spline points and marker positions lie in
			// one plane. GetComponentsInChildren also returns the Road transform itself.
			Transform[] wayPoints = _roadSpline.GetComponentsInChildren<Transform>();
			foreach (var wayPoint in wayPoints)
			{
				wayPoint.position = new Vector3(wayPoint.position.x, wayPoint.position.y, 0f);
			}
			
			_isVictory = isVictory;
			_globalMap = globalMap;
			_oldScore = oldScore;

			// Zone views are always read from the map entry keyed "0".
			_curZoneView = _stateManager.Views.PveMapsView["0"].Match3Zones[_curZone.Id];
			_currentBattleFriends = GetFriends();

			// Order matters here. InitRoad fills _battleMarkers, and the placement below and
			// MovePlayer both read it through TryGetBattleMarkerPosition.
			InitButtons();
			InitRoad();
			InitAnimationObjects();

			GameObject playerMarkerView = NGUITools.AddChild(SectorsRoot, PlayerPrefab);
			_playerMarkerView = playerMarkerView.GetComponent<UiPlayerMarkerView>();
			_playerMarkerView.Init(_stateManager, 90, 90);
			// The player marker shows only in the zone of the last open battle. MovePlayer
			// activates it whenever a move is animated.
			_playerMarkerView.gameObject.SetActive(_lastOpenBattleZone == _curZone);
			Vector3 position;
			// When no move will be animated, the marker and camera are placed here. Otherwise
			// AnimatePlayerMove places both.
			if (!IsMovePlayer())
			{
				// If the marker is missing, position stays Vector3.zero and the road point nearest
				// the origin is used.
				TryGetBattleMarkerPosition(_lastOpenBattleZone, _lastOpenPveBattle, out position);
				float closestPoint = _roadSpline.GetClosestPointParam(position, 5, 0, 1, 0.01f);
				_playerMarkerView.transform.position = _roadSpline.GetPositionOnSpline(closestPoint) + UserMarkerOffset;

				// Centers on the player marker in its own zone in three cases: nothing was passed,
				// the passed battle was the last active one of its zone, or it lay in a different
				// zone from the last open battle.
				if (_lastOpenBattleZone == _curZone 
					&& (_passedBattleZone == null && _passedPveBattle == null 
						|| (_passedBattleZone != null && _passedPveBattle.Id == GetLastBattleOnZone(_passedBattleZone.Id))
						|| (_passedBattleZone != null && _passedBattleZone.Id != _lastOpenBattleZone.Id)))
				{
					ScrollByObject(_playerMarkerView.gameObject.transform.localPosition.x);
				}
				else if (_passedBattleZone != null && _passedPveBattle != null && _passedBattleZone.Id == _curZone.Id)
				{
					TryGetBattleMarkerPosition(_passedBattleZone, _passedPveBattle, out position);
					closestPoint = _roadSpline.GetClosestPointParam(position, 5, 0, 1, 0.01f);
				
					var tmpGO = new GameObject();
					tmpGO.transform.parent = SectorsRoot.transform;
					tmpGO.transform.position = _roadSpline.GetPositionOnSpline(closestPoint);
				
					ScrollByObject(tmpGO.transform.localPosition.x);
				}
				else
				{
					// Fallback: the marker goes to the road's end (parameter 1) and the camera
					// scrolls there. The marker may still be inactive here.
					_playerMarkerView.transform.position = _roadSpline.GetPositionOnSpline(1);
					ScrollByObject(_playerMarkerView.transform.localPosition.x);
				}
			}
			
			// Called directly, so the marker move or the dialog chain starts right after setup.
			OnSectorsPlaced();
			
			gameObject.AddComponent<WaterWave>();

			// The tutorial cage is removed unless the tutorial is running and citizens are not yet
			// freed.
			if (!_stateManager.TutorialDirector.IsEnabled || _stateManager.TutorialDirector.CitizensFree)
			{
				FreeCitizens();
			}

			// Recomputes the camera limit when the orientation changes. OnDestroy removes this
			// handler.
			ScreenInfo.OnOrientationChange += OnResolutionChange;
		}
		
		private void OnResolutionChange()
		{
			SetMaxOffset();
		}

		private void SetMaxOffset()
		{
			Vector2 pixelScreenSizes = ScreenInfo.GetPixelScreenSizes();
			// Camera may move half of the surplus width each way. Example: bounds 2048 wide on a
			// 1136 pixel screen gives a limit of 456. If the screen is wider than the bounds the
			// limit is zero and the camera stays centered.
			_maxCameraOffset = Mathf.Max(0f, (_boundsSize.x - pixelScreenSizes.x) / 2);
		}

		/// <summary>
		/// Returns friends who have a rating entry for the passed battle and whose last battle
		/// matches it. The list is empty when nothing was passed.
		/// </summary>
		private List<FriendRating> GetFriends()
		{
			if (_pveMap == null || _passedBattleZone == null || _passedPveBattle == null)
			{
				return new List<FriendRating>();
			}

			List<FriendRating> friensOnLevel = new List<FriendRating>();

			// Each level of the nested rating dictionary is checked before indexing. A missing
			// map, zone or battle therefore leaves an empty list.
			if (_stateManager.Ratings.FriendsPveRatings.ContainsKey(_pveMap.Id)
				&& _stateManager.Ratings.FriendsPveRatings[_pveMap.Id].ContainsKey(_passedBattleZone.Id)
				&& _stateManager.Ratings.FriendsPveRatings[_pveMap.Id][_passedBattleZone.Id].ContainsKey(_passedPveBattle.Id))
			{
				friensOnLevel = _stateManager.Ratings.FriendsPveRatings[_pveMap.Id][_passedBattleZone.Id][_passedPveBattle.Id];
			}

			List<FriendRating> currentBattleFriends = new List<FriendRating>();

			foreach (var friendRating in friensOnLevel)
			{
				string zoneId = "-1", battleId = "-1", episdeId = "-1";
				// The ids written back are compared in the order battleId to the passed zone id,
				// and episdeId to the passed battle id.
				_stateManager.Ratings.GetFriendsLastBattle(friendRating.UserId, ref zoneId,
					ref battleId, ref episdeId);

				if (battleId == _passedBattleZone.Id && episdeId == _passedPveBattle.Id)
				{
					currentBattleFriends.Add(friendRating);
				}
			}

			return currentBattleFriends;
		}

		/// <summary>
		/// Both buttons come from the same prefab name. They differ only in the "next" or "prev"
		/// string given to Init.
		/// </summary>
		private void InitButtons ()
		{
			string nextButtonGUIName = _stateManager.Views.PveMapsView["0"].NextButton;

			if (NextButtonPlacer != null)
			{
				NextButtonPlacer.transform.rotation = Quaternion.identity;
				GameObject nextButton = _stateManager.Display.AddChild(NextButtonPlacer, nextButtonGUIName);
				_nextButton = nextButton.GetComponent<UiMapNextButton>();
				_nextButton.Init(_stateManager, "next");
				UIEventListener.Get(_nextButton.gameObject).onClickCustom += NextSectorClick;
				if (_nextButton != null)
				{
					// The next button is enabled only when the current zone's numeric id is below
					// the last open zone's. For example, zone "1" with last open zone "3" enables
					// it.
					_nextButton.SetButtonActive((int.Parse(_curZone.Id) < int.Parse(_lastOpenBattleZone.Id)));
				}
			}

			if (PrevButtonPlacer != null)
			{
				PrevButtonPlacer.transform.rotation = Quaternion.identity;
				GameObject prevButton = _stateManager.Display.AddChild(PrevButtonPlacer, nextButtonGUIName);
				_prevButton = prevButton.GetComponent<UiMapNextButton>();
				_prevButton.Init(_stateManager, "prev");
				UIEventListener.Get(_prevButton.gameObject).onClickCustom += PrevSectorClick;
			}
		}

		private void InitAnimationObjects()
		{
			// Finds only active MapObjects, since includeInactive is not passed.
			MapObject[] mapObjects = gameObject.GetComponentsInChildren<MapObject>();
			foreach (var mapObject in mapObjects)
			{
				mapObject.Init(_stateManager);
			}
		}

		private void InitRoad()
		{
			// Markers are matched to battles by each UiBattleMarker placeholder's GameObject name.
			// A placeholder gets no marker if no battle has that id or if the battle's view is
			// inactive.
			UiBattleMarker[] battleMarkers = Levels.transform.GetComponentsInChildren<UiBattleMarker>();

			// Dictionary.Add throws on a duplicate key, so InitRoad can run only once per
			// instance.
			_battleMarkers.Add(_curZone.Id, new Dictionary<string, UiMapMarkerView>());

			foreach (var battleMarker in battleMarkers)
			{
				if (!_curZone.Battles.Exist(battleMarker.name))
				{
					continue;
				}
				
				PveBattle pveBattle = _curZone.Battles[battleMarker.name];
				BattleView battleView = _curZoneView.BattlesView[battleMarker.name];

				if (!battleView.Active)
				{
					continue;
				}

				GameObject mapMarkerPrefab = _stateManager.Display.LoadPrefab(battleView.MapMarker);
				GameObject markerGameObject = UnityEngine.Object.Instantiate(mapMarkerPrefab);
				// Assigning a parent keeps world scale, so the prefab's local scale is copied back
				// afterwards.
				markerGameObject.transform.parent = battleMarker.transform;
				markerGameObject.transform.position = battleMarker.transform.position;
				if (mapMarkerPrefab != null)
				{
					markerGameObject.transform.localScale = mapMarkerPrefab.transform.localScale;
				}
				markerGameObject.name = "MapMarker_" + pveBattle.Id;
				UiMapMarkerView markerView = markerGameObject.GetComponent<UiMapMarkerView>();
				markerView.SectorBounds = Bounds;
				// Each marker receives the full progress context and picks its own visual state
				// from it.
				markerView.Init(_stateManager, _globalMap, _roadSpline, _pveMap, _curZone, pveBattle, battleView, _passedPveBattle, _lastOpenBattleZone, _lastOpenPveBattle, _unlockedPveBattle, _playerMarkerIsMoved);
				_battleMarkers[_curZone.Id].Add(pveBattle.Id, markerView);
			}

			// Triggers an attention animation on battle "0" of zone "0" while it has no score and
			// the player is outside version group pve_start_a. This expects battle "0" to have
			// received a marker above.
			if (_curZone.Id == "0"
				&& !_stateManager.Player.Versions.Check("pve_start_a")
				&& _curZone.Battles["0"].Score == 0)
			{
				_battleMarkers[_curZone.Id]["0"].GetComponent<Animator>().SetTrigger("Attention");
			}

			if (Chests != null)
			{
				UiChestMarker[] chestMarkes = Chests.transform.GetComponentsInChildren<UiChestMarker>();

				// Every chest view is scanned for every placeholder. A chest spawns when its
				// requirement passes, its zone and MarkerId match this zone and placeholder name,
				// and its action's price check passes.
				foreach (var chestMarker in chestMarkes)
				{
					foreach (var mapChestView in _stateManager.Views.ChestsView)
					{
						if (!mapChestView.Value.Requirement.Check())
						{
							continue;
						}

						if (mapChestView.Value.ZoneId == _curZone.Id && mapChestView.Value.MarkerId == chestMarker.name)
						{
							Assets.framework.models.actions.Action chest = _stateManager.Player.Actions[mapChestView.Value.ActionId];
							
							if (!chest.Price.Check())
							{
								continue;
							}
							
							GameObject chestPrefab = _stateManager.Display.LoadPrefab(mapChestView.Value.PrefabName);
							GameObject chestMarkerGameObject = UnityEngine.Object.Instantiate(chestPrefab);
							chestMarkerGameObject.transform.parent = chestMarker.transform;
							chestMarkerGameObject.transform.position = chestMarker.transform.position;
							if (chestPrefab != null)
							{
								chestMarkerGameObject.transform.localScale = chestPrefab.transform.localScale;
							}
							chestMarkerGameObject.name = "Chest_" + mapChestView.Key;
							UiChestView chestView = chestMarkerGameObject.GetComponent<UiChestView>();
							_chestViews.Add(chestView);
							chestView.Init(_stateManager, chest, mapChestView.Value);

							// Lets drags that start on the chest still scroll the map.
							chestMarkerGameObject.AddComponent<UIDragScrollView>();
						}
					}
				}
			}
			
			InitFlotsam();
		}

		/// <summary>
		/// Toggles the first BoxCollider under each current-zone marker, and records the lock for
		/// OnClearFlotsamAction.
		/// </summary>
		public void EnableMapMarkersClick(bool enable)
		{
			_markerIsLocked = !enable;
			foreach (var battleMarker in _battleMarkers[_curZone.Id].Values)
			{
				BoxCollider collider = battleMarker.gameObject.GetComponentInChildren<BoxCollider>();
				collider.enabled = enable;
			}
		}
		
		/// <summary>
		/// Turns map dragging on or off through the drag area's collider.
		/// </summary>
		public void EnableMapCollder(bool enable)
		{
			BoxCollider dragCollider = Drag.GetComponent<BoxCollider>();
			dragCollider.enabled = enable;
		}

		/// <summary>
		/// Coroutine that steps the camera right by 10 units per frame until it reaches the limit.
		/// After a one-second wait it reports "map_scrolled" to the current conversation.
		/// </summary>
		public IEnumerator ScrollMapRight()
		{
			while (_dragCamera.gameObject.transform.localPosition.x < _maxCameraOffset)
			{
				_dragCamera.gameObject.transform.localPosition += new Vector3(10f, _dragCamera.gameObject.transform.localPosition.y);
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(1f);
			_stateManager.Display.CurrentConversationController.CheckPassCondition("map_scrolled");
		}
		
		/// <summary>
		/// Steps left by 15 units per frame to the negative limit, then reports "map_scrolled"
		/// straight away. It also re-enables dragging and shows the crystal buy button when the map
		/// screen is current.
		/// </summary>
		public IEnumerator ScrollMapLeft()
		{
			while (_dragCamera.gameObject.transform.localPosition.x > -_maxCameraOffset)
			{
				_dragCamera.gameObject.transform.localPosition -= new Vector3(15f, _dragCamera.gameObject.transform.localPosition.y);
				yield return new WaitForEndOfFrame();
			}
			
			_stateManager.Display.CurrentConversationController.CheckPassCondition("map_scrolled");
			
			EnableMapCollder(true);
			UiMapScreenView mapScreen = _stateManager.Display.CurrentScreen as UiMapScreenView;
			if (mapScreen != null)
			{
				mapScreen.Crystals.BuyButton.SetActive(true);
			}
		}

		private void FreeCitizens()
		{
			// Hides any MapObject named exactly Tutorial_Cage.
			MapObject[] mapObjects = gameObject.GetComponentsInChildren<MapObject>();
			foreach (var mapObject in mapObjects)
			{
				if(mapObject.name == "Tutorial_Cage")
				{
					mapObject.gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Starts either the marker move or the dialog chain for the passed battle.
		/// </summary>
		public void OnSectorsPlaced()
		{
			MovePlayer(_passedBattleZone, _passedPveBattle);
		}

		/// <summary>
		/// Entry to the post-battle dialog chain. It is reached from MovePlayer when no move
		/// applies, or at the end of AnimatePlayerMove. If a dialog is already open, it only
		/// schedules the flotsam tooltip.
		/// </summary>
		private void ShowNextDialog()
		{
			if(_stateManager.Display.CurrentDialog != null)
			{
				ShowFlotsamTooltip();
				return;
			}

			// For some version groups, the first win of certain battles ends the chain here, with
			// no dialog and no tooltip.
			if (_isVictory && _oldScore == 0
				&& _passedPveBattle != null)
			{
				if ((_stateManager.Player.Versions.Check("pvp_start_a") ||
						_stateManager.Player.Versions.Check("pvp_start_b") ||
						_stateManager.Player.Versions.Check("pvp_start_e"))
						&& _passedBattleZone.Id == "0" && _passedPveBattle.Id == "5")
				{
					return;
				}

				if (_stateManager.Player.Versions.Check("pvp_start_c") &&
						_passedBattleZone.Id == "2" && _passedPveBattle.Id == "3")
				{
					return;
				}
			}

			// A first win whose move is not marked done shows the friends dialog when friends are
			// on this battle. Closing that dialog leads to OpenNextDialog in this zone, or to
			// RateUs otherwise.
			if (_isVictory && _oldScore == 0
				&& _passedPveBattle != null
				&& !_playerMarkerIsMoved)
			{
				if (_currentBattleFriends.Count > 0)
				{
					var friendsUpDialogData = new Dictionary<string, object>
					{
						{"lastFriendId", _currentBattleFriends[0].UserId},
						{"lastFriendsAmount", _currentBattleFriends.Count - 1},
						{"battleId", _passedPveBattle.Id},
						{"pveMap", _pveMap},
						{"zone", _curZone},
						{"battle", _passedPveBattle},
						{"dialogType", "on_battle"}
					};
					UiDialogController dialog = _stateManager.Display.ShowDialog("UIUpRating", friendsUpDialogData);
					if (_passedBattleZone == _curZone)
					{
						dialog.OnDestroyedDialog += OpenNextDialog;
					}
					else
					{
						dialog.OnDestroyedDialog += RateUs;
					}
				}
				else
				{
					// Without friends, the chain continues only when the passed battle is in this
					// zone. Otherwise nothing more follows.
					if (_passedBattleZone == _curZone)
					{
						OpenNextDialog();
					}
				}
			}
			else
			{
				// Every other case goes to ShowRateUs, which falls back to the tooltip itself.
				ShowRateUs();
			}
		}

		/// <summary>
		/// Always starts the tooltip coroutine. On a first win it opens the dialog for the battle
		/// whose id is the passed id plus one (for example "4" gives "5"). It uses the special
		/// variant when that battle's view has battle actions, and stops if the next battle's
		/// requirement fails.
		/// </summary>
		private void OpenNextLevelDialog()
		{
			StartCoroutine(ShowFlotsamTooltipCoroutine());
			if (_isVictory && _oldScore == 0)
			{
				string nextBattleId = (int.Parse(_passedPveBattle.Id) + 1).ToString();
				PveBattle nextBattle = _curZone.Battles[nextBattleId];

				if (!nextBattle.Requirement.Check())
				{
					return;
				}

				BattleView nextBattleView = _stateManager.Views.PveMapsView["0"].Match3Zones[_curZone.Id].BattlesView[nextBattleId];
				string levelDialogName = nextBattleView.BattleActions.Count != 0 ? "UILevelDialogSpecial" : "UILevelDialog";
				_stateManager.Display.ShowDialog(levelDialogName,
					new Dictionary<string, object>
					{
						{"battle", nextBattle},
						{"zone", _curZone},
						{"pveMap", _pveMap},
						{"battleView", nextBattleView}
                    });
			}
		}

		/// <summary>
		/// After the zone's last active battle, only the tooltip follows. Otherwise the next-level
		/// dialog opens when the rate-us dialog closes, or at once if none was shown.
		/// </summary>
		private void OpenNextDialog()
		{
			if (_passedPveBattle.Id == GetLastBattleOnZone(_passedBattleZone.Id))
			{
				ShowFlotsamTooltip();
				return;
			}

			var rateUsDialog = ShowRateUs();
			if (rateUsDialog != null)
			{
				rateUsDialog.OnDestroyedDialog += OpenNextLevelDialog;
			}
			else
			{
				ShowFlotsamTooltip();
				OpenNextLevelDialog();
			}
		}

		/// <summary>
		/// A void wrapper so ShowRateUs can be subscribed to OnDestroyedDialog.
		/// </summary>
		private void RateUs()
		{
			ShowRateUs();
		}

		/// <summary>
		/// Returns the rate-us dialog, or null after scheduling the tooltip. Stars are counted as
		/// the number of thresholds in Stars that the score reaches. For example, thresholds 100,
		/// 200, 300 with a score of 250 give 2, which is below three, so it stops.
		/// </summary>
		private UiDialogController ShowRateUs()
		{
			if (!_isVictory || _oldScore > 0)
			{
				ShowFlotsamTooltip();
				return null;
			}

			int stars = 0;
			for (int i = 0; i < _passedPveBattle.Stars.Count; i++)
			{
				int starsBattle = _passedPveBattle.Stars[i];
				if (_passedPveBattle.Score >= starsBattle)
				{
					stars++;
				}
			}

			int starsAmountCondition = 3;
			if (stars < starsAmountCondition)
			{
				ShowFlotsamTooltip();
				return null;
			}

			UiDialogController resultDialog = null;

			// Counts battles with a positive score across all zones of map "0". At least 20 of
			// them, plus a passing CheckRateUs, opens the dialog, and closing it shows the
			// tooltip.
			int solvedLevels = 0;
			foreach (var episode in _stateManager.Player.PveMaps["0"].Zones)
			{
				foreach (var battle in episode.Value.Battles)
				{
					if (battle.Value.Score > 0)
					{
						solvedLevels++;
					}
				}
			}

			if (solvedLevels > 19 && _stateManager.Player.Settings.CheckRateUs())
			{
				resultDialog = _stateManager.Display.ShowDialog("UIRateUsView");
				resultDialog.OnDestroyedDialog += ShowFlotsamTooltip;
			}
			else
			{
				ShowFlotsamTooltip();
			}

			return resultDialog;
		}

		/// <summary>
		/// Sets camera x to a SectorsRoot-local x clamped to plus or minus _maxCameraOffset,
		/// keeping y. For example, a limit of 456 and an x of 600 gives 456.
		/// </summary>
		private void ScrollByObject(float position)
		{
			if (position > _maxCameraOffset)
			{
				_dragCamera.gameObject.transform.localPosition = new Vector3(_maxCameraOffset, _dragCamera.gameObject.transform.localPosition.y);
			}
			else if (position < -_maxCameraOffset)
			{
				_dragCamera.gameObject.transform.localPosition = new Vector3(-_maxCameraOffset, _dragCamera.gameObject.transform.localPosition.y);
			}
			else
			{
				_dragCamera.transform.localPosition = new Vector3(position, _dragCamera.transform.localPosition.y);
			}
		}

		/// <summary>
		/// Walks the marker from the passed battle to the battle with id plus one in the same zone.
		/// A non-numeric id parses as 0, giving "1". If the next battle's requirement fails, the
		/// end equals the start, but the animation and dialog chain still run. Passing isPlayer
		/// false stops the camera from following.
		/// </summary>
		public void MovePlayer(Zone passedZone, PveBattle passedBattle, bool isPlayer = true)
		{
			if (IsMovePlayer())
			{
				_playerMarkerView.gameObject.SetActive(true);

				Vector3 position;
				TryGetBattleMarkerPosition(passedZone, passedBattle, out position);
					
				Vector3 nextPosition;
				int id = 0;

				int.TryParse(passedBattle.Id, out id);

				id += 1;

				string idStr = id.ToString();

				if (!_stateManager.Player.PveMaps["0"].Zones[passedZone.Id].Battles[idStr].Requirement.Check())
				{
					nextPosition = position;
				}
				else
				{
					TryGetBattleMarkerPosition(passedZone, passedZone.Battles[idStr], out nextPosition);
				}
				
				StartCoroutine(AnimatePlayerMove(_playerMarkerView.gameObject, position, nextPosition, isPlayer));
			}
			else
			{
				ShowNextDialog();
			}
		}

		/// <summary>
		/// True only for a first win, not yet marked as moved, of a battle other than the last
		/// active one in its zone.
		/// </summary>
		private bool IsMovePlayer()
		{
			return !_playerMarkerIsMoved 
				&& _passedPveBattle != null 
				&& _isVictory 
				&& _oldScore == 0 
				&& _passedPveBattle.Id != GetLastBattleOnZone(_passedBattleZone.Id);
		}

		/// <summary>
		/// Samples the road between the two markers' spline parameters in time steps of 0.008,
		/// giving roughly 125 points, each eased by AnimationCurve. It places the marker at the
		/// first point, waits half a second, moves one point per frame, then calls ShowNextDialog.
		/// </summary>
		private IEnumerator AnimatePlayerMove(GameObject user, Vector3 startPos, Vector3 endPos, bool isPlayer = true)
		{
			Spline spline = Road.GetComponent<Spline>();
			float firstNode = spline.GetClosestPointParam(startPos, 5, 0, 1, 0.01f);
			float secondNode = spline.GetClosestPointParam(endPos, 5, 0, 1, 0.01f);
			
			UiChestView chest = GetCurrentChest();
			
			// Negative when the end lies before the start on the spline, which moves the marker
			// backwards. Zero when start and end coincide.
			float distance = secondNode - firstNode;

			System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();
			
			float time = 0f;
			float dTime = 0.008f;
			
			while (time <= 1f)
			{
				float path = AnimationCurve.Evaluate(time) * distance;
				Vector3 nextPoint = spline.GetPositionOnSpline(firstNode + path) + UserMarkerOffset;
				
				time += dTime;
				points.Add(nextPoint);
			}
				
			user.transform.position = points[0];
			
			if(isPlayer)
			{
				ScrollByObject(user.gameObject.transform.localPosition.x);
			}

			yield return new WaitForSeconds(0.5f);
			
			int i = 0;
			
			foreach (Vector3 point in points)
			{				
				// The chest opens at one third of the points, and i then jumps to Count so this
				// test never matches again. For example, 126 points give a threshold of 42, so it
				// opens on the 43rd frame.
				if (i == points.Count / 3)
				{
					i = points.Count;
					
					if(chest != null)
					{
						chest.OpenChest();
					}
				}

				i++;
				
				user.transform.position = point;

				// The camera follows only in the zone of the last open battle.
				if (isPlayer && _lastOpenBattleZone == _curZone)
				{
					ScrollByObject(user.gameObject.transform.localPosition.x);
				}

				yield return new WaitForEndOfFrame();				
			}

			ShowNextDialog();
		}
		
		/// <summary>
		/// Returns the chest spawned in InitRoad whose zone and battle ids match the passed battle,
		/// or null.
		/// </summary>
		private UiChestView GetCurrentChest()
		{
			if(_passedPveBattle == null)
			{
				return null;
			}
			
			foreach (UiChestView chestView in _chestViews)
			{
				if(chestView.GetZoneId() == _passedBattleZone.Id && chestView.GetBattleId() == _passedPveBattle.Id)
				{
					return chestView;
				}
			}
			
			return null;			
		}

		public bool CheckId(string zoneId, string battleId)
		{
			return _battleMarkers.ContainsKey(zoneId) && _battleMarkers[zoneId].ContainsKey(battleId);
		}

		/// <summary>
		/// Returns a marker's world position, or Vector3.zero with false. Callers in this class use
		/// the position either way.
		/// </summary>
		private bool TryGetBattleMarkerPosition(Zone zone, PveBattle pveBattle, out Vector3 position)
		{
			if (CheckId(zone.Id, pveBattle.Id))
			{
				position = _battleMarkers[zone.Id][pveBattle.Id].gameObject.transform.position;
				return true;
			}
			position = Vector3.zero;
			return false;
		}

		/// <summary>
		/// Returns the highest numeric id among the zone's battles whose view is active, or null
		/// when none is active. int.Parse avoids string order, where "10" would sort before "9".
		/// </summary>
		private string GetLastBattleOnZone(string zoneId)
		{
			string lastBattleId = null;
			List<PveBattle> battles = _stateManager.Player.PveMaps["0"].Zones[zoneId].SortingBattles();
			foreach (var pveBattle in battles)
			{
				BattleView battleView = _stateManager.Views.PveMapsView["0"].Match3Zones[zoneId].BattlesView[pveBattle.Id];
				if (battleView.Active)
				{
					if (lastBattleId == null || int.Parse(pveBattle.Id) > int.Parse(lastBattleId))
					{
						lastBattleId = pveBattle.Id;
					}
				}
			}
			return lastBattleId;
		}

		public void OnSectorClick()
		{
			_globalMap.Hide();
		}

		/// <summary>
		/// Does nothing in the last zone, where the id equals the zone count minus one. Otherwise
		/// it shows the next zone's first-battle requirement text on the button if unmet, or
		/// requests the next sector. Both paths then animate the button and hide the global map.
		/// </summary>
		public void NextSectorClick(GameObject go)
		{
			if (int.Parse(_curZone.Id) == _stateManager.Player.PveMaps["0"].Zones.Count() - 1)
			{
				return;
			}

			var nextZoneFirstBattle = _stateManager.Player.PveMaps["0"].Zones[(int.Parse(_curZone.Id) + 1).ToString()].Battles["0"];

			if (!nextZoneFirstBattle.Requirement.Check())
			{
				var reqView = (RequirementStringView) FactoryManager.Instance.Build<StateManager, IRequirement>(
						typeof (RequirementStringView), nextZoneFirstBattle.Requirement.Id(), _stateManager, nextZoneFirstBattle.Requirement);	

				string reqString = reqView.RequirementRichTextString;
				go.GetComponent<UiMapNextButton>().ShowRequirement(reqString);
			}
			else if (ChangeSectorAction != null)
			{
				ChangeSectorAction((int.Parse(_curZone.Id) + 1).ToString(), false, true);
			}

			go.GetComponent<Animator>().SetTrigger("Clicked");
			_globalMap.Hide();
		}

		/// <summary>
		/// Requests the zone id minus one, for example "2" gives "1", after animating the button
		/// and hiding the global map.
		/// </summary>
		public void PrevSectorClick(GameObject go)
		{
			go.GetComponent<Animator>().SetTrigger("Clicked");
			_globalMap.Hide();
			if (ChangeSectorAction != null)
			{
				ChangeSectorAction((int.Parse(_curZone.Id) - 1).ToString(), false, true);
			}
		}

		/// <summary>
		/// Shows the sprite, then after one frame sets its rotation once, to minus 360 degrees per
		/// second times that frame's delta.
		/// </summary>
		private IEnumerator ShowProgress(SpriteRenderer sprite)
		{
			if (sprite != null)
			{
				sprite.enabled = true;

				Vector3 axis = new Vector3 (0f, 0f, 1f);
				float angle = 0f;

				yield return new WaitForEndOfFrame();
				angle -= Time.deltaTime * 360f;

				if (angle < -360f)
				{
					angle += 360f;
				}

				sprite.transform.localRotation = Quaternion.AngleAxis(angle, axis);
			}
		}

		/// <summary>
		/// Spawns one flotsam per view in this zone whose requirement passes. Each goes at the
		/// view's Position x and y in SectorsRoot-local space and reports its clearing to
		/// OnClearFlotsamAction.
		/// </summary>
		private void InitFlotsam()
		{
			_listFlotsam.Clear();
			foreach (KeyValuePair<string, MapFlotsamView> mapFlotsam in _stateManager.Views.MapFlotsamsView)
			{
				if (mapFlotsam.Value.ZoneId == _curZone.Id)
				{
					if (!mapFlotsam.Value.Requirement.Check())
					{
						continue;
					}

					var flotsamGO = _stateManager.Display.AddChild(SectorsRoot.gameObject, mapFlotsam.Value.Prefab);
					var flotsam = flotsamGO.GetComponent<UiFlotsamController>();
					flotsam.gameObject.transform.localPosition = new Vector3(mapFlotsam.Value.Position[0], mapFlotsam.Value.Position[1]);
					flotsam.Init(_stateManager, mapFlotsam.Value);
					flotsam.OnClearFlotsamAction += OnClearFlotsamAction;
					_listFlotsam.Add(flotsam);
				}
			}
		}


		private void ShowFlotsamTooltip()
		{
			StartCoroutine(ShowFlotsamTooltipCoroutine());
		}

		/// <summary>
		/// After 0.8 seconds, shows the tooltip of the first flotsam whose requirement passes and
		/// whose AfterBattleId equals the passed battle. This happens only while a move applies and
		/// no tooltip has been shown yet.
		/// </summary>
		private IEnumerator ShowFlotsamTooltipCoroutine()
		{
			yield return new WaitForSeconds(0.8f);

			if (_passedPveBattle == null || _passedBattleZone == null || _tooltipIsOpened)
			{
				yield break;
			}

			if (IsMovePlayer())
			{
				foreach (UiFlotsamController uiFlotsamController in _listFlotsam)
				{
					if (uiFlotsamController.ItemView.Requirement.Check()
						&& uiFlotsamController.ItemView.AfterBattleId == _passedPveBattle.Id)
					{
						uiFlotsamController.ShowTooltip();
						_tooltipIsOpened = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Treats clearing flotsam as a first win of the last open battle. It stops at the zone's
		/// last active battle, when the next battle's requirement fails, or while markers are
		/// locked.
		/// </summary>
		private void OnClearFlotsamAction()
		{
			if (_lastOpenPveBattle.Id == GetLastBattleOnZone(_lastOpenBattleZone.Id))
			{
				return;
			}

			string nextBattleId = (int.Parse(_lastOpenPveBattle.Id) + 1).ToString();
			if (!_lastOpenBattleZone.Battles[nextBattleId].Requirement.Check())
			{
				return;
			}

			if (_markerIsLocked)
			{
				return;
			}

			_passedBattleZone = _lastOpenBattleZone;
			_passedPveBattle = _lastOpenPveBattle;
			_isVictory = true;
			// Clears friends so no friends dialog appears, and resets _oldScore so IsMovePlayer
			// can be true for the rewritten state.
			_currentBattleFriends.Clear();
			_oldScore = 0;

			MovePlayer(_lastOpenBattleZone, _lastOpenPveBattle, false);
			// Marks the old battle unlocked and the next one active, whichever path MovePlayer
			// took.
			_battleMarkers[_lastOpenBattleZone.Id][_lastOpenPveBattle.Id].UpdateView(MarkerState.Unlocked);
			_battleMarkers[_lastOpenBattleZone.Id][nextBattleId].UpdateView(MarkerState.Active);
		}

		/// <summary>
		/// Clamps camera x to plus or minus _maxCameraOffset every frame. This catches drags and
		/// scroll steps that overshoot the limit.
		/// </summary>
		private void Update()
		{
			if (_dragCamera == null)
			{
				return;
			}

			if (_dragCamera.gameObject.transform.localPosition.x > _maxCameraOffset)
			{
				_dragCamera.gameObject.transform.localPosition = new Vector3(_maxCameraOffset, _dragCamera.gameObject.transform.localPosition.y);
			}
			else if (_dragCamera.gameObject.transform.localPosition.x < -_maxCameraOffset)
			{
				_dragCamera.gameObject.transform.localPosition = new Vector3(-_maxCameraOffset, _dragCamera.gameObject.transform.localPosition.y);
			}
		}

		public void DoWave_OnClick()
		{
			// Launches a wave at the last touch position and passes along the drag collider.
			WaterWaveController.LaunchAnimatedWave(transform, _stateManager, UICamera.lastTouchPosition, Drag.GetComponent<BoxCollider>());
		}

		/// <summary>
		/// Drops handlers and marker references. The orientation handler is removed so the static
		/// event no longer calls into this destroyed sector.
		/// </summary>
		private void OnDestroy ()
		{
			if (_stateManager != null && _stateManager.Display != null)
			{
				_stateManager.Display.BundlesLoader.OnFinishedAnimationOutAction -= OnSectorsPlaced;
			}

			ChangeSectorAction = null;

			foreach (var battleMarker in _battleMarkers)
			{
				battleMarker.Value.Clear();
			}
			_battleMarkers.Clear();
			_battleMarkers = null;

			_nextButton = null;
			_prevButton = null;

			if (ScreenInfo.OnOrientationChange != null)
			{
				ScreenInfo.OnOrientationChange -= OnResolutionChange;
			}
		}
	}
}
