/*
 * Runs the tavern dialog: it borrows the main screen's tavern scenery plus a clone, lays out one
 * hero view per player hero in a grid, and lets the player drag a tavern camera along the row.
 * Init configures camera and close button; LoadContent builds the scene over several frames before
 * setting the flag that lets LateUpdate run, and UpdatePositions leapfrogs the two scenery copies
 * for an endless backdrop. Opening an upgrade, buy or find-match view tweens the camera to that
 * hero and hides the others; the matching Hide call tweens back and restores dragging. OnDestroy
 * returns one scenery copy to the main screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.framework.models.heroes;
using Assets.game.Components;
using Assets.game.views.Buttons;
using Assets.game.views.Orientation;
using UnityEngine;

namespace Assets.game.views.Dialogs.uiTavern
{
    public class UiTavernController : UiDialogController
    {
        public UIGrid HeroesGrid;
        public TavernOrientationController TavernOrientation;
        public GameObject TooltipPanel;
        public GameObject CloseButtonPlacer;
        public GameObject UIHeroPrefab;
        public GameObject HeroUpgradeViewPrefab;
        public GameObject FindMatchViewPrefab;
        public Transform ScrollCenterPoint;
        public UIDragCamera UIDragCamera;
        public BoxCollider DragCollider;

        [HideInInspector]
        public HeroUpgradeController HeroUpgradeView;
        [HideInInspector]
        public FindMatchController FindMatchView;
        [HideInInspector]
        public HeroBuyController HeroBuyView;
        [HideInInspector]
        public UIDraggableCamera DraggableCamera;
        [HideInInspector]
        public bool IsTutorial;

        private Transform _tavernPart1;
        private Transform _tavernPart2;
        private Transform _tavernCameraTransform;
        private UIWidget _boundsTavernWidget;
        /// <summary>
        /// Camera local position captured when a detail view opens; HideHeroTween returns to it in
        /// horizontal orientation.
        /// </summary>
        private Vector3 _savePos;
        private string _friendId;
        private bool _isInitialized;
        private bool _destroyed;
        private bool _isScroll;
        /// <summary>
        /// Enabled state the camera's SpringPosition had before ShowHeroTween switched it off,
        /// restored when HideHeroTween finishes.
        /// </summary>
        private bool _savedSpringPos;
        /// <summary>
        /// Maps each player hero to its grid view, filled in LoadContent; indexer lookups for a
        /// hero without an entry throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Hero, UiHeroController> _uiHeroes = new Dictionary<Hero, UiHeroController>();

        protected override void Init()
        {
            Param["disableBackground"] = true;
            base.Init();
            // An absent friend_id becomes an empty string, which LoadContent passes to every hero
            // view.
            _friendId = Param.ContainsKey("friend_id") ? (string) Param["friend_id"] : string.Empty;
            // Only the key's presence matters; its value is never read.
            IsTutorial = Param.ContainsKey("is_tutorial");

            GameObject closeButton = StateManager.Display.AddChild(CloseButtonPlacer, "close_button", true, false, null);
            // In tutorial mode the close button is hidden, and both drag components are disabled
            // below as well.
            closeButton.SetActive(!IsTutorial);
            UiButtonController closeButtonController = closeButton.GetComponent<UiButtonController>();
            closeButtonController.Init(StateManager, null);
            UIEventListener.Get(closeButton).onClickCustom += OnCloseClicked;

            DraggableCamera = StateManager.Display.TavernCamera.GetComponent<UIDraggableCamera>();
            // Drag is horizontal only: the y scale of 0 removes vertical movement, and the
            // negative wheel factor reverses the scroll-wheel direction.
            DraggableCamera.dragEffect = UIDragObject.DragEffect.MomentumAndSpring;
            DraggableCamera.scrollWheelFactor = -3f;
            DraggableCamera.scale = new Vector2(0.4f, 0f);
            this.UIDragCamera.draggableCamera = DraggableCamera;
            _boundsTavernWidget = DraggableCamera.rootForBounds.GetComponent<UIWidget>();
            _tavernCameraTransform = StateManager.Display.TavernCamera.transform;
            // Removed again in OnDestroy; each orientation change re-runs the layout in
            // OnChangeOrientation.
            ScreenInfo.OnOrientationChange += OnResolutionChange;
            this.UIDragCamera.enabled = !IsTutorial;
            DraggableCamera.enabled = !IsTutorial;
            HeroesGrid.sorting = UIGrid.Sorting.Alphabetic;
        }

        private void OnResolutionChange()
        {
            OnChangeOrientation();
        }

        protected override IEnumerator LoadContent()
        {
            // The main screen's tavern object is moved under this dialog, not copied, and its key
            // is removed from the screen's map until OnDestroy puts a copy back.
            UiScreenView screenView = StateManager.Display.CurrentScreen;
            _tavernPart1 = screenView.ScreenObjects["tavern"].transform;
            _tavernPart1.parent = ContentPlace.transform;
            _tavernPart1.localPosition = Vector3.zero;
            _tavernPart1.localScale = Vector3.one;
            _tavernPart1.localRotation = Quaternion.identity;

            // The clone starts 10000 units up, out of view, until UpdatePositions places it beside
            // the first copy.
            _tavernPart2 = Instantiate(_tavernPart1.gameObject).transform;
            _tavernPart2.name = _tavernPart1.name;
            _tavernPart2.parent = ContentPlace.transform;
            _tavernPart2.localPosition = Vector3.up * 10000f;
            _tavernPart2.localScale = Vector3.one;
            _tavernPart2.localRotation = Quaternion.identity;
            screenView.ScreenObjects.Remove("tavern");

            // Setup is split across frames; _isInitialized is set last, so LateUpdate does nothing
            // until the camera has been placed.
            yield return new WaitForEndOfFrame();

            foreach (KeyValuePair<string, Hero> hero in StateManager.Player.Heroes)
            {
                UiHeroController heroView = NGUITools.AddChild(HeroesGrid.gameObject, UIHeroPrefab).GetComponent<UiHeroController>();
                heroView.Init(StateManager, hero.Value, this, _friendId);
                _uiHeroes[hero.Value] = heroView;
            }
            HeroesGrid.Reposition();

            yield return new WaitForEndOfFrame();
            ResetCameraPosition();
            yield return new WaitForEndOfFrame();
            _isInitialized = true;
        }

        /// <summary>
        /// Puts the camera at the left end of the hero row: GetExtremePoint gives the right end in
        /// grid space, negating x mirrors it, and only the camera's x changes. Example: five
        /// heroes, cellWidth 200 and the portrait margin 50 give 4 * 200 / 2 - 50 = 350, so the
        /// camera goes to grid x -350.
        /// </summary>
        private void ResetCameraPosition()
        {
            Vector3 extremePoint = GetExtremePoint();
            extremePoint.x = -extremePoint.x;
            Vector3 localPoint = _tavernCameraTransform.parent.InverseTransformPoint(HeroesGrid.transform.TransformPoint(extremePoint));
            _tavernCameraTransform.localPosition = new Vector3(localPoint.x, _tavernCameraTransform.localPosition.y, _tavernCameraTransform.localPosition.z);
            UpdatePositions();
        }

        /// <summary>
        /// Slides the camera to the given hero. Spring and drag are switched off first so neither
        /// fights the tween, and the spring's state is kept for HideHeroTween. In horizontal
        /// orientation the target is 250 units right of the hero, so the hero sits left of centre;
        /// otherwise it is centred.
        /// </summary>
        private void ShowHeroTween(Transform heroTransform)
        {
            SpringPosition spring = _tavernCameraTransform.GetComponent<SpringPosition>();
            if (spring != null)
            {
                _savedSpringPos = spring.enabled;
                spring.enabled = false;
            }
            DraggableCamera.enabled = false;

            Vector3 heroPos = _tavernCameraTransform.parent.InverseTransformPoint(heroTransform.position);
            int offset = ScreenInfo.IsHorizontal ? 250 : 0;
            Vector3 target = new Vector3(heroPos.x + offset, _tavernCameraTransform.localPosition.y, _tavernCameraTransform.localPosition.z);

            // Reuses an existing TweenPosition, so show and hide tweens share one component.
            TweenPosition tween = _tavernCameraTransform.GetComponent<TweenPosition>() ?? _tavernCameraTransform.gameObject.AddComponent<TweenPosition>();
            tween.from = _tavernCameraTransform.localPosition;
            tween.to = target;
            tween.delay = 0f;
            tween.duration = 0.3f;
            tween.ResetToBeginning();
            tween.PlayForward();
        }

        /// <summary>
        /// In horizontal orientation the camera tweens back to _savePos; otherwise from and to are
        /// equal, so it stays put, but the 0.3 s tween still runs and its finish callback
        /// re-enables dragging and restores the saved spring state.
        /// </summary>
        private void HideHeroTween()
        {
            TweenPosition tween = _tavernCameraTransform.GetComponent<TweenPosition>() ?? _tavernCameraTransform.gameObject.AddComponent<TweenPosition>();
            tween.from = _tavernCameraTransform.localPosition;
            tween.to = ScreenInfo.IsHorizontal ? _savePos : tween.from;
            tween.delay = 0f;
            tween.duration = 0.3f;
            tween.ResetToBeginning();
            tween.AddOnFinished(() =>
            {
                DraggableCamera.enabled = true;
                SpringPosition spring = _tavernCameraTransform.GetComponent<SpringPosition>();
                if (spring != null)
                    spring.enabled = _savedSpringPos;
            }, true);
            tween.PlayForward();
        }

        /// <summary>
        /// Returns early while an upgrade view is open. The position is saved before the tween so
        /// the hide path can return to it. HeroUpgradeView is assigned before ActiveHero runs, so
        /// in vertical orientation the selected hero is hidden too; the close button stays hidden
        /// until HideHeroInfoView.
        /// </summary>
        public void ShowHeroInfoView(Hero hero, bool isLocked, string requirementString)
        {
            if (HeroUpgradeView != null) return;
            _savePos = _tavernCameraTransform.localPosition;
            ShowHeroTween(_uiHeroes[hero].transform);
            HeroUpgradeView = NGUITools.AddChild(ContentPlace, HeroUpgradeViewPrefab).GetComponent<HeroUpgradeController>();
            HeroUpgradeView.Init(StateManager, hero, isLocked, requirementString);
            HeroUpgradeView.CloseClicked += OnHeroUpgradeCloseClicked;
            ActiveHero(hero, false);
            CloseButtonPlacer.SetActive(false);
        }

        /// <summary>
        /// Unsubscribes itself and refreshes that hero's view; this handler does not destroy the
        /// upgrade view, HideHeroInfoView does.
        /// </summary>
        private void OnHeroUpgradeCloseClicked(HeroUpgradeController heroUpgradeController)
        {
            if (heroUpgradeController.CloseClicked != null)
                heroUpgradeController.CloseClicked -= OnHeroUpgradeCloseClicked;
            _uiHeroes[heroUpgradeController.CurrentHero].UpdateHeroStates();
        }

        /// <summary>
        /// Buy counterpart of ShowHeroInfoView, built from the same prefab and reading a
        /// HeroBuyController from it; it returns early only when an upgrade view is open.
        /// </summary>
        public void ShowBuyHeroView(Hero hero)
        {
            if (HeroUpgradeView != null) return;
            _savePos = _tavernCameraTransform.localPosition;
            ShowHeroTween(_uiHeroes[hero].transform);
            HeroBuyView = NGUITools.AddChild(ContentPlace, HeroUpgradeViewPrefab).GetComponent<HeroBuyController>();
            HeroBuyView.Init(StateManager, hero);
            HeroBuyView.CloseClicked += OnHeroBuyCloseClicked;
            ActiveHero(hero, false);
            CloseButtonPlacer.SetActive(false);
        }

        private void OnHeroBuyCloseClicked(HeroBuyController heroBuyController)
        {
            if (heroBuyController.CloseClicked != null)
                heroBuyController.CloseClicked -= OnHeroBuyCloseClicked;
            _uiHeroes[heroBuyController.CurrentHero].UpdateHeroStates();
        }

        /// <summary>
        /// Leaves the close button visible, and ActiveHero runs before FindMatchView is set; its
        /// hiding rule ignores FindMatchView, so at opening the selected hero stays visible in both
        /// orientations.
        /// </summary>
        public void ShowFindMatchView(Hero hero, string friendId)
        {
            if (FindMatchView != null) return;
            _savePos = _tavernCameraTransform.localPosition;
            ShowHeroTween(_uiHeroes[hero].transform);
            ActiveHero(hero, false);
            FindMatchView = NGUITools.AddChild(ContentPlace, FindMatchViewPrefab).GetComponent<FindMatchController>();
            FindMatchView.Init(this, hero, friendId);
        }

        /// <summary>
        /// With isActive true every hero view is shown and the drag collider re-enabled. With false
        /// the collider is disabled and all heroes but the given one are hidden; the given one is
        /// hidden too in vertical orientation while an upgrade or buy view exists, since &amp;&amp;
        /// binds tighter than ||.
        /// </summary>
        private void ActiveHero(Hero hero, bool isActive)
        {
            DragCollider.enabled = isActive;
            foreach (KeyValuePair<Hero, UiHeroController> pair in _uiHeroes)
            {
                if (isActive)
                {
                    pair.Value.ShowHero();
                }
                else if (pair.Key != hero || !ScreenInfo.IsHorizontal && (HeroUpgradeView != null || HeroBuyView != null))
                {
                    pair.Value.HideHero();
                }
            }
        }

        public void LockPvp(bool state)
        {
            foreach (KeyValuePair<Hero, UiHeroController> pair in _uiHeroes)
                pair.Value.PvPLocked = state;
        }

        /// <summary>
        /// Sets the upgrade lock on every hero view except the one whose Id equals heroId.
        /// </summary>
        public void LockUpgrade(string heroId, bool state, string requirementString)
        {
            foreach (KeyValuePair<Hero, UiHeroController> pair in _uiHeroes)
            {
                if (pair.Key.Id != heroId)
                    pair.Value.SetHeroUpgradeLock(state, requirementString);
            }
        }

        /// <summary>
        /// The three Hide methods mirror their Show methods: no-op without a view, tween back, show
        /// all heroes, destroy the view and clear the field so a later Show is allowed. Only the
        /// upgrade and buy variants restore the close button, which find-match never hid.
        /// </summary>
        public void HideFindMatchView()
        {
            if (FindMatchView == null) return;
            HideHeroTween();
            ActiveHero(null, true);
            FindMatchView.DoDestroy();
            FindMatchView = null;
        }

        public void HideBuyHeroView()
        {
            if (HeroBuyView == null) return;
            HideHeroTween();
            ActiveHero(null, true);
            HeroBuyView.DoDestroy();
            HeroBuyView = null;
            CloseButtonPlacer.SetActive(true);
        }

        public void HideHeroInfoView()
        {
            if (HeroUpgradeView == null) return;
            HideHeroTween();
            ActiveHero(null, true);
            HeroUpgradeView.DoDestroy();
            HeroUpgradeView = null;
            CloseButtonPlacer.SetActive(true);
        }

        /// <summary>
        /// Swaps the game camera for the tavern camera, starts the tavern ambience and applies the
        /// current orientation layout.
        /// </summary>
        protected override void OnShown()
        {
            base.OnShown();
            StateManager.Display.GameCamera.gameObject.SetActive(false);
            StateManager.Display.TavernCamera.gameObject.SetActive(true);
            StateManager.Display.TavernCamera.enabled = true;
            StateManager.SoundManager.PlaySoundAtmosphere("tavern");
            OnChangeOrientation();
        }

        /// <summary>
        /// Recomputes layout for the current orientation. The bounds widget gets twice the absolute
        /// x of the row's extreme point in its own space, so an extreme point at local x 350 gives
        /// width 700. If a detail view is open, checked in the order upgrade, buy, find-match, that
        /// view re-lays itself out and the camera jumps to its hero.
        /// </summary>
        private void OnChangeOrientation()
        {
            TavernOrientation.PrepareAnchors();
            CloseButtonPlacer.GetComponent<UIWidget>().UpdateAnchors();

            Vector3 worldPoint = HeroesGrid.transform.TransformPoint(GetExtremePoint());
            Vector3 localPoint = _boundsTavernWidget.transform.InverseTransformPoint(worldPoint);
            _boundsTavernWidget.width = (int) Mathf.Abs(localPoint.x * 2f);

            if (HeroUpgradeView != null)
            {
                HeroUpgradeView.OnChangeOrientation();
                TavernCameraPosByInfoShown(_uiHeroes[HeroUpgradeView.CurrentHero]);
            }
            else if (HeroBuyView != null)
            {
                HeroBuyView.OnChangeOrientation();
                TavernCameraPosByInfoShown(_uiHeroes[HeroBuyView.CurrentHero]);
            }
            else if (FindMatchView != null)
            {
                FindMatchView.OnChangeOrientation();
                TavernCameraPosByInfoShown(_uiHeroes[FindMatchView.CurrentHero]);
            }
        }

        /// <summary>
        /// Places the camera on the open view's hero without tweening, with the same 250-unit
        /// horizontal offset as ShowHeroTween. Any tween is disabled first, otherwise it would keep
        /// writing its own target over this position. The hero is shown in horizontal orientation
        /// and hidden in vertical.
        /// </summary>
        private void TavernCameraPosByInfoShown(UiHeroController heroController)
        {
            if (ScreenInfo.IsHorizontal)
                heroController.ShowHero();
            else
                heroController.HideHero();

            Vector3 heroPos = _tavernCameraTransform.parent.InverseTransformPoint(heroController.transform.position);
            int offset = ScreenInfo.IsHorizontal ? 250 : 0;
            Vector3 target = new Vector3(heroPos.x + offset, _tavernCameraTransform.localPosition.y, _tavernCameraTransform.localPosition.z);
            TweenPosition tween = _tavernCameraTransform.GetComponent<TweenPosition>();
            if (tween != null)
                tween.enabled = false;
            _tavernCameraTransform.localPosition = target;
        }

        /// <summary>
        /// Right end of the hero row in grid space: half of (count - 1) cell widths minus a margin.
        /// The horizontal margin scales with screen width and UIRoot scale; the vertical margin is
        /// 50, or 0 in the tutorial. With no heroes the result is negative, since count - 1 is -1.
        /// </summary>
        private Vector3 GetExtremePoint()
        {
            float margin = ScreenInfo.IsHorizontal
                ? Screen.width / 10f * UIRoot.list[0].transform.localScale.x * 1000f
                : (IsTutorial ? 0f : 50f);
            return Vector3.right * ((_uiHeroes.Count - 1) * HeroesGrid.cellWidth / 2f - margin);
        }

        /// <summary>
        /// Stops the ambience, turns off every selection light, hides open upgrade or find-match
        /// views, restores the game and main UI cameras, then destroys the window.
        /// </summary>
        protected override void OnHide()
        {
            base.OnHide();
            StateManager.SoundManager.StopSoundAtmosphere("tavern");
            foreach (KeyValuePair<Hero, UiHeroController> pair in _uiHeroes)
                pair.Value.HeroViewController.SelectedLight.SetActive(false);

            if (HeroUpgradeView != null)
                HeroUpgradeView.gameObject.SetActive(false);
            if (FindMatchView != null)
                FindMatchView.gameObject.SetActive(false);

            StateManager.Display.GameCamera.gameObject.SetActive(true);
            StateManager.Display.UIMainCamera.gameObject.SetActive(true);
            StateManager.Display.TavernCamera.gameObject.SetActive(false);
            DestroyWindow();
        }

        /// <summary>
        /// Throws KeyNotFoundException for a hero with no view; the string overload below returns
        /// null instead.
        /// </summary>
        public UiHeroController GetHeroController(Hero hero)
        {
            return _uiHeroes[hero];
        }

        public UiHeroController GetHeroController(string heroId)
        {
            foreach (KeyValuePair<Hero, UiHeroController> pair in _uiHeroes)
            {
                if (pair.Key.Id == heroId)
                    return pair.Value;
            }
            return null;
        }

        private void LateUpdate()
        {
            if (!_isInitialized || _destroyed) return;
            UpdatePositions();
        }

        private void UpdatePositions()
        {
            _tavernCameraTransform.position = new Vector3(_tavernCameraTransform.position.x, transform.position.y / 2f, _tavernCameraTransform.position.z);
            Vector3 dragPos = this.UIDragCamera.transform.parent.InverseTransformPoint(_tavernCameraTransform.position);
            this.UIDragCamera.transform.localPosition = new Vector3(dragPos.x, dragPos.y, 0f);

            // Before LoadContent assigns the scenery and after OnDestroy clears it, only the
            // camera alignment above runs.
            if (_tavernPart1 == null || _tavernPart2 == null) return;

            // Leapfrogging backdrop: once the camera is more than 400 units from part 1, part 2 is
            // put 2500 units from part 1 on the camera's side; past 1600 the two swap roles.
            // Example: camera at part1.x + 500 gives direction 1 and part 2 at part1.x + 2500; at
            // part1.x + 1700 they swap, leaving the camera 800 left of the new part 1.
            Vector3 cameraPos = ContentPlace.transform.InverseTransformPoint(_tavernCameraTransform.position);
            Vector3 delta = cameraPos - _tavernPart1.localPosition;
            int direction = Math.Sign(delta.x);
            if (Math.Abs(delta.x) > 400f)
            {
                _tavernPart2.localPosition = _tavernPart1.localPosition + Vector3.left * 2500f * -direction;
            }
            if (Math.Abs(delta.x) > 1600f)
            {
                Transform temp = _tavernPart1;
                _tavernPart1 = _tavernPart2;
                _tavernPart2 = temp;
            }
        }

        /// <summary>
        /// Shows the largest non-zero unit and the next one, each as a number, localized unit text
        /// and a period; later checks override earlier ones, and a zero second unit is dropped.
        /// Example: 3725 s is 1 h 2 min 5 s; the hours branch replaces the minutes branch, giving
        /// 1h. 2m. with localized units; 45 s gives 45s.
        /// </summary>
        public static string ParsTime(double seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            string format = "{3}" + Localization.Get("s", string.Empty) + ".";
            if (time.Minutes > 0)
                format = "{2}" + Localization.Get("m", string.Empty) + ". " + (time.Seconds == 0 ? string.Empty : "{3}" + Localization.Get("s", string.Empty) + ".");
            if (time.Hours > 0)
                format = "{1}" + Localization.Get("h", string.Empty) + ". " + (time.Minutes == 0 ? string.Empty : "{2}" + Localization.Get("m", string.Empty) + ".");
            if (time.Days > 0)
                format = "{0}" + Localization.Get("d", string.Empty) + ". " + (time.Hours == 0 ? string.Empty : "{1}" + Localization.Get("h", string.Empty) + ".");
            return string.Format(format, time.Days, time.Hours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Zero-padded digits: minutes:seconds by default, hours:minutes plus the hour unit once
        /// hours are non-zero, days:hours plus the day unit once days are. Example: 125 s gives
        /// 02:05, and 3725 s gives 01:02 followed by the hour unit and a period.
        /// </summary>
        public static string ParsTimeDigits(double seconds)
        {
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            string format = (time.Minutes < 10 ? "0" : string.Empty) + "{2}:" + (time.Seconds < 10 ? "0" : string.Empty) + "{3}";
            if (time.Hours > 0)
                format = (time.Hours < 10 ? "0" : string.Empty) + "{1}:" + (time.Minutes < 10 ? "0" : string.Empty) + "{2}" + Localization.Get("h", string.Empty) + ".";
            if (time.Days > 0)
                format = (time.Days < 10 ? "0" : string.Empty) + "{0}:" + (time.Hours < 10 ? "0" : string.Empty) + "{1} " + Localization.Get("d", string.Empty) + ".";
            return string.Format(format, time.Days, time.Hours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Zero for i 0; even i give interval * i / 2, odd i give -interval * (i + i / 2) with
        /// integer division. With interval 10: i 1 gives -10, 2 gives 10, 3 gives -40, 4 gives 20,
        /// 5 gives -70.
        /// </summary>
        public static int GetZRotarion(int i, int interval)
        {
            if (i == 0) return 0;
            int sign = i % 2 == 0 ? 1 : -1;
            int step = i % 2 == 0 ? i / 2 : i + i / 2;
            return interval * step * sign;
        }

        public void StartScrollTavern()
        {
            _isScroll = true;
            StartCoroutine(AnimateScroll());
        }

        public void StopScrollTavern()
        {
            _isScroll = false;
        }

        /// <summary>
        /// Moves scenery part 1 left at a speed that grows by 10 each step up to 500 units per
        /// second; UpdatePositions then repositions and swaps the copies, so after a swap the loop
        /// moves the other copy. Each step waits about one frame's deltaTime.
        /// </summary>
        private IEnumerator AnimateScroll()
        {
            int counter = 0;
            while (_isScroll && _tavernPart1 != null)
            {
                if (counter < 500)
                    counter += 10;
                _tavernPart1.localPosition += Vector3.left * counter * Time.deltaTime;
                yield return new WaitForSeconds(Time.deltaTime);
            }
        }

        /// <summary>
        /// Runs once. Stops the scroll coroutine and unsubscribes from orientation changes; if the
        /// current screen is a UiMainScreenView with its object root and map, the current part 1
        /// goes back under its tavern key at the root origin. Both references are then nulled so
        /// UpdatePositions and AnimateScroll stop using them.
        /// </summary>
        private void OnDestroy()
        {
            if (_destroyed) return;
            _destroyed = true;
            StopAllCoroutines();
            if (ScreenInfo.OnOrientationChange != null)
                ScreenInfo.OnOrientationChange -= OnResolutionChange;

            if (_tavernPart1 != null && StateManager != null && StateManager.Display != null && StateManager.Display.CurrentScreen != null)
            {
                UiMainScreenView mainScreen = StateManager.Display.CurrentScreen as UiMainScreenView;
                if (mainScreen != null && mainScreen.ObjectsRoot != null && mainScreen.ScreenObjects != null)
                {
                    Transform tavern = _tavernPart1;
                    mainScreen.ScreenObjects["tavern"] = tavern.gameObject;
                    tavern.parent = mainScreen.ObjectsRoot.transform;
                    tavern.localPosition = Vector3.zero;
                }
            }
            _tavernPart1 = null;
            _tavernPart2 = null;
        }
    }
}
