/*
 * Renders one chat message as a fixed-width, line-wrapped label. It also holds a visit panel with
 * visit, mute and report buttons. Init formats the text, grows the widget height to fit it, and
 * builds the three buttons from placer prefabs. Visit-button events are forwarded through
 * OnFriendClick and OnFriendLoad, and toggling the panel reports through OnClickAction so the
 * owning dialog can close the other items. While open, the panel's animation object is parented to
 * the scroll panel. When closed, it returns under this item's Root.
 */
using System;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.JabberChat
{
    public class UiJabberChatItem : MonoBehaviour
    {
        public UIWidget Root;
        public UIDragCamera DragCamera;
        public UILabel MessageLabel;
        public Animation VisitObjAnimation;
        public GameObject VisitObjRoot;
        public int MaxRowLength;
        public UiGetFriendViewButton GetFriendViewButton;
        public GameObject VisitRoot;
        public GameObject VisitButtonPlacer;
        public GameObject MuteButtonPlacer;
        public GameObject ReportButtonPlacer;
        public Color PlayerTextColor;
        public Action<UiJabberChatItem> OnClickAction;
        public Action<bool> OnFriendLoad;
        public Action OnFriendClick;

        /// <summary>
        /// True between ShowVisitButton and HideVisitButton. Both methods check it, so repeated
        /// calls do nothing.
        /// </summary>
        private bool _visitIsOpened;
        private StateManager _stateManager;
        private Jabber.JabberChatClientMessage _message;
        private UIPanel _panel;
        private UiButtonTextController _visitButtonController;
        private UiButtonTextController _muteButtonController;
        private UiButtonTextController _reportButtonController;

        public void Init(StateManager stateManager, Jabber.JabberChatClientMessage message, UIPanel panel, UIDraggableCamera draggableCamera)
        {
            _stateManager = stateManager;
            _message = message;
            _panel = panel;
            DragCamera.draggableCamera = draggableCamera;

            // The player's own messages are drawn in PlayerTextColor.
            if (_message.Uid == _stateManager.Service.Uid)
            {
                MessageLabel.color = PlayerTextColor;
            }

            var text = "[" + message.UserName + "] : " + message.Text;
            // Rows counts only full lines. For example, MaxRowLength 30 and a 95-character text
            // give floor(3.17) = 3.
            var rows = Mathf.FloorToInt(text.Length / (float)MaxRowLength);

            if (rows > 1)
            {
                // Each row beyond the first adds half the base height. For example, a base height
                // of 40 and 3 rows give 40 + 20 * 2 = 80.
                Root.SetDimensions(Root.width, Root.height + (Root.height/2)*(rows - 1));
            }

            var formatedText = string.Empty;

            // A newline is inserted after every MaxRowLength characters, so a 60-character text
            // with MaxRowLength 30 ends in a newline.
            for (var i = 0; i < text.Length; i++)
            {
                formatedText += text[i];
                if ((i + 1)%MaxRowLength == 0)
                {
                    formatedText += "\n";
                }
            }

            // Drops the newline left when the length is an exact multiple of MaxRowLength. The
            // prefix "[" and "] : " keeps the text non-empty, so the last index always exists.
            if (formatedText[formatedText.Length - 1] == '\n')
            {
                formatedText = formatedText.Remove(formatedText.Length - 1);
            }

            MessageLabel.text = formatedText;
            InitButtons();
        }

        private void InitButtons()
        {
            var buttonPlacer = VisitButtonPlacer.GetComponent<ButtonPlacer>();
            // The button prefab name is built as "button_<size>_<type>" from the placer's
            // settings.
            _visitButtonController =
                _stateManager.Display.AddChild(VisitButtonPlacer.gameObject, "button_" + buttonPlacer.ButtonSize + "_" +buttonPlacer.ButtonType, true).GetComponent<UiButtonTextController>();
            // UIDragScrollView lets a drag that starts on the button still scroll the chat list.
            _visitButtonController.gameObject.AddComponent<UIDragScrollView>();
            _visitButtonController.Init(_stateManager, buttonPlacer);
            _visitButtonController.TextLabel.text = Localization.Get("ui-rating_button_see");
            // A click on the visit button goes straight to the friend view button, whose click and
            // load events are relayed upward below.
            UIEventListener.Get(_visitButtonController.gameObject).onClickCustom += GetFriendViewButton.OnGetFriendViewClicked;
            GetFriendViewButton.Init(_stateManager, _message.Uid, _message.Rating);
            GetFriendViewButton.SetButtonActive(true);
            GetFriendViewButton.OnLoadFriend += OnLoadFriend;
            GetFriendViewButton.OnClickButton += OnGetFriendClickButton;

            buttonPlacer = MuteButtonPlacer.GetComponent<ButtonPlacer>();
            _muteButtonController =
                _stateManager.Display.AddChild(MuteButtonPlacer.gameObject, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType, true).GetComponent<UiButtonTextController>();
            _muteButtonController.gameObject.AddComponent<UIDragScrollView>();
            _muteButtonController.Init(_stateManager, buttonPlacer);
            _muteButtonController.TextLabel.text = Localization.Get("ui-chat_mute");
            UIEventListener.Get(_muteButtonController.gameObject).onClickCustom += OnMuteClick;

            buttonPlacer = ReportButtonPlacer.GetComponent<ButtonPlacer>();
            _reportButtonController =
                _stateManager.Display.AddChild(ReportButtonPlacer.gameObject, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType, true)
                    .GetComponent<UiButtonTextController>();
            _reportButtonController.gameObject.AddComponent<UIDragScrollView>();
            _reportButtonController.Init(_stateManager, buttonPlacer);
            _reportButtonController.TextLabel.text = Localization.Get("ui-chat_report");
            UIEventListener.Get(_reportButtonController.gameObject).onClickCustom += OnReportClick;
        }

        private void OnGetFriendClickButton()
        {
            // The friend button is deactivated on click. UpdateView switches it back on when the
            // dialog is shown again.
            GetFriendViewButton.SetButtonActive(false);
            if(OnFriendClick != null)
                OnFriendClick();
        }

        private void OnLoadFriend(bool load)
        {
            if(OnFriendLoad != null)
                OnFriendLoad(load);
        }

        public void UpdateView()
        {
             // Re-reads the localized labels so a language change applies when the dialog is shown
             // again.
             _visitButtonController.TextLabel.text = Localization.Get("ui-rating_button_see");
            _muteButtonController.TextLabel.text = Localization.Get("ui-chat_mute");
            _reportButtonController.TextLabel.text = Localization.Get("ui-chat_report");
            GetFriendViewButton.SetButtonActive(true);
        }

        private void OnMuteClick(GameObject go)
        {
            // Muting asks the chat manager to mute this message's sender. A confirmation appears
            // and the panel closes with the animation.
            _stateManager.Display.JabberChatManager.MuteUser(_message.Uid);
            _stateManager.Display.ShowHUDText(Localization.Get("ui-chat_player_muted"), Color.white, new Vector3(100, 300, 0));

            HideVisitButton();
        }

        private void OnReportClick(GameObject go)
        {
            // Reporting only shows a confirmation and closes the panel. No call to the chat
            // manager is made here.
            _stateManager.Display.ShowHUDText(Localization.Get("ui-chat_message_sent"), Color.white, new Vector3(100, 300, 0));

            HideVisitButton();
        }

        private void OnClick(GameObject go)
        {
            // Messages with no sender uid, and the player's own messages, never open the visit
            // panel.
            if (string.IsNullOrEmpty(_message.Uid))
            {
                return;
            }
            if (_message.Uid == _stateManager.Service.Uid)
            {
                return;
            }

            if (_visitIsOpened)
            {
                HideVisitButton();
            }
            else
            {
                ShowVisitButton();
            }

            // Notifies the owner after toggling, so the dialog can close every other item's panel.
            if (OnClickAction != null)
                OnClickAction(this);
        }

        private void ShowVisitButton()
        {
            if (!_visitIsOpened)
            {
                // Moves the animation object under the scroll panel, and MarkParentAsChanged makes
                // NGUI re-find the panel for its widgets.
                VisitObjAnimation.transform.SetParent(_panel.transform);
                NGUITools.MarkParentAsChanged(_panel.gameObject);
                VisitRoot.SetActive(true);
                VisitObjAnimation.Play("RatingView_Visit_Appear");
                _visitIsOpened = true;
            }
        }

        public void HideVisitButton(bool immediately = false)
        {
            if (_visitIsOpened)
            {
                if (immediately)
                {
                    // Immediate hide switches VisitRoot off with no animation. ShowVisitButton
                    // switches it back on.
                    VisitRoot.SetActive(false);
                }
                else
                {
                    VisitObjAnimation.Play("RatingView_Visit_Disappear");
                }
                _visitIsOpened = false;
                // The animation object returns under Root in both branches. An immediate hide that
                // leaves the panel open is what lets the dialog destroy items safely.
                VisitObjAnimation.transform.SetParent(Root.transform);
                NGUITools.MarkParentAsChanged(_panel.gameObject);
            }
        }
    }
}
