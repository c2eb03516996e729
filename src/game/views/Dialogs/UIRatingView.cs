/*
 * Shows a leaderboard dialog with a world tab and a friends tab. Each tab is a list of row views
 * built from rating data in StateManager, placed into one shared grid and scrolled by a separate
 * viewport camera. Init registers a one-shot viewport setup and reads the social service;
 * LoadContent then builds the dialog and opens the world tab, which loads its rows. Each tab's
 * rows are created on first display, and later tab switches only show or hide them. Clicking a
 * row's button locks every row button and shows a loader until the row reports back through
 * OnLoadFriend.
 */
using Assets.framework.models.ratings;
using Assets.game.Components;
using Assets.game.views.Buttons;

namespace Assets.game.views.Dialogs
{
    using game.Components.SocialAuth;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class UIRatingView : UiDialogController
    {
        /// <summary>
        /// Template instantiated once per leaderboard row; UpdateView first moves it to the grid's
        /// layer.
        /// </summary>
        public GameObject RatingRecordViewPrefab;
        public UIGrid RecordsGrid;
        public GameObject WorldCatBtn;
        public GameObject FriendsCatBtn;

        public GameObject ConnectObject;
        public GameObject ConnectButtonPlacer;
        public GameObject DragObject;
        public UIDraggableCamera ViewPortDragCamera;
        public UIViewport ViewPort;
        public Camera ViewPortCamera;
        public UILabel ConnectHeaderLabel;

        /// <summary>
        /// Row views of each tab, all parented to RecordsGrid; only one list is active at a time,
        /// and OnHide calls OnDestroy on every row in both.
        /// </summary>
        private List<UIRatingRecordView> _worldRatingRecords;
        private List<UIRatingRecordView> _friendsRatingRecords;

        private UISprite _worldCatBtnSprite;
        private UISprite _friendsCatBtnSprite;
        private UILabel _worldCatBtnLabel;
        private UILabel _friendsCatBtnLabel;

        /// <summary>
        /// Set once a tab's rows are built, so switching back does not build duplicates; the
        /// friends flag stays false while the connect prompt is shown, so the load is retried on
        /// the next visit.
        /// </summary>
        private bool _friendIsLoaded;
        private bool _worldIsLoaded;
        /// <summary>
        /// Player's row index in the world list, lowered by 2 when above 2; only LoadWorld sets it.
        /// </summary>
        private int _playerWorldPosition;
        private bool _facebookConnected;
        /// <summary>
        /// Loader shown during social login or while a row's action runs; OnClickButton opens a new
        /// one only when this is null.
        /// </summary>
        private UiDialogController _dialogLoader;

        private bool _isScrollUpdate;
        private ISocialService _socialService;

        protected override void Init()
        {
            // PrepareViewPort is subscribed before base.Init runs and removes itself on its first
            // call.
            OnObjectsInitialized += PrepareViewPort;

            _socialService = StateManager.SocialServices.SocialService;

            ConnectHeaderLabel.text = string.Format(Localization.Get("ui-connect-title"),_socialService.DisplayName);

            base.Init();
        }

        /// <summary>
        /// Runs as a coroutine but finishes in one step; the orientation handler added here is
        /// removed in OnHide.
        /// </summary>
        protected override IEnumerator LoadContent()
        {
            _facebookConnected = _socialService.IsConnected();
            UpdateView();
            DialogBackground.UpdateSize();
            ScreenInfo.OnOrientationChange += OnResolutionChange;
            yield break;
        }

        /// <summary>
        /// Unsubscribes first so it runs once, then points the viewport at the main UI camera,
        /// enables the viewport and drag cameras, and aligns the camera to the world list.
        /// </summary>
        private void PrepareViewPort()
        {
            OnObjectsInitialized -= PrepareViewPort;
            ViewPort.sourceCamera = StateManager.Display.UIMainCamera;
            ViewPortCamera.enabled = true;
            ViewPort.enabled = true;
            ViewPortDragCamera.enabled = true;
            SetCameraStartPosition(_worldRatingRecords);
        }

        /// <summary>
        /// Places the scroll camera so the first row sits at the top of the viewport. Example: a
        /// viewport 600 units tall with cellHeight 100 gives 600/2 - 100/2 = 250, so the camera
        /// drops 250 below row one's center and that row ends flush with the top edge. An empty
        /// list leaves the camera where it is.
        /// </summary>
        private void SetCameraStartPosition(List<UIRatingRecordView> records)
        {
            if (records.Count > 0)
            {
                var cenPortPosScrollComponent = ViewPortCamera.GetComponent<SpringPosition>();
                // Turns off any SpringPosition so it cannot move the camera away from the position
                // set below.
                if (cenPortPosScrollComponent != null) cenPortPosScrollComponent.enabled = false;

                var viewSize = ViewPort.topLeft.localPosition - ViewPort.bottomRight.localPosition;

                var height = viewSize.y;
                height = Mathf.Abs(height)/2 - RecordsGrid.cellHeight/2;

                var camTransform = ViewPortCamera.transform;
                camTransform.position = records[0].transform.position;
                camTransform.localPosition += Vector3.down * height;
            }
            // Dragging is enabled only with seven or more rows; six or fewer, including an empty
            // list, keep the list fixed.
            SetActiveDrag(records, records.Count>6);
        }

        /// <summary>
        /// DragObject and every row must carry a UIDragCamera, or GetComponent returns null and the
        /// assignment throws.
        /// </summary>
        private void SetActiveDrag(List<UIRatingRecordView> records, bool isActive)
        {
            DragObject.GetComponent<UIDragCamera>().enabled = isActive;
            foreach (var recordView in records)
            {
                recordView.GetComponent<UIDragCamera>().enabled = isActive;
            }
        }

        private void OnResolutionChange()
        {
            DialogBackground.UpdateSize();
        }

        /// <summary>
        /// Click handler of the connect button; the loader stays up until OnBindComplete hides it.
        /// </summary>
        private void ConnectToFacebook(GameObject go)
        {
            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
            _socialService.BindAndLogin(true,null,OnBindComplete);
        }

        /// <summary>
        /// On success, marks the session connected and switches to the friends tab, which then
        /// loads its rows; on failure, only the loader is hidden.
        /// </summary>
        private void OnBindComplete(bool obj)
        {
            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
            }
            if (obj)
            {
                _facebookConnected = true;
                EnableFriendsCategory();
            }
        }

