/*
 * Drives the chat dialog: a scrolling table of message items plus an input field with a send
 * button. AddItem builds one item per message and wires its events, so that opening one item's
 * visit panel closes the others, and a friend visit shows a loading dialog that closes the chat
 * once loading ends. Sending hands the text to OnSendAction. Showing the dialog points a viewport
 * camera at the table and scrolls to the newest item.
 */
using System.Collections.Generic;
using Assets.game.Components;
using Assets.game.views.Buttons;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.game.views.JabberChat
{
    public class UiJabberChatDialog : UiDialogController
    {
        public UIDraggableCamera ViewPortDragCamera;
        public UIViewport ViewPort;
        public Camera ViewPortCamera;
        public UIWidget ItemBounds;
        public UIDragCamera Draggable;
        public UIPanel ItemsPanel;
        public UIWidget Root;
        public UITable ItemsTable;
        public UiButtonTextController SendButton;
        public UIInput Input;
        public System.Action<string> OnSendAction;

        private List<UiJabberChatItem> _items = new List<UiJabberChatItem>();
        private UiDialogController _dialogLoader;

        protected override void Init()
        {
            base.Init();

            // The panel stays off until OnShown, so nothing renders before the viewport is
            // prepared.
            Panel.gameObject.SetActive(false);

            HeadLabel.text = Localization.Get("ui-chat_name");

            UIEventListener.Get(SendButton.gameObject).onClickCustom += OnSendClick;
            EventDelegate.Add(Input.onChange, OnInputChange);
            // Enter in the input sends the message the same way the button does.
            EventDelegate.Add(Input.onSubmit, OnSubmit);
        }

        private void OnSubmit()
        {
            OnSendClick(null);
        }

        private void OnInputChange()
        {
            // Each edit turns newlines into spaces and runs the text through
            // GameHelper.RemoveDiacritics.
            Input.value = Input.value.Replace('\n', ' ');
            Input.value = GameHelper.RemoveDiacritics(Input.value);
        }

        private void OnSendClick([CanBeNull] GameObject go)
        {
            // Empty input is ignored. When the chat is not connected, a red HUD notice appears and
            // the text stays in the field.
            if (Input.value.Length < 1) return;

            if (!StateManager.Display.JabberChatManager.IsConnected)
            {
                StateManager.Display.ShowHUDText(Localization.Get("ui-chat_unvailable"), Color.red,
                    new Vector3(100, 300));
                return;
            }

            // Collapses every open visit panel at once, with no animation, before sending.
            foreach (var item in _items)
            {
                item.HideVisitButton(true);
            }

            Input.value = Input.value.Replace('\n', ' ');
            if (OnSendAction != null) OnSendAction(Input.value);
            Input.value = string.Empty;
        }

        protected override void OnShown()
        {
            base.OnShown();
            UpdateView();
            Panel.gameObject.SetActive(true);
            PrepareViewPort();
            ItemsTable.Reposition();
        }

        private void UpdateView()
        {
            HeadLabel.text = Localization.Get("ui-chat_name");

            foreach (var item in _items)
            {
                item.UpdateView();
            }
        }

        protected override void OnHide()
        {
            base.OnHide();
            Panel.gameObject.SetActive(false);
            // Runs the destroy-related callbacks on hide. Only OnDestroyedDialog is cleared
            // afterwards, so the other callbacks fire again on the next hide.
            if (OnDestroyedDialog != null)
                OnDestroyedDialog();
            if (OnDestroyedDialogLate != null)
                OnDestroyedDialogLate(this);
            if (OnDoDestroyAction != null)
                OnDoDestroyAction();
            if (_onDestroyedView != null) _onDestroyedView(this);

            OnDestroyedDialog = null;
        }

        public void AddItem(Jabber.JabberChatClientMessage message)
        {
            var item = StateManager.Display.AddChild(ItemsTable.gameObject, "UiJabberChatItem");
            var chatItem = item.GetComponent<UiJabberChatItem>();
            chatItem.Init(StateManager, message, ItemsPanel, ViewPortDragCamera);
            chatItem.OnClickAction += OnItemClickAction;
            chatItem.OnFriendClick += OnFriendClick;
            chatItem.OnFriendLoad += OnFriendLoad;

            _items.Add(chatItem);
            ItemsTable.Reposition();

            // Only the player's own messages scroll the view to the newest item.
            if (message.Uid == StateManager.Service.Uid)
            {
                SetCameraStartPosition();
            }
        }

        private void OnItemClickAction(UiJabberChatItem uiJabberChatItem)
        {
            foreach (var chatItem in _items)
            {
                // Every item except the clicked one closes its visit panel with the animation.
                if (chatItem != uiJabberChatItem)
                    chatItem.HideVisitButton(false);
            }
        }

        private void OnFriendClick()
        {
            // Opens the loading dialog once. Further clicks while it exists do nothing.
            if (_dialogLoader == null)
                _dialogLoader = StateManager.Display.ShowDialog("UILoadingBattleDialog");
        }

        private void OnFriendLoad(bool isSuccess)
        {
            // The chat dialog closes after a load attempt ends, whether it succeeded or not, but
            // only if the loading dialog is still open.
            if (_dialogLoader != null)
            {
                _dialogLoader.Hide();
                _dialogLoader = null;
                Hide();
            }
        }

        public void ClearItems()
        {
            // Items are hidden before destruction because an open item's animation object is
            // parented to the panel. Hiding moves it back under the item so it is destroyed along
            // with it.
            foreach (var uiJabberChatItem in _items)
            {
                uiJabberChatItem.HideVisitButton(true);
            }
            foreach (var uiJabberChatItem in _items)
            {
                Destroy(uiJabberChatItem.gameObject);
            }
            _items.Clear();
        }

        private void PrepareViewPort()
        {
            ViewPort.sourceCamera = StateManager.Display.UIMainCamera;
            ViewPortCamera.enabled = true;
            ViewPort.enabled = true;
            ViewPortDragCamera.enabled = true;
            SetCameraStartPosition();
        }

        private void SetCameraStartPosition()
        {
            ViewPortDragCamera.rootForBounds = ItemsTable.transform;
            // A scale of Vector2.up limits drag scrolling to the vertical axis.
            ViewPortDragCamera.scale = Vector2.up;

            var activeCount = 0;

            for (var i = 0; i < ItemsTable.transform.childCount; i++)
            {
                var item = ItemsTable.transform.GetChild(i);
                if (item.gameObject.activeSelf)
                    activeCount++;
            }

            ItemsTable.Reposition();

            if (activeCount > 0)
            {
                var spring = ViewPortCamera.GetComponent<SpringPosition>();
                // The spring is turned off so it cannot pull the camera away from the position set
                // below.
                if (spring != null)
                    spring.enabled = false;

                var cameraPosition = ViewPortCamera.transform;
                var lastItem =
                    ItemsTable.transform.GetChild(ItemsTable.transform.childCount - 1).gameObject.GetComponent
                        <UiJabberChatItem>();
                var lineWidth = ViewPort.topLeft.localPosition - ViewPort.bottomRight.localPosition;
                // Distance from the viewport's vertical centre to the last item's centre, with the
                // item touching the bottom edge. For example, a viewport 400 high and an item 60
                // high give 200 - 30 = 170.
                var shift = Mathf.Abs(lineWidth.y) / 2f - (lastItem.Root.height / 2f);
                cameraPosition.position = ItemsTable.transform.GetChild(ItemsTable.transform.childCount - 1).transform.position;
                // Subtracting Vector3.down moves the camera up by the shift, so the last item sits
                // at the bottom of the viewport.
                cameraPosition.localPosition -= Vector3.down * shift;
            }
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
            if (Input != null)
            {
                // Input may already be destroyed, so the handlers are removed only when it still
                // exists.
                EventDelegate.Remove(Input.onChange, OnInputChange);
                EventDelegate.Remove(Input.onSubmit, OnSubmit);
            }
        }
    }
}
