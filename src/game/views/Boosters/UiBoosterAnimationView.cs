/*
 * Lets the player aim a match-3 booster at board cells, highlights the cells it would affect, then
 * applies the booster, optionally after an effect animation. Init stores the state manager, map
 * and field view, preselects the booster's first target cell and starts an optional init effect.
 * Once initialised, Update turns the pointer position into a cell index each frame and passes it
 * through OnUpdate to ClickedCell, until the booster starts or whenever the battle is a replay.
 * OnActivateBooster either applies the booster at once or waits for an animation's OnFinished to
 * call ActivateBoosterMatch3. DoDestroy clears every highlight recorded in _overlayCells and
 * removes the game object.
 */
using Assets.game.Components;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.modelsView.content;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews;
using GameTypes = Assets.game.match3.model.GameTypes;
using UnityEngine;
using Object = System.Object;
using Assets.AssetLib;
using System.Collections.Generic;
using System;

namespace Assets.game.views.Boosters {
    public class UiBoosterAnimationView : MonoBehaviour {
        protected StateManager _stateManager;
        protected Match3Map _map;
        protected FieldView _fieldView;
        protected BoosterMatch3 _boosterMatch3;
        /// <summary>
        /// Cells the booster will be applied to. When it already holds one cell, ClickedCell
        /// replaces it with the newly accepted cell.
        /// </summary>
        [HideInInspector] public List<int> TargetCells = new List<int>();
        /// <summary>
        /// Indices of all cells currently highlighted, so that HideOverlay and DoDestroy can clear
        /// them together.
        /// </summary>
        private readonly List<int> _overlayCells = new List<int>();
        private Camera _camera;
        protected bool _inited;
        private bool _isReplay;
        protected bool IsStarted;
        private InitBoosterAnimationView _initEffect;
        /// <summary>
        /// Cells highlighted in green around the cell under the pointer, kept separately so
        /// HideOverlayCell can clear just those.
        /// </summary>
        private List<Match3Cell> _targetCells = new List<Match3Cell>();
        /// <summary>
        /// Last cell passed to ClickedCell from pointer input. The value -1 means none yet, and
        /// frames spent over this same cell are ignored.
        /// </summary>
        protected int _oldCell = -1;

        public System.Action OnActivate { get; set; }
        public System.Action OnStart { get; set; }
        public System.Action<string> OnColorChanged { get; set; }
        public BoosterMatch3View BoosterMatch3View { get; protected set; }

        public void Init(StateManager stateManager, BoosterMatch3 boosterMatch3, Match3Map map,
            FieldView fieldView, System.Action onStart = null, System.Action onActivate = null) {
            _stateManager = stateManager;
            _fieldView = fieldView;
            _map = map;
            _boosterMatch3 = boosterMatch3;
            BoosterMatch3View = _stateManager.Views.Match3View.BoosterMatch3View[_boosterMatch3.Id];

            OnStart = onStart;
            OnActivate = onActivate;
            _camera = _stateManager.Display.GameCamera;

            // Preselects the booster's first target cell, with an animated highlight rather than
            // an immediate one.
            var target_cells = _boosterMatch3.GetTargetCells();
            if (target_cells.Count > 0) {
                ClickedCell(target_cells[0], false);
            }

            // Pointer input is never read during replay battles.
            _isReplay = _map.BattleType == GameTypes.ReplayBattle;
            AttachEvents();
            InitFx();

            // Sets _inited, which Update checks, so input handling begins only after all the setup
            // above.
            OnInited();
        }

        /// <summary>
        /// Spawns the init effect under ElementsRoot only when the view data names one. Otherwise
        /// _initEffect stays null, and OnActivateBooster and CancelFx check for that.
        /// </summary>
        private void InitFx() {
            if (!string.IsNullOrEmpty(BoosterMatch3View.InitEffect)) {
                var initEffect =
                    _stateManager.Display.AddChild(_fieldView.ElementsRoot, BoosterMatch3View.InitEffect);
                _initEffect =
                    initEffect.GetComponent<InitBoosterAnimationView>();
                _initEffect.Init(_stateManager,
                    new Dictionary<string, Object> {{"booster_match3", _boosterMatch3}});
                _initEffect.Play();
            }
        }

