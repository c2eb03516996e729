/*
 * Shows a scrollable dialog of incoming presents, with one row for each entry a sender has in a
 * present's Income, and keeps it in step with the player's present collection and the social
 * connection. Init subscribes to present Receive/Send events and to connection status changes.
 * LoadContent then fills the allowance label, builds the invite and connect buttons, and spawns
 * rows in a coroutine, while PrepareViewPort sets up the viewport camera once objects are
 * initialized. Rows call back through OnAnimationStart and OnDestroyed, and a removal slides the
 * rows below it up by one cell. The connect flow shows a loading dialog whose hiding is
 * coordinated through flags shared by several callbacks, and OnDestroyed undoes the subscriptions
 * made in Init.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.game.Components.SocialAuth;
using Assets.game.models;
using Assets.game.stateManager;
using Assets.game.views;
using Assets.game.views.Buttons;
using Assets.game.views.rewards;
using Assets.game.views.Widgets;
using assets.framework.core.events;
using Assets.framework.models.friendsEnergy;
using Assets.framework.models.presents;
using Assets.framework.models.rewards;
using Assets.framework.models.social_connect;
using UnityEngine;

namespace Assets.game.Components
{
    public class UiPresentFriend : UiDialogController
    {
        /// <summary>
        /// Kept in grid order: ResetGridPosition uses indices in this list to decide which rows
        /// slide up, and _presents[0] is the row the camera is aligned to.
        /// </summary>
        private readonly List<UiPresentFriendItem> _presents = new List<UiPresentFriendItem>();
        public GameObject EmptyObject;
        public UILabel EmptyObjectDescription;
        public GameObject ConnectObject;
        public UIGrid GridFriends;

        public GameObject UIPlayerRatingViewPrefab;
        public UILabel AllowPresentsLabel;
        public GameObject AddFriendButtonPlacer;
        public GameObject ConnectButtonPlacer;

        public float SpeedMove;
        public UISprite IconEmpty;

        public UIDraggableCamera ViewPortDragCamera;
        public UIViewport ViewPort;
        public Camera ViewPortCamera;

        private bool _isOpenDialog;
        private bool _facebookConnected;
        private bool _isLogging;
        private bool _hideLoadedDialog;
        private bool _isShowLoadedDialog;
        private UiDialogController _dialogLoader;

        /// <summary>
        /// Row budget for InitPresents, decremented once per row and never reset, so one dialog
        /// instance creates at most 60 rows across all presents and senders.
        /// </summary>
        private int _maxCountRecords = 60;

        private Timer _timerDialog;
        private ISocialService _socialService;

        protected override void Init()
        {
            // PrepareViewPort removes itself on its first call, so viewport setup runs only once.
            OnObjectsInitialized += PrepareViewPort;
            base.Init();

            HeadLabel.text = Localization.Get("ui-presents", string.Empty);

            _socialService = StateManager.SocialServices.SocialService;
            // Counts as connected when the service reports a connection, or on any platform that
            // is neither the editor nor mobile; in that case the connect panel never appears.
            _facebookConnected = _socialService.IsConnected() || !Application.isEditor && !Application.isMobilePlatform;

            // Rows are cloned from this prefab under GridFriends, so the prefab is moved to the
            // grid's layer first and every spawned row ends up on that layer.
            if (UIPlayerRatingViewPrefab.layer != GridFriends.gameObject.layer)
            {
                NGUITools.SetLayer(UIPlayerRatingViewPrefab, GridFriends.gameObject.layer);
            }

            // Receive events refresh the allowance label and Send events recheck every row's
            // button; both are detached in OnDestroyed.
            StateManager.Player.Presents.Event.Attach(PresentsCollectionProcess.PresentEvent.Receive, OnReceive, "UiPresentFriend->Init");
            StateManager.Player.Presents.Event.Attach(PresentsCollectionProcess.PresentEvent.Send, OnSend, "UiPresentFriend->Init");

            EmptyObjectDescription.text = Localization.Get("ui-no_messages-description", string.Empty);
            _socialService.OnChangeConnectionStatus += OnFacebookStatusChanged;
        }

        /// <summary>
        /// Hides the connect panel and, if the grid has no children, shows the empty state that
        /// InitPresents leaves hidden while disconnected.
        /// </summary>
        private void OnFacebookStatusChanged(bool isConnected)
        {
            _facebookConnected = true;
            ConnectObject.SetActive(false);

            if (GridFriends.GetChildList().Count == 0)
            {
                IconEmpty.enabled = true;
                EnableEmptyObject(true);
            }
        }

        /// <summary>
        /// Waits for the end of a frame between steps so setup is spread over frames; InitPresents
        /// runs as a nested coroutine, so LoadContent finishes only after every row is built.
        /// </summary>
        protected override IEnumerator LoadContent()
        {
            yield return new WaitForEndOfFrame();
            SetAllowPresentsText();
            yield return new WaitForEndOfFrame();
            InitButtons();
            InitConnectObject();
            yield return StartCoroutine(InitPresents());
        }


        /// <summary>
        /// With rows present, the camera is aligned to the first row; with fewer than 5 rows the
        /// drag component is destroyed, so the list can no longer be dragged.
        /// </summary>
        private void PrepareViewPort()
        {
            OnObjectsInitialized -= PrepareViewPort;
            ViewPort.sourceCamera = StateManager.Display.UIMainCamera;
            ViewPortCamera.enabled = true;
            ViewPort.enabled = true;
            ViewPortDragCamera.enabled = true;
            if (_presents.Count > 0)
            {
                SetCameraStartPosition();
            }

            if (_presents.Count < 5)
            {
                Destroy(ViewPortDragCamera);
            }
        }

        /// <summary>
        /// SpringPosition is disabled so that a running spring cannot pull the camera away from the
        /// position set here.
        /// </summary>
        private void SetCameraStartPosition()
        {
            SpringPosition springPosition = ViewPortCamera.GetComponent<SpringPosition>();
            if (springPosition != null)
            {
                springPosition.enabled = false;
            }

            // Example: a viewport 400 units tall with 100-unit cells gives offset 200 - 50 = 150.
            // The camera centred on the first row moves down 150, so that row's centre sits 50
            // below the top edge and the row lies flush with the top.
            Vector3 viewPortSize = ViewPort.topLeft.localPosition - ViewPort.bottomRight.localPosition;
            float offset = Mathf.Abs(viewPortSize.y) / 2 - GridFriends.cellHeight / 2;
            Transform cameraTransform = ViewPortCamera.transform;
            cameraTransform.position = _presents[0].transform.position;
            cameraTransform.localPosition += Vector3.down * offset;
        }

        private void InitButtons()
        {
            ButtonPlacer buttonPlacer = AddFriendButtonPlacer.GetComponent<ButtonPlacer>();
            // The child key is built from the placer's size and type, joined as
            // "button_<size>_<type>".
            GameObject go = StateManager.Display.AddChild(AddFriendButtonPlacer, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            UiButtonTextController button = go.GetComponent<UiButtonTextController>();
            button.Init(StateManager, buttonPlacer);
            button.TextLabel.text = Localization.Get("ui-invite_friends");
            UIEventListener.Get(go).onClickCustom += OnAddFriendsButtonClick;
        }

        private void InitConnectObject()
        {
            // The connect panel shows only while disconnected; the button is built either way so
            // it is ready if the panel is shown.
            ConnectObject.SetActive(!_facebookConnected);
            ButtonPlacer buttonPlacer = ConnectButtonPlacer.GetComponent<ButtonPlacer>();
            GameObject go = StateManager.Display.AddChild(ConnectButtonPlacer, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            UiButtonTextController button = go.GetComponent<UiButtonTextController>();
            button.Init(StateManager, buttonPlacer);
            button.TextLabel.text = Localization.Get("ui-connect");
            UIEventListener.Get(button.gameObject).onClickCustom += ConnectToFacebook;
        }

        /// <summary>
        /// Walks every present and every sender in its Income, and each element of a sender's list
        /// gets its own row. A sender with three entries produces three rows. Rows are built as
        /// reply rows when the present has a ReplyId.
        /// </summary>
        private IEnumerator InitPresents()
        {
            bool isEven = true;
            foreach (KeyValuePair<string, Present> present in StateManager.Player.Presents)
            {

                Present presentEntity = present.Value;
                foreach (KeyValuePair<string, List<long>> presentsFromUserItem in presentEntity.Income)
                {
                    PresentsEnergy presentsEnergy = StateManager.Player.PresentsEnergy;

                    //дружба закончилась или срок создания реплая вышел
                    //(для бубличных презентов срок не выходит никогда, поэтому ответы на них не сбрасываются)
                    if (!presentsEnergy.CheckSend(presentsFromUserItem.Key) && !string.IsNullOrEmpty(presentEntity.ReplyId))
                    {
                        continue;
                    }

                    for (int i = 0; i < presentsFromUserItem.Value.Count; i++)
                    {
                        // This break leaves only the inner loop; the outer loops keep running but
                        // add no rows once the budget reaches zero.
                        if (_maxCountRecords <= 0)
                        {
                            break;
                        }
                        _maxCountRecords--;
                        GameObject record = NGUITools.AddChild(GridFriends.gameObject, UIPlayerRatingViewPrefab);
                        UiPresentFriendItem item = record.GetComponent<UiPresentFriendItem>();
                        item.Init(StateManager, presentsFromUserItem.Key, presentEntity, true, !string.IsNullOrEmpty(presentEntity.ReplyId));
                        item.OnDestroyed += OnItemDestroy;
                        item.OnAnimationStart += OnAnimationStart;
                        _presents.Add(item);
                        isEven = !isEven;
                        // The index restarts for each sender, so the code yields after rows 0, 5,
                        // 10 … of every sender list, and the first row of each sender also costs a
                        // frame.
                        if (i % 5 == 0)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                            
                    }
                }
            }

            // The empty state appears only when connected, because the connect panel covers that
            // case. Otherwise the grid is laid out and two more frame ends pass before the
            // coroutine completes.
            if (GridFriends.GetChildList().Count == 0 && _facebookConnected)
            {
                IconEmpty.enabled = true;
                EnableEmptyObject(true);
            }
            else
            {
                GridFriends.Reposition();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// The row is moved to the grid's parent, so it is no longer a grid child while its claim
        /// or send animation plays.
        /// </summary>
        private void OnAnimationStart(UiPresentFriendItem item)
        {
            item.transform.SetParent(GridFriends.transform.parent);
        }

        /// <summary>
        /// When enabling, the description key depends on the "pvp_start_e" version check; disabling
        /// returns before the text is touched.
        /// </summary>
        private void EnableEmptyObject(bool enable)
        {
            EmptyObject.SetActive(enable);
            if(!enable)
                return;
            EmptyObjectDescription.text = Localization.Get(StateManager.Player.Versions.Check("pvp_start_e")
                ? "ui-no_messages-description_e"
                : "ui-no_messages-description");
        }

        /// <summary>
        /// Returns true at the first present that has at least one income entry and passes its
        /// ReceiveRequirement. It returns false for an empty collection or when all fail; the check
        /// does not use i, so the inner loop only matters through being non-empty.
        /// </summary>
        private bool CheckAvailablePresents()
        {
            foreach (KeyValuePair<string, Present> present in StateManager.Player.Presents)
            {
                Present presentEntity = present.Value;
                foreach (KeyValuePair<string, List<long>> presentsFromUserItem in presentEntity.Income)
                {
                    for (int i = 0; i < presentsFromUserItem.Value.Count; i++)
                    {
                        if (presentEntity.ReceiveRequirement.Check())
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public void OnReceive(CoreParams param, IModelParams mparam)
        {
            SetAllowPresentsText();
        }

        /// <summary>
        /// A send can make other rows' buttons unavailable; UpdateButtonState only ever switches a
        /// button to Inactive.
        /// </summary>
        public void OnSend(CoreParams param, IModelParams mparam)
        {
            foreach (UiPresentFriendItem presentFriendItem in _presents)
            {
                presentFriendItem.UpdateButtonState();
            }
        }

        /// <summary>
        /// Runs from the row's DestroyItem before its GameObject is destroyed, so the removed row
        /// still gets its button update before it leaves the list.
        /// </summary>
        private void OnItemDestroy(GameObject go)
        {
            foreach (UiPresentFriendItem presentFriendItem in _presents)
            {
                presentFriendItem.UpdateButtonState();
            }
            ResetGridPosition(go.GetComponent<UiPresentFriendItem>());
        }

        /// <summary>
        /// Each row after the removed one springs up by one cellHeight. Example: removing index 2
        /// of 6 moves the rows at old indices 3, 4 and 5, which are now at 2 to 4.
        /// </summary>
        private void ResetGridPosition(UiPresentFriendItem removedGo)
        {
            int removedIndex = _presents.IndexOf(removedGo);
            _presents.Remove(removedGo);
            // Calls CreatePanel on every component of this object and its children that defines
            // it.
            BroadcastMessage("CreatePanel");
            for (int i = removedIndex; i < _presents.Count; i++)
            {
                var posY = _presents[i].transform.localPosition.y + GridFriends.cellHeight;
                SpringPosition.Begin(_presents[i].gameObject, new Vector3(_presents[i].transform.localPosition.x, posY), SpeedMove);
            }
            // Same threshold of 5 as PrepareViewPort: below it dragging is removed and the camera
            // is realigned to the new first row.
            if(_presents.Count == 0)
            {
                if (_facebookConnected)
                {
                    EnableEmptyObject(true);
                    IconEmpty.enabled = true;
                }
            }
            else if (_presents.Count < 5 && ViewPortDragCamera != null)
            {
                if (ViewPortDragCamera != null)
                {
                    Destroy(ViewPortDragCamera);
                }
                
                SetCameraStartPosition();
            }
        }

        /// <summary>
        /// Shows Maximum - Amount over Maximum; for example, maximum 10 and amount 3 display "7/10"
        /// after the localized prefix.
        /// </summary>
        private void SetAllowPresentsText()
        {
            int maximum = StateManager.Player.ExpiringResources["receive_daily_present"].Maximum;
            int amount = StateManager.Player.ExpiringResources["receive_daily_present"].Amount;
            int div = maximum - amount;
            AllowPresentsLabel.text = Localization.Get("ui-allow_presents") + " " + div + "/" + maximum;
        }

        public void OnAddFriendsButtonClick(GameObject go)
        {
            _socialService.ShowInviteBox();
        }

        /// <summary>
        /// Sets _isLogging so that a resume from pause during the login can start the fallback
        /// timer in OnApplicationPause.
        /// </summary>
        private void ConnectToFacebook(GameObject go)
        {
            _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
            _dialogLoader.OnShow += LoadingProgressShow;
            _isLogging = true;
            _socialService.BindAndLogin(true, LoggedSocial, OnBindFacebookComplete);
        }

        /// <summary>
        /// _hideLoadedDialog is true only if a hide was requested before the loader finished
        /// showing; in that case the loader is hidden now, otherwise it is marked as shown.
        /// </summary>
        private void LoadingProgressShow()
        {
            _isShowLoadedDialog = !_hideLoadedDialog;
            if (_hideLoadedDialog && _dialogLoader != null)
            {
                _dialogLoader.Hide();
            }
        }

        /// <summary>
        /// Clears the logging flag and cancels any pending fallback timer, so
        /// OnDisableProgressDialog will not fire.
        /// </summary>
        private void LoggedSocial(bool b)
        {
            _isLogging = false;
            if (_timerDialog != null)
            {
                _timerDialog.Dispose();
            }
        }

        /// <summary>
        /// Unity calls this on pause and resume. A resume while login is still pending starts a
        /// 2-second timer that closes the loader unless LoggedSocial disposes it first.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (!paused && _isLogging)
            {
                _timerDialog = Timer.Create(2, OnDisableProgressDialog, true);
            }
        }

        private void OnDisableProgressDialog()
        {
            _isLogging = false;
            _hideLoadedDialog = !_isShowLoadedDialog;
            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
            }
        }

        /// <summary>
        /// Always closes the loader; the dialog switches to the connected state only when the
        /// result is true.
        /// </summary>
        private void OnBindFacebookComplete(bool obj)
        {
            _hideLoadedDialog = !_isShowLoadedDialog;
            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
            }
            if (obj)
            {
                OnFacebookStatusChanged(true);
            }
        }

        /// <summary>
        /// If the main screen has an active mini tutorial, it reports the "presents_closed" action.
        /// </summary>
        protected override void OnHide()
        {
            base.OnHide();

            UiMainScreenView mainScreenView = StateManager.Display.CurrentScreen as UiMainScreenView;
            if (mainScreenView != null && mainScreenView.MiniTutorialManager.HasActiveTutorial())
            {
                mainScreenView.MiniTutorialManager.ActionMade("presents_closed");
            }
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            _socialService.OnChangeConnectionStatus -= OnFacebookStatusChanged;
            StateManager.Player.Presents.Event.Detach(PresentsCollectionProcess.PresentEvent.Receive, OnReceive);
            StateManager.Player.Presents.Event.Detach(PresentsCollectionProcess.PresentEvent.Send, OnSend);
        }
    }
}