        /// <summary>
        /// Resets both row lists, labels the tab buttons, opens the world tab, and builds the
        /// connect button inside ConnectButtonPlacer.
        /// </summary>
        private void UpdateView()
        {
            ConnectObject.SetActive(false);
            HeadLabel.text = Localization.Get("ui-rating");

            _worldRatingRecords = new List<UIRatingRecordView>();
            _friendsRatingRecords = new List<UIRatingRecordView>();

            // Rows inherit the prefab's layer, so the prefab is moved to the grid's layer before
            // any row is created.
            if (RatingRecordViewPrefab.layer != RecordsGrid.gameObject.layer)
            {
                NGUITools.SetLayer(RatingRecordViewPrefab, RecordsGrid.gameObject.layer);
            }

            _worldCatBtnSprite = WorldCatBtn.GetComponentInChildren<UISprite>();
            _friendsCatBtnSprite = FriendsCatBtn.GetComponentInChildren<UISprite>();
            _worldCatBtnLabel = WorldCatBtn.GetComponentInChildren<UILabel>();
            _friendsCatBtnLabel = FriendsCatBtn.GetComponentInChildren<UILabel>();

            _worldCatBtnLabel.text = Localization.Get("ui-rating_tab_world");
            _friendsCatBtnLabel.text = Localization.Get("ui-rating_tab_friends");

            // Builds the world rows now, since the world tab is the one shown first.
            EnableWorldCategory(false);

            var bp = ConnectButtonPlacer.GetComponent<ButtonPlacer>();
            // The button prefab is picked by a name built from the placer's size and type, and is
            // not taken from the pool.
            var bc = StateManager.Display.AddChild(ConnectButtonPlacer, "button_" + bp.ButtonSize + "_" + bp.ButtonType, loadFromPool: false).GetComponent<UiButtonIconTextController>();

            bc.Init(StateManager, bp);

            bc.MiddleTextLabel.text = string.Format(Localization.Get("ui-connect-title"), _socialService.DisplayName);
            FillConnectToFbButton(bc);

            UIEventListener.Get(bc.gameObject).onClickCustom += ConnectToFacebook;

            // Raises the button's draw depth above widgets of lower depth, such as the tab sprites
            // at 2 and 4.
            bc.gameObject.GetComponent<UIWidget>().depth = 20;
        }