        /// <summary>
        /// If the booster is missing or rejects the current TargetCells, the view destroys itself
        /// without applying anything. The OnStart block runs only once: it clears the highlights
        /// and then invokes OnStart.
        /// </summary>
        public virtual void OnActivateBooster() {
            if (_boosterMatch3 == null || !_boosterMatch3.CheckActivate(TargetCells))
            {
                DoDestroy(); return;
            }

            if (OnStart != null && !IsStarted)
            {
                IsStarted = true;
                HideOverlay(false);
                foreach (var key in _overlayCells)
                {
                    _fieldView.CellControllerEffects.SetHighlighted(key,
                        false, new Color(1f, 1f, 1f, 0.5f), false, true);
                }

                _targetCells.Clear();
                _overlayCells.Clear();

                OnStart();
            }
            // Set even when OnStart is null, so from here on Update stops reading pointer input.
            IsStarted = true;

            // With no effect named, the booster's sound is played if one is configured and the
            // booster is applied at once, with a null sender.
            if (string.IsNullOrEmpty(BoosterMatch3View.Effect))
            {
                if (_boosterMatch3 != null)
                {
                    var boosterMatch3ViewData =
                        _stateManager.Views.Match3View.BoosterMatch3View[_boosterMatch3.Id];
                    if (!string.IsNullOrEmpty(boosterMatch3ViewData.SoundFx))
                        _stateManager.SoundManager.PlayFxSound(boosterMatch3ViewData.SoundFx,
                            ChannelType.Center);
                }

                if (_initEffect != null)
                    _initEffect.Stop();
                ActivateBoosterMatch3(null);
            }
            else {
                // Otherwise the effect prefab is loaded and placed under ElementsRoot, and
                // receives the field view, the booster and the target cells. The booster is
                // applied only when the animation raises OnFinished.
                var contentView = _stateManager.Views.ContentsView[BoosterMatch3View.Effect];

                var assetView = AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension,
                     contentView.Source, typeof(GameObject), (obj) => {  }) as GameObject;

                var animationView = NGUITools.AddChild(_fieldView.ElementsRoot, assetView)
                    .GetComponent<AnimationView>();

                animationView.OnFinished += ActivateBoosterMatch3;
                animationView.Init(_stateManager, new Dictionary<string, Object>
                    {
                        {"field_view", _fieldView},
                        {"booster_match3", _boosterMatch3},
                        {"target_cells", TargetCells}
                    });

                animationView.Play();

                if (_initEffect != null)
                    _initEffect.Stop();
            }
        }

        /// <summary>
        /// The sender parameter lets this method serve as the animation's OnFinished handler.
        /// OnActivate fires before the booster is applied to TargetCells, then the view destroys
        /// itself.
        /// </summary>
        protected virtual void ActivateBoosterMatch3(AnimationView sender) {
            if (OnActivate != null)
                OnActivate();
            _boosterMatch3.Activate(TargetCells);
            DoDestroy();
        }

        /// <summary>
        /// The order matters: highlights are cleared, the subclass hook runs, and events are
        /// detached (which drops OnActivate) before the game object is destroyed.
        /// </summary>
        public void DoDestroy() {
            foreach (var key in _overlayCells) {
                _fieldView.CellControllerEffects.SetHighlighted(key,
                    false, new Color(1f, 1f, 1f, 0.5f), false, true);
            }

            _targetCells.Clear();
            _overlayCells.Clear();
            OnViewDestroed();
            DetachEvents();
            Destroy(gameObject);
        }

        /// <summary>
        /// Uses the first touch position when that touch has just begun or moved, and the mouse
        /// position otherwise. The point goes from screen to world space through the game camera,
        /// then into the local space of CellsRoot, and ElementView maps it to a cell index.
        /// OnUpdate ignores a result of -1.
        /// </summary>
        private int GetCellId()
        {
            var mousePoint = Input.mousePosition;

            if (Input.touchCount > 0 &&
                (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(0).phase == TouchPhase.Moved)) {
                mousePoint = Input.GetTouch(0).position;
            }
            var mousePosition = _camera.ScreenToWorldPoint(mousePoint);
            mousePosition = _fieldView.CellsRoot.transform.InverseTransformPoint(mousePosition);
            var id = ElementView.TransformPositionToIndex(mousePosition);
            return id;
        }

