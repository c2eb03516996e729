/*
 * Lists the player's incoming PvP records, newest first, in a scrollable grid of
 * UIOfflineLogItemView rows. Init stores the current time in the player setting "offline_log_ts"
 * and resizes the background on orientation changes. The LoadContent coroutine creates the rows a
 * few per frame and then repositions the grid. PrepareViewPort runs once after the objects are
 * initialized: it enables the viewport camera, aligns it to the first row, and removes dragging
 * when there are few rows. OnHide reports to the mini tutorial and unsubscribes from orientation
 * changes.
 */
namespace Assets.game.views.Dialogs
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Assets.game.commands.crypt;
    using Assets.game.logger;
    using Assets.game.stateManager;
    using Assets.game.Components;
    using Assets.game.stateManager.display;
    using Assets.game.views;
    using Assets.framework.models.incoming;
    using Assets.framework.models.incoming.pvp;
    using Assets.framework.models.replay_maps;
    using Assets.framework.models.social_connect;
    using assets.framework.models.time;
    using assets.framework.core.repositories;
    using Assets.game.modelsView.pve_maps.zones.battles;
    using Assets.framework.models.pve_maps.zones.battles;
    using UnityEngine;
    
    public class UIOfflineLogView : UiDialogController
    {
        #region UI-objects

        public GameObject ItemViewPrefab;
        public UIGrid Grid;
        public GameObject NoReplay;
        public UIDraggableCamera ViewPortDragCamera;
        public UIViewport ViewPort;
        public Camera ViewPortCamera;

        #endregion

        /// <summary>
        /// Spawned rows; their count drives row naming, frame batching and camera setup.
        /// </summary>
        private readonly List<GameObject> _items = new List<GameObject>();

		protected override void Init()
        {
            // Subscribed before base.Init; PrepareViewPort unsubscribes itself, so it runs only
            // once.
            OnObjectsInitialized += PrepareViewPort;
            base.Init();
            //обновление даты события, чтобы не появлялась пометка "новое"
            HeadLabel.text = Localization.Get("ui-replays");
            double unixTimeDouble = TimeValue.GetUnixTimeDouble();
            // Stored as the string form of the fractional Unix time.
            StateManager.Player.Settings.SetValue("offline_log_ts", unixTimeDouble.ToString());
            DialogBackground.UpdateSize();
            ScreenInfo.OnOrientationChange += OnResolutionChange;
        }

        private void PrepareViewPort()
        {
            OnObjectsInitialized -= PrepareViewPort;
            ViewPort.sourceCamera = StateManager.Display.UIMainCamera;
            // One chained assignment enables the viewport camera, the viewport and the drag camera
            // together.
            ViewPortCamera.enabled = ViewPort.enabled = ViewPortDragCamera.enabled = true;
            if (_items.Count > 0) SetCameraStartPosition();
            // With fewer than four rows, the draggable camera component is destroyed so the list
            // cannot be dragged.
            if (_items.Count < 4) Destroy(ViewPortDragCamera);
        }

        private void SetCameraStartPosition()
        {
            SpringPosition springPosition = ViewPortCamera.GetComponent<SpringPosition>();
            // The spring is disabled so it does not pull the camera away from the position set
            // below.
            if (springPosition != null) springPosition.enabled = false;

            //расчет смещения для ScrollViewCamera
            Vector3 diff = ViewPort.topLeft.localPosition - ViewPort.bottomRight.localPosition;
            // Shift is half the viewport width minus half a cell. For example, a viewport 800 wide
            // with cellWidth 200 gives 400 - 100 = 300, so moving the camera 300 right of the
            // first row's centre aligns that row's left edge with the viewport's left edge.
            var clipRangeXdiv2 = Mathf.Abs(diff.x) / 2;
            var positionShift = clipRangeXdiv2 - Grid.cellWidth / 2;

            Transform tr = ViewPortCamera.transform;
            tr.position = _items[0].transform.position;
            tr.localPosition += Vector3.right * positionShift;
        }

        private void OnResolutionChange()
        {
            DialogBackground.UpdateSize();
        }

        protected override IEnumerator LoadContent()
        {
            yield return new WaitForEndOfFrame();

            List<IncomingPvpItem> items = SortIncomingPvP(StateManager.Player.IncomingPvp);
            
            // The "no replays" object is shown only when the list is empty.
            NoReplay.SetActive(items.Count == 0);

            foreach (IncomingPvpItem record in items)
            {
                // Yields whenever the row count is a multiple of 5 (0, 5, 10...), spreading
                // creation over frames; the first row also waits one frame.
                if (_items.Count % 5 == 0) yield return new WaitForEndOfFrame();
                GameObject instance = StateManager.Display.AddChild(Grid.gameObject, "ui_offline_log_item", false);
                instance.name = "Record_" + _items.Count;
                UIOfflineLogItemView item = instance.GetComponent<UIOfflineLogItemView>();
                item.Init(StateManager, record, record.IsWin, this);
                // Routes drags on the row to the viewport's draggable camera.
                item.DragCamera.draggableCamera = ViewPortDragCamera;

                _items.Add(instance);
            }
            yield return new WaitForEndOfFrame();
            // The grid is repositioned only after all rows exist and a frame has passed.
            Grid.Reposition();
            yield return new WaitForEndOfFrame();
        }

        private List<IncomingPvpItem> SortIncomingPvP(IncomingPvp records)
        {
            List<IncomingPvpItem> list = new List<IncomingPvpItem>();
            foreach (var item in records.Items)
            {
                list.Add(item.Value);
            }
            // Sorted by Ts in descending order, so a record with Ts 200 comes before one with Ts
            // 100.
            list.Sort(((a, b) => b.Ts.CompareTo(a.Ts)));
            return list;
        }

        protected override void OnHide()
        {
            base.OnHide();
            var mainScreen = StateManager.Display.CurrentScreen as UiMainScreenView;
            // The "replays_closed" action is reported only when the main screen is current and has
            // an active mini tutorial.
            if (mainScreen != null && mainScreen.MiniTutorialManager.HasActiveTutorial())
            {
                mainScreen.MiniTutorialManager.ActionMade("replays_closed");
            }
            if (ScreenInfo.OnOrientationChange != null)
                ScreenInfo.OnOrientationChange -= OnResolutionChange;
        }
    }
}