        /// <summary>
        /// Builds the world rows by repeated selection: each pass scans every entry for the highest
        /// score whose key is not yet used and whose user is not the player, so the work grows with
        /// passes times entries. Ties go to the first entry met in dictionary order. The player is
        /// inserted just before the first entry that scores below them. Example: with the player at
        /// 50 and scores 80, 60, 40, the rows are 1: 80, 2: 60, 3: player, 4: 40.
        /// </summary>
        private void LoadWorld()
        {
            _worldRatingRecords = new List<UIRatingRecordView>();

            var playerPosition = 0;
            Dictionary<string, TopRating> topRatings = null;

            // The version flag selects experience values and experience ratings; otherwise the pvp
            // resource and pvp ratings are ranked.
            if (StateManager.Player.Versions.Check("pve_start_a"))
            {
                playerPosition = StateManager.Player.Experiences["experience"].Amount;
                topRatings = StateManager.Ratings.TopExperienceRatings;
            }
            else
            {
                playerPosition = StateManager.Player.StaticResources["pvp"].Amount;
                topRatings = StateManager.Ratings.TopRatings;
            }

            var playerIsAdd = false;
            var rowIndex = 1;
            var rowAlt = false;
            var ids = new List<string>();

            // At most 100 passes, and never more than the number of entries.
            for (var i = 0; i < topRatings.Count && i<100; i++)
            {
                var currentKey = string.Empty;
                // Starting at -1 means any entry with a score of 0 or more can be picked.
                var currentScore = -1;

                foreach (var topRating in topRatings)
                {
                    if (topRating.Value.Score > currentScore && !ids.Contains(topRating.Key) && topRating.Value.UserId != StateManager.Player.Id)
                    {
                        currentKey = topRating.Key;
                        currentScore = topRating.Value.Score;
                    }
                }

                if (!string.IsNullOrEmpty(currentKey) && topRatings[currentKey].UserId != StateManager.Player.Id)
                {
                    // The player row takes the current rank and pushes the picked entry one rank
                    // down.
                    if (currentScore < playerPosition && !playerIsAdd)
                    {

                        var rr = NGUITools.AddChild(RecordsGrid.gameObject, RatingRecordViewPrefab);
                        rr.name = "Player";
                        var playerRecord = rr.GetComponent<UIRatingRecordView>();
                        playerRecord.Init(StateManager, StateManager.Player.Id, playerPosition, rowIndex, true, OnClickButton, OnLoadFriend, rowAlt);
                        _worldRatingRecords.Add(playerRecord);
                        ids.Add(StateManager.Player.Id);
                        playerIsAdd = true;
                        rowAlt = !rowAlt;

                        _playerWorldPosition = rowIndex;

                        rowIndex++;
                    }

                    // Entries scoring 0 are neither shown nor added to ids, so once the best
                    // remaining score is 0, every later pass adds nothing.
                    if (currentScore > 0)
                    {
                        // On the last pass with the player still unplaced, the hundredth entry is
                        // dropped and the player row appended after the loop is shown instead.
                        if (i == 99 && !playerIsAdd)
                        {
                            continue;
                        }

                        var ratingRecord = NGUITools.AddChild(RecordsGrid.gameObject, RatingRecordViewPrefab);
                        // Names are zero-padded to two digits; for example, pass 7 gives
                        // WorldRatingRecord_07.
                        ratingRecord.name = "WorldRatingRecord_" + (i >= 10 ? i.ToString() : "0" + i);
                        var recordView = ratingRecord.GetComponent<UIRatingRecordView>();
                        recordView.Init(StateManager, topRatings[currentKey].UserId, topRatings[currentKey].Score, rowIndex, false, OnClickButton, OnLoadFriend, rowAlt);
                        _worldRatingRecords.Add(recordView);
                        ids.Add(currentKey);

                        rowAlt = !rowAlt;
                        rowIndex++;
                    }
                }
            }

            // A player the loop did not place goes last, with rank -1.
            if (!playerIsAdd)
            {
                var rr = NGUITools.AddChild(RecordsGrid.gameObject, RatingRecordViewPrefab);
                rr.name = "Player";
                var playerRecord = rr.GetComponent<UIRatingRecordView>();
                playerRecord.Init(StateManager, StateManager.Player.Id, playerPosition, -1, true, OnClickButton, OnLoadFriend, rowAlt);
                _worldRatingRecords.Add(playerRecord);
                ids.Add(StateManager.Player.Id);
                _playerWorldPosition = rowIndex;
            }

            foreach (var uiRatingRecordView in _worldRatingRecords)
            {
                uiRatingRecordView.SetButtonActive(true);
            }

            _worldIsLoaded = true;

            // Example: a player at row 5 is stored as 3; values of 1 and 2 stay unchanged.
            if (_playerWorldPosition > 2)
            {
                _playerWorldPosition -= 2;
            }

            // Every row drags the shared viewport camera.
            foreach (var uiRatingRecordView in _worldRatingRecords)
            {
                uiRatingRecordView.GetComponent<UIDragCamera>().draggableCamera = ViewPortDragCamera;
            }
        }

