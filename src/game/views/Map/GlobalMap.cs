/*
 * Builds a sector strip, with one item for each active zone of map "0", and moves the whole panel
 * with a spring between two vertical positions when the globe is released. The screen's items stay
 * hidden while the panel is at the lower position. Update samples the swipe direction and the
 * release reads it to choose the target, and SpringFinished turns the globe back on. Selecting an
 * item hides the panel and passes the zone id on through LoadZoneAction. Nothing is built unless
 * every numbered battle in zone "0" has a nonzero score.
 */
using System;
using Assets.framework.models.pve_maps.zones;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Map
{
    public class GlobalMap : MonoBehaviour
    {
        public UIScrollView Scroll;
        public UIGrid GridSectors;
        public GameObject GlobeGo;
        public float MaxOffsetHorizontaly;
        public UIDragObject DragGlobe;

        public Action<string, bool, bool> LoadZoneAction;

        private StateManager _stateManager;
        private float _rightOffset;
        private Zone _curZone;
        /// <summary>
        /// Chooses the next spring target: true sends the panel to _startPosition and false to
        /// _endPosition; it flips after every spring, so a plain tap alternates.
        /// </summary>
        private bool _lastDirectionDown;
        private float _endPosition;
        private float _startPosition;
        private Timer _timer;
        private UiMapScreenView _mapScreen;
        private Animation _animation;

        /// <summary>
        /// Y component of the last normalized touch delta; Update writes it and a press resets it
        /// to 0.
        /// </summary>
        private float _lastDirection;


        //==================================================================
        //[PUBLIC] INIT METHODS START
        //==================================================================

        public void Init(StateManager stateManager, string playerZone, Zone curZone)
        {
            _stateManager = stateManager;
            _curZone = curZone;
            _startPosition = 0f;
            _endPosition = -620f;
            _lastDirection = 0f;

            _animation = GetComponent<Animation>();

            // With zone 0 incomplete, the object is switched off before any listener is added,
            // which leaves _mapScreen null.
            if (!CompletedSector0())
            {
                gameObject.SetActive(false);
                return;
            }


            foreach (var zone in stateManager.Player.PveMaps["0"].Zones)
            {
                var zoneView = _stateManager.Views.PveMapsView["0"].Match3Zones[zone.Value.Id];

                if (!zoneView.Active)
                {
                    continue;
                }

                var globalMapItemGo = _stateManager.Display.AddChild(GridSectors.gameObject, zoneView.GlobalMapItem, false, false);
                // Ids are compared as integers: with playerZone "3", zones 0 to 3 are opened and
                // the rest are locked; a non-numeric id makes the parse throw.
                globalMapItemGo.GetComponent<GlobalMapItem>().Init(stateManager, (int.Parse(zone.Value.Id) <= int.Parse(playerZone)), int.Parse(zone.Value.Id) == int.Parse(curZone.Id), zone.Value);
                globalMapItemGo.GetComponent<GlobalMapItem>().SelectZone += SelectSector;
            }

            GridSectors.Reposition();            
            Scroll.ResetPosition();

            UIEventListener.Get(GlobeGo).onPress += OnGlobePress;
            UIEventListener.Get(GlobeGo).onHover += OnGlobeHover;


            // Example: cell width 200, 5 items, MaxOffsetHorizontaly 50 and a view 800 wide give
            // 200*5+50-800 = 250.
            _rightOffset = GridSectors.cellWidth * GridSectors.GetChildList().Count + MaxOffsetHorizontaly - Scroll.GetComponent<UIPanel>().GetViewSize().x;
           
            Scroll.ResetPosition();
            
            // The scroll to the current zone waits half a second and is called by name, so
            // renaming ScrollByCurrentZone breaks it.
            Invoke("ScrollByCurrentZone", 0.5f);

            // The cast throws if the current screen is not a UiMapScreenView.
            _mapScreen = (UiMapScreenView)_stateManager.Display.CurrentScreen;
        }

        private void OnGlobeHover(GameObject go, bool state)
        {
            if(!state || _animation.isPlaying)
                return;

            _animation.Play("Globe_Over");
        }

        private bool CompletedSector0()
        {
            foreach (var battle in _stateManager.Player.PveMaps["0"].Zones["0"].Battles)
            {
                int result;
                // Battles with non-numeric keys are skipped; the first numbered battle with score
                // 0 makes the result false, and an empty list gives true.
                if (battle.Value.Score != 0 || !int.TryParse(battle.Key, out result))
                {
                    continue;
                }

                return false;
            }

            return true;
        }

        private void OnGlobePress(GameObject go, bool pressed)
        {
            if (pressed)
            {
                // Clearing the swipe makes a release without touch movement count as a tap.
                _lastDirection = 0;

                EnabledMapScreenItems(false);

                _stateManager.SoundManager.PlayFxSound("button_click");
                
                    return;
            }

            // Trace: a swipe with negative y sets the flag false, so the spring goes to -620, the
            // flag flips to true and the items stay hidden. A positive swipe targets 0, flips the
            // flag to false and shows the items. A zero direction keeps the flag, so the release
            // toggles.
            if (_lastDirection < 0)
            {
                _lastDirectionDown = false;
            }
            else if (_lastDirection > 0)
            {
                _lastDirectionDown = true;
            }

            // Globe input stays off until SpringFinished, so a second press cannot start a new
            // spring while one is running.
            GlobeGo.GetComponent<SphereCollider>().enabled = false;
              GlobeGo.GetComponent<UIDragObject>().enabled = false;

            SpringPosition spring = SpringPosition.Begin(this.gameObject, new Vector3(0, _lastDirectionDown ? _startPosition : _endPosition), 9);
            spring.enabled = true;
            spring.onFinished += SpringFinished;
            _lastDirectionDown = !_lastDirectionDown;
            AnimateGlobe();

            EnabledMapScreenItems(!_lastDirectionDown);
                }

        private void SpringFinished()
        {
            GlobeGo.GetComponent<SphereCollider>().enabled = true;
            GlobeGo.GetComponent<UIDragObject>().enabled = true;
            GlobeGo.GetComponent<UIDragObject>().CancelMovement();
        }

        //==================================================================
        //[PUBLIC] GLOBAL MAP METHODS START
        //==================================================================

        public void ChangeCurrentZone(Zone zone)
        {
            _curZone = zone;

            foreach (var transform in GridSectors.GetChildList())
            {
                transform.GetComponent<GlobalMapItem>().SetCurrentZone(_curZone);
            }

            ScrollByCurrentZone();
        }

        private void ScrollByCurrentZone()
        {
            // This is the centre of the zone's cell: cell width 200 and zone "2" give 200*3-100 =
            // 500, and with a view 800 wide the offset is 400-500 = -100.
            var value = GridSectors.cellWidth * (int.Parse(_curZone.Id) + 1) - (GridSectors.cellWidth / 2);
            var clipWidth = Scroll.GetComponent<UIPanel>().GetViewSize().x / 2;
            var clipOffset = clipWidth - value;

            // The panel moves one way and its clip offset the other, which keeps the clip area
            // fixed on screen; the restrict call then clamps the first and last zones at once.
            Scroll.transform.localPosition = new Vector3(clipOffset, Scroll.transform.localPosition.y, Scroll.transform.localPosition.z);
            Scroll.panel.clipOffset = new Vector2(-clipOffset, Scroll.panel.clipOffset.y);
            Scroll.RestrictWithinBounds(true);
        }
        
        private void SelectSector(Zone zone)
        {
            Hide();

            if (LoadZoneAction != null)
            {
                // The two flags reach MapRoad.LoadZone as isNew false and avatarIsMoved true.
                LoadZoneAction(zone.Id, false, true);
            }
        }

        public void Hide()
        {
            EnabledMapScreenItems(true);

            // This runs only when the panel is at the lower position: a simulated release with
            // zero direction keeps the flag true, so the spring targets 0 and the items come back.
            if (_lastDirectionDown)
            {
                _lastDirection = 0;
                OnGlobePress(null, false);
            }
        }

        private void EnabledMapScreenItems(bool show)
        {            
            if (_mapScreen == null)
            {
                return;
            }

            if (show)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                // Showing waits half a second and replaces any pending timer; hiding, below,
                // happens at once and cancels a pending show.
                _timer = Timer.Create(0.5f, () =>
                {
                    _mapScreen.EnabledItems(true);

                }, true);
            }
            else
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                _mapScreen.EnabledItems(false);
            }
        }

        private void AnimateGlobe()
        {
            GetComponent<Animation>().Stop();
            GetComponent<Animation>().Play("Globe_Activate");
        }

        //==================================================================
        //[PUBLIC] CHANGE ORIENTATION METHODS START
        //==================================================================

        public void OnChangeOrientation(GameObject leftResourcesPlacer, UIWidget widget, UIPanel dragRectPanel)
        {
            transform.SetParent(leftResourcesPlacer.transform, false);

            // The clip region spans the widget's width at a fixed height of 660; after that, only
            // horizontal bounds are enforced.
            Scroll.panel.baseClipRegion = new Vector4(0f, 0f, widget.width, 660f);
            Scroll.RestrictWithinBounds(true, true, false);

            DragGlobe.panelRegion = dragRectPanel;
        }

        //==================================================================
        //[PUBLIC] CALLBACKS METHODS START
        //==================================================================

        private void Update()
        {
            if(Input.touchCount <= 0 || Input.touches[0].phase != TouchPhase.Moved) return;
                var value = Input.touches[0].deltaPosition;
                _lastDirection = value.normalized.y;
        }

        private void OnDestroy()
        {
            if (_timer != null)
            {
                _timer.Dispose();
            }

            _timer = null;
            LoadZoneAction = null;
        }
    }
}
