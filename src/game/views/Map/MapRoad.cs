/*
 * Loads the sectors of map "0" and keeps the global map in step with them. Init picks the next
 * zone after a won final battle; otherwise it picks the passed zone or the last open one. LoadZone
 * recomputes the last open battle, fades the screen, loads the sector prefab asynchronously and
 * then hands off to LoadZoneCoroutine. That coroutine waits for the fade, updates the global map,
 * creates and initialises the MapSector and fades back in. The sector and the global map both call
 * LoadZone again to switch zones.
 */
using System.Collections;
using Assets.framework.models.pve_maps;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.game.modelsView.pve_maps.zones;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.Map
{
    public class MapRoad : MonoBehaviour 
    {
        public GameObject MapSectorPlacer;

        private StateManager _stateManager;
        private PveMap _pveMap;
        private Zone _passedBattleZone;
        private PveBattle _passedPveBattle;
        private Zone _lastOpenBattleZone;
        private PveBattle _lastOpenPveBattle;
        private Zone _unlockedBattleZone;
        private PveBattle _unlockedPveBattle;
        private bool _isVictory;
        private GameObject _curZoneGo;
        private Zone _curZone;
        private int _oldScore;
        /// <summary>
        /// True from the start of the fade-out until its callback runs; LoadZoneCoroutine waits on
        /// it.
        /// </summary>
        private bool _isFade;
        /// <summary>
        /// True until the prefab callback's coroutine starts; ShowTextLoading shows text only if
        /// this is still set after one second.
        /// </summary>
        private bool _isLoading;
        private bool _isShowText;
        private UIDraggableCamera _dragCamera;
        private bool _lockMapMarkers;
        private bool _lockMapCollider;

        public GlobalMap GlobalMap { get; private set; }
        public MapSector CurrentSector { get; private set; }

        private bool _playerMarkerIsMoved;


        //========================
        // [PUBLIC] INIT METHODS
        //========================

        public void Init(StateManager stateManager, Zone passedBattleZone, PveBattle passedPveBattle, bool isVictory, int oldScore, UIDraggableCamera dragCamera, GlobalMap globalMap, bool lockMapMarkers = false, bool lockMapCollider = false)
        {
            _stateManager = stateManager;
            _pveMap = _stateManager.Player.PveMaps["0"];
            _passedBattleZone = passedBattleZone;
            _passedPveBattle = passedPveBattle;
            _isVictory = isVictory;
            _oldScore = oldScore;
            _dragCamera = dragCamera;
            _lockMapMarkers = lockMapMarkers;
            _lockMapCollider = lockMapCollider;
            this.GlobalMap = globalMap;

            // _passedPveBattle is tested first, so the Id access never runs on null. Example:
            // winning the last battle of zone "3" loads zone "4", unless zone 3 is the map's last
            // zone.
            if (_passedPveBattle != null && passedPveBattle.Id == GetLastBattleOnZone(passedBattleZone.Id) && passedBattleZone != _pveMap.GetLastZone() && isVictory == true)
            {
                var newZoneId = (int.Parse(passedBattleZone.Id) + 1).ToString();
                LoadZone(newZoneId, true);

                return;
            }

            // A null id lets LoadZone choose the passed zone, or else the last open one.
            LoadZone(null, true);
        }

        //=============================
        // [PUBLIC] MAP ROAD METHODS
        //=============================

        public void EnableMapMarkers(bool enable)
        {
            // CurrentSector is set only after the first sector has been created, so these
            // forwarders need a loaded zone.
            CurrentSector.EnableMapMarkersClick(enable);
        }

        public void ScrollMapRight()
        {
            // The coroutine runs on this component, so it stops if this object is disabled or
            // destroyed.
            StartCoroutine(CurrentSector.ScrollMapRight());
        }

        public void ScrollMapLeft()
        {
            StartCoroutine(CurrentSector.ScrollMapLeft());
        }

        public GameObject GetCurrentZoneGo()
        {
            return _curZoneGo;
        }

        private void LoadZone(string zoneId, bool isNew = false, bool avatarIsMoved = false)
        {
            _playerMarkerIsMoved = avatarIsMoved;

            SetBattleInfoPlayer();

            if (zoneId == null)
            {
                // This fallback works because SetBattleInfoPlayer has just run.
                _curZone = _passedBattleZone ?? _lastOpenBattleZone;
            }
            else
            {
                _curZone = _stateManager.Player.PveMaps["0"].Zones[zoneId];
            }

            var zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones[_curZone.Id];

            _isFade = true;

            _stateManager.Display.Vignette.HideWithFadeVignette(() =>
            {
                _isFade = false;
            });

            _isLoading = true;

            // The sector is built only when the asynchronous load calls back; the loading-text
            // check below runs alongside it.
            _stateManager.Display.LoadPrefab(zoneView.SectorPrefabName, true, zoneGo =>
            {
                StartCoroutine(LoadZoneCoroutine(zoneGo as GameObject, _curZone, isNew, zoneId == null));
            });

            StartCoroutine(ShowTextLoading());
        }

        private IEnumerator ShowTextLoading()
        {
            yield return new WaitForSeconds(1f);

            if (_isLoading)
            {
                _isShowText = true;
                _stateManager.Display.Vignette.ShowTextOnly(null, 5, Localization.Get("ui-loading"));
            }
        }

        private IEnumerator LoadZoneCoroutine(GameObject zoneGo, Zone curZone, bool isNew, bool zoneIsNull = false)
        {
            _isLoading = false;

            if (_isShowText)
            {
                _isShowText = false;
                _stateManager.Display.Vignette.HideText();
            }

            // Waits for the fade-out to finish, then one more frame, before building anything.
            while (_isFade)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();

            // Only the first load sets up the global map; later loads destroy the old sector and
            // move the global map's highlight.
            if (isNew)
            {
                InitGlobalMap();
            }
            else
            {
                ChangeGlobalMap();
            }

            _curZoneGo = NGUITools.AddChild(MapSectorPlacer, zoneGo);
            CurrentSector = _curZoneGo.GetComponent<MapSector>();
            CurrentSector.Init(_stateManager, _pveMap, GlobalMap, curZone, _passedBattleZone, _passedPveBattle, _unlockedBattleZone, _unlockedPveBattle, _lastOpenBattleZone, _lastOpenPveBattle, _isVictory, _oldScore, _dragCamera, _playerMarkerIsMoved);
            // The new sector can request another zone through LoadZone.
            CurrentSector.ChangeSectorAction += LoadZone;

            if (_lockMapMarkers)
            {
                CurrentSector.EnableMapMarkersClick(false);
            }

            if (_lockMapCollider)
            {
                CurrentSector.EnableMapCollder(false);
            }

            yield return new WaitForSeconds(0.1f);

            _stateManager.Display.Vignette.ShowWithFadeVignette();
        }

        public void EnableMapCollder(bool enable)
        {
            CurrentSector.EnableMapCollder(enable);
        }

        //=============================
        // [PUBLIC] GLOBAL MAP METHODS
        //=============================

        private void ChangeGlobalMap()
        {
            // Destroy takes effect at the end of the frame; the reference is cleared at once so a
            // new sector can be assigned.
            Destroy(_curZoneGo);
            _curZoneGo = null;
            GlobalMap.ChangeCurrentZone(_curZone);
        }

        private void InitGlobalMap()
        {
            // The last open zone serves as the player's progress, so every zone with a lower or
            // equal id opens on the global map; it must not be null here.
            GlobalMap.Init(_stateManager, _lastOpenBattleZone.Id, _curZone);
            GlobalMap.LoadZoneAction += LoadZone;
        }

        private void SetBattleInfoPlayer()
        {
            var pveMap = _stateManager.Player.PveMaps["0"];

            _unlockedPveBattle = null;
            _unlockedBattleZone = null;
            _lastOpenBattleZone = null;
            _lastOpenPveBattle = null;

            // Walks the zones and their sorted battles in order; each active battle whose
            // requirement passes overwrites the result, so the last one reached wins.
            foreach (var zone in pveMap.Zones)
            {
                if (!_stateManager.Views.PveMapsView["0"].Match3Zones[zone.Key].Active)
                {
                    continue;
                }

                var battles = zone.Value.SortingBattles();

                foreach (var battle in battles)
                {
                    if (!_stateManager.Views.PveMapsView["0"].Match3Zones[zone.Key].BattlesView[battle.Id].Active)
                    {
                        continue;
                    }

                    if (battle.Requirement.Check() == false)
                    {
                        continue;
                    }

                    _lastOpenBattleZone = zone.Value;
                    _lastOpenPveBattle = battle;
                }          
            }

            // If no open battle was found, falls back to the active zone with the highest numeric
            // id, then to its active battle with the highest numeric id; comparing numbers makes
            // zone "10" beat zone "9".
            if (_lastOpenBattleZone == null || _lastOpenPveBattle == null)
            {
                foreach (var zone in _stateManager.Views.PveMapsView["0"].Match3Zones)
                {
                    if (!zone.Value.Active)  
                    {
                        continue;
                    }

                    if ((_lastOpenBattleZone == null || int.Parse(zone.Key) > int.Parse(_lastOpenBattleZone.Id))) 
                    {
                        _lastOpenBattleZone = pveMap.Zones[zone.Key];
                    }
                }

                if (_lastOpenBattleZone != null)
                {
                    var battles = _lastOpenBattleZone.SortingBattles();

                    foreach (var battle in battles)
                    {
                        var battleView = _stateManager.Views.PveMapsView["0"].Match3Zones[_lastOpenBattleZone.Id].BattlesView[battle.Id];

                        if (!battleView.Active)
                        {
                            continue;
                        }

                        if (_lastOpenPveBattle == null || int.Parse(battle.Id) > int.Parse(_lastOpenPveBattle.Id))
                        {
                            _lastOpenPveBattle = battle;
                        }
                    }
                }
            }
        }

        private string GetLastBattleOnZone(string zoneId)
        {
            var battles = _stateManager.Player.PveMaps["0"].Zones[zoneId].SortingBattles();
            // Requires at least one battle; the last one after SortingBattles counts as the zone's
            // final battle.
            var lastBattleid = battles[battles.Count - 1].Id;

            return lastBattleid;
        }

        //==================================================================
        //[PUBLIC] CALLBACKS METHODS START
        //==================================================================

        public void DoDestroy()
        {
            // Only references are cleared; event subscriptions and running coroutines are left as
            // they are.
            _stateManager = null;
            _pveMap = null;
            _passedBattleZone = null;
            _passedPveBattle = null;
            _dragCamera = null;
            GlobalMap = null;
            CurrentSector = null;
        }

    }
}