        /// <summary>
        /// Works like LoadWorld over the friend ratings, ranking by each entry's Rating with no row
        /// cap. In the editor or on mobile without a social connection, it only shows the connect
        /// prompt and builds no rows.
        /// </summary>
        private void LoadFirends()
        {
            // Other platforms build the list whatever the connection state.
            if ((Application.isEditor || Application.isMobilePlatform) && !_facebookConnected)
            {
                ConnectObject.SetActive(true);
            }
            else
            {
                var playerPosition = 0;

                Dictionary<string, FriendRating> topRatings = null;

                if (StateManager.Player.Versions.Check("pve_start_a"))
                {
                    playerPosition = StateManager.Player.Experiences["experience"].Amount;
                    topRatings = StateManager.Ratings.FriendsExperienceRatings;
                }
                else
                {
                    playerPosition = StateManager.Player.StaticResources["pvp"].Amount;
                    topRatings = StateManager.Ratings.FriendsPvpRatings;
                }

                var ids = new List<string>();
                var playerIsAdd = false;
                var rowAlt = false;
                var curRating = 1;

                for (var i = 0; i < topRatings.Count; i++)
                {
                    var currentKey = string.Empty;
                    var currentScore = -1;

                    foreach (var topRating in topRatings)
                    {
                        var score = topRating.Value.Rating;
                        if (score > currentScore && !ids.Contains(topRating.Key))
                        {
                            currentKey = topRating.Key;
                            currentScore = score;
                        }
                    }

                    // As in LoadWorld, the player row goes just before the first friend rated
                    // below the player and takes that rank.
                    if (currentScore < playerPosition && !playerIsAdd)
                    {
                        var rr = NGUITools.AddChild(RecordsGrid.gameObject, RatingRecordViewPrefab);
                        rr.name = "PlayerRatingRecord";
                        var playerRecord = rr.GetComponent<UIRatingRecordView>();
                        playerRecord.Init(StateManager, StateManager.Player.Id, playerPosition, curRating, true, OnClickButton, OnLoadFriend, rowAlt);

                        _friendsRatingRecords.Add(playerRecord);
                        ids.Add(StateManager.Player.Id);

                        rowAlt = !rowAlt;
                        playerIsAdd = true;
                        curRating++;
                    }

                    // Zero ratings are skipped here, as in LoadWorld.
                    if (currentScore > 0)
                    {
                        var rr = NGUITools.AddChild(RecordsGrid.gameObject, RatingRecordViewPrefab);
                        rr.name = "FriendsRatingRecord_" + (i >= 10 ? i.ToString() : "0" + i);
                        var ratingRecords = rr.GetComponent<UIRatingRecordView>();

                        ratingRecords.Init(StateManager, topRatings[currentKey].UserId, topRatings[currentKey].Rating, curRating, false, OnClickButton, OnLoadFriend, rowAlt);
                        _friendsRatingRecords.Add(ratingRecords);
                        ids.Add(currentKey);
                        rowAlt = !rowAlt;
                        curRating++;
                    }
                }

                // A player with no friends listed, or rated at or below the lowest friend, is
                // appended with rank -1.
                if (!playerIsAdd)
                {
                    var rr = NGUITools.AddChild(RecordsGrid.gameObject, RatingRecordViewPrefab);
                    rr.name = "PlayerRatingRecord";
                    var playerRecord = rr.GetComponent<UIRatingRecordView>();
                    playerRecord.Init(StateManager, StateManager.Player.Id, playerPosition, -1, true, OnClickButton, OnLoadFriend, rowAlt);
                    _friendsRatingRecords.Add(playerRecord);
                    ids.Add(StateManager.Player.Id);
                }

                foreach (var uiRatingRecordView in _friendsRatingRecords)
                {
                    uiRatingRecordView.SetButtonActive(true);
                }

                _friendIsLoaded = true;
            }

            // Runs in both branches; while the prompt is shown, the list may be empty.
            foreach (var uiRatingRecordView in _friendsRatingRecords)
            {
                uiRatingRecordView.GetComponent<UIDragCamera>().draggableCamera = ViewPortDragCamera;
            }
        }

        /// <summary>
        /// Row button callback: locks every row button in both tabs so no second action starts, and
        /// opens a loader unless one is already held.
        /// </summary>
        private void OnClickButton()
        {
            foreach (var uiRatingRecordView in _friendsRatingRecords)
            {
                uiRatingRecordView.SetButtonActive(false);
            }
            foreach (var uiRatingRecordView in _worldRatingRecords)
            {
                uiRatingRecordView.SetButtonActive(false);
            }

            if (_dialogLoader == null)
            {
                _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
            }
        }