        /// <summary>
        /// Draws two layers. Cells returned for the whole TargetCells list get half-transparent
        /// white, then cells returned for cellId get green. Each highlighted index is recorded in
        /// _overlayCells.
        /// </summary>
        protected void ShowOverlay(int cellId, bool isImediately = false) {
            var targetCells = _boosterMatch3.GetTargetCellsForHilight(TargetCells);
            foreach (var cell in targetCells)
            {
                _overlayCells.Add(cell.Id);
                _fieldView.CellControllerEffects.SetHighlighted(cell.Id, true,
                    new Color(1f, 1f, 1f, 0.5f), isImediately, true);
            }

            _targetCells = _boosterMatch3.GetCellsForHilight(cellId);
            foreach (var cell in _targetCells)
            {
                _overlayCells.Add(cell.Id);
                _fieldView.CellControllerEffects.SetHighlighted(cell.Id, true,
                    Color.green, isImediately, true);
            }
        }

        /// <summary>
        /// Clears only the green cells from the last ShowOverlay and leaves the white ones in
        /// place.
        /// </summary>
        protected void HideOverlayCell(int cellId, bool isImediately = false) {
            foreach (var cell in _targetCells) {
                _overlayCells.Remove(cell.Id);
                _fieldView.CellControllerEffects.SetHighlighted(cell.Id, false, Color.green, isImediately, true);
            }
            _targetCells.Clear();
        }

        /// <summary>
        /// The indices are collected first and removed afterwards, because removing from
        /// _overlayCells while iterating over it would throw.
        /// </summary>
        protected void HideOverlay(bool isImediately) {
            var removedCells = new List<int>();
            foreach (var cell in _overlayCells)
            {
                _fieldView.CellControllerEffects.SetHighlighted(cell,
                    false, new Color(1f, 1f, 1f, 0.5f), isImediately, true);
                removedCells.Add(cell);
            }

            _targetCells.Clear();

            foreach (var removedCell in removedCells)
            {
                _overlayCells.Remove(removedCell);
            }
        }

        /// <summary>
        /// The base version accepts any set of targets.
        /// </summary>
        public virtual bool CheckTargetCells() {
            return true;
        }

        protected virtual void OnInited() {
            _inited = true;
        }

        protected virtual void AttachEvents() {

        }

        /// <summary>
        /// Clearing OnActivate stops the callback from firing after the view is gone.
        /// </summary>
        protected virtual void DetachEvents() {
            OnActivate = null;
        }

        protected virtual void OnViewDestroed() {

        }

        /// <summary>
        /// Cells the booster cannot be activated on alone are ignored. For example, with
        /// TargetCells [5], clicking 9 gives [5, 9]; the count is 2, so the list is reset to [9].
        /// The overlay is then redrawn and the cell's background color is reported.
        /// </summary>
        public virtual void ClickedCell(int cellId, bool isImmediately)
        {
            if (!_boosterMatch3.CheckActivate(new List<int> { cellId })) return;

            TargetCells.Add(cellId);

            if (TargetCells.Count == 2)
            {
                TargetCells.Clear();
                TargetCells.Add(cellId);
            }

            HideOverlay(isImmediately);
            ShowOverlay(cellId, isImmediately);

            if (OnColorChanged != null)
                OnColorChanged(_boosterMatch3.GetColorBackground(cellId));
        }

        /// <summary>
        /// Acts only when the pointer is over a new cell, the mouse button is held or a touch is
        /// present, and no dialog is open. _oldCell is updated even when ClickedCell rejects the
        /// cell.
        /// </summary>
        protected virtual void OnUpdate(int cellId)
        {
            if (cellId == -1 || cellId == _oldCell)
                return;
            if (Input.GetMouseButton(0) || (Input.touchCount > 0))
            {
                if (_stateManager.Display.CurrentDialog == null)
                {
                    ClickedCell(cellId, true);
                    _oldCell = cellId;
                }
            }
        }

        public void Update() {
            if (!_inited || (IsStarted || _isReplay))
                return;
            var cellId = GetCellId();
            OnUpdate(cellId);
        }

        /// <summary>
        /// Does nothing when no init effect was spawned. Otherwise it cancels the effect and then
        /// stops it.
        /// </summary>
        public void CancelFx() {
            if (_initEffect == null)
                return;
            _initEffect.Cancel();
            _initEffect.Stop();
        }

        public void SetInitAnimationParam(Dictionary<string, object> param) {
            _initEffect.SetCustomParam(param);
        }

        /// <summary>
        /// Reparents the view and resets its local position and scale, so it sits at the new
        /// placer's origin at unit scale.
        /// </summary>
        public void ChangeOrientation(GameObject newPlacer) {
            transform.parent = newPlacer.transform;
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
        }
        public void OnDestroy() {
        }
    }
}