        /// <summary>
        /// Completion of a row action: success closes the whole rating dialog, and failure unlocks
        /// all row buttons.
        /// </summary>
        private void OnLoadFriend(bool isSuccess)
        {
            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
                // Cleared so the next row click can open a fresh loader.
                _dialogLoader = null;
            }
            if (isSuccess)
            {
                Hide();
            }
            else
            {
                foreach (var uiRatingRecordView in _friendsRatingRecords)
                {
                    uiRatingRecordView.SetButtonActive(true);
                }
                foreach (var uiRatingRecordView in _worldRatingRecords)
                {
                    uiRatingRecordView.SetButtonActive(true);
                }
            }
        }

        /// <summary>
        /// Shows the friends tab, loading it on first use, and styles its button as active; the
        /// connect prompt stays visible until a login succeeds.
        /// </summary>
        public void EnableFriendsCategory()
        {
            ConnectObject.SetActive(!_facebookConnected);

            if (!_friendIsLoaded) LoadFirends();

            SetCategoryActive(_friendsRatingRecords, true);
            SetCategoryActive(_worldRatingRecords, false);

            // The active tab sprite gets the higher depth so it draws over the inactive one.
            _friendsCatBtnSprite.depth = 4;
            _worldCatBtnSprite.depth = 2;
            _friendsCatBtnSprite.color = Color.white;
            _worldCatBtnSprite.color = Color.gray;
            _worldCatBtnLabel.color = new Color32(80, 45, 10, 255);
            _worldCatBtnLabel.effectStyle = UILabel.Effect.None;
            _friendsCatBtnLabel.color = Color.white;
            _friendsCatBtnLabel.effectStyle = UILabel.Effect.ShadowOutline;
            _friendsCatBtnLabel.effectColor = new Color32(80, 45, 10, 255);
            // Re-lays the grid after the visibility change, before the camera is aligned to the
            // first row.
            RecordsGrid.Reposition();

            SetCameraStartPosition(_friendsRatingRecords);
        }

        /// <summary>
        /// Tells an active mini tutorial on the main screen that the rating dialog closed, calls
        /// OnDestroy on every row, and drops the orientation handler added in LoadContent.
        /// </summary>
        protected override void OnHide()
        {
            base.OnHide();
            var screen = StateManager.Display.CurrentScreen as UiMainScreenView;

            if (screen != null && screen.MiniTutorialManager.HasActiveTutorial())
            {
                screen.MiniTutorialManager.ActionMade("rating_closed");
            }

            foreach (var uiRatingRecordView in _friendsRatingRecords) uiRatingRecordView.OnDestroy();
            foreach (var uiRatingRecordView in _worldRatingRecords) uiRatingRecordView.OnDestroy();

            if (ScreenInfo.OnOrientationChange != null) ScreenInfo.OnOrientationChange -= OnResolutionChange;
        }

        /// <summary>
        /// World-tab counterpart of EnableFriendsCategory; the world tab needs no social login, so
        /// the connect prompt is always hidden.
        /// </summary>
        public void EnableWorldCategory(bool resetScroll = true)
        {
            ConnectObject.SetActive(false);
            if (!_worldIsLoaded)
            {
                LoadWorld();
            }

            SetCategoryActive(_friendsRatingRecords, false);
            SetCategoryActive(_worldRatingRecords, true);

            _friendsCatBtnSprite.depth = 2;
            _worldCatBtnSprite.depth = 4;
            _friendsCatBtnSprite.color = Color.gray;
            _worldCatBtnSprite.color = Color.white;
            _friendsCatBtnLabel.color = new Color32(80, 45, 10, 255);
            _friendsCatBtnLabel.effectStyle = UILabel.Effect.None;
            _worldCatBtnLabel.color = Color.white;
            _worldCatBtnLabel.effectStyle = UILabel.Effect.ShadowOutline;
            _worldCatBtnLabel.effectColor = new Color32(80, 45, 10, 255);
            RecordsGrid.Reposition();

            SetCameraStartPosition(_worldRatingRecords);
        }

        /// <summary>
        /// Hidden rows also get HideVisitButton(true).
        /// </summary>
        private void SetCategoryActive(List<UIRatingRecordView> records, bool active)
        {
            foreach (var record in records)
            {
                record.gameObject.SetActive(active);
                if (!active)
                {
                    record.HideVisitButton(true);
                }
            }
        }
    }
}
