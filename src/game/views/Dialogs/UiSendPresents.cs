/*
 * Runs a dialog for sending presents, or asking friends when the "type" param is "request", to
 * friends who use the app. LoadContent waits one frame, builds the Send and Select All buttons,
 * then runs LoadFriends, which adds up to 20 rows for friends the presents energy allows. Search
 * input goes to OnInput, which shows or hides the existing rows by name prefix instead of
 * reloading them. Every row toggle is wired to CheckSendButtonActivity, which sets Send visibility
 * and the select-all state from the visible rows. SendAll drops the rows that sent and closes the
 * dialog once none are left.
 */
using Assets.framework.models.friendsEnergy;
using Assets.framework.models.presents;
using Assets.game.Components;
using Assets.game.Components.SocialAuth;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiSendPresents : UiDialogController
    {
        public UIScrollView ScrollFriends;
        public UIGrid GridFriends;

        public GameObject SendAllButtonPlacer;
        public GameObject SelectAllButtonPlacer;

        public UILabel FindLabel;

        private List<UiSendPresentsItem> _friendsList;
        private string _type;
        private bool _isRequest;
        /// <summary>
        /// Starts true, and SelectAll flips it before applying it, so a first click with this value
        /// unchecks every row; CheckSendButtonActivity recomputes it after any toggle change.
        /// </summary>
        private bool _isAllSelected = true;
        /// <summary>
        /// Set while SelectAll assigns toggles one by one; each assignment fires onChange, and
        /// without this guard CheckSendButtonActivity would recompute _isAllSelected partway
        /// through the loop.
        /// </summary>
        private bool _selectAllInProgress;
        private UiButtonIconTextController _selectAllButtonController;

        protected override void Init()
        {
            base.Init();

            // A missing "type" becomes an empty string, which selects send-presents mode and its
            // title.
            _type = !Param.ContainsKey("type") ? string.Empty : (string)Param["type"];
            _isRequest = _type == "request";

            HeadLabel.text = Localization.Get(_type == "request" ? "ui-ask_friends" : "ui-send_presents_title");

            _friendsList = new List<UiSendPresentsItem>();
        }

        protected override System.Collections.IEnumerator LoadContent()
        {
            yield return new WaitForEndOfFrame();

            InitButtons();

            yield return StartCoroutine(LoadFriends());
        }

        private void InitButtons()
        {
            var buttonPlacer = SendAllButtonPlacer.GetComponent<ButtonPlacer>();
            var btnSend = StateManager.Display.AddChild(SendAllButtonPlacer, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType).GetComponent<UiButtonTextController>();
            btnSend.GetComponent<UiButtonController>().Init(StateManager, buttonPlacer);
            btnSend.TextLabel.text = Localization.Get("ui-send");

            UIEventListener.Get(btnSend.gameObject).onClickCustom += SendAll;

            buttonPlacer = SelectAllButtonPlacer.GetComponent<ButtonPlacer>();
            _selectAllButtonController = StateManager.Display.AddChild(SelectAllButtonPlacer, "button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType).GetComponent<UiButtonIconTextController>();
            _selectAllButtonController.GetComponent<UiButtonController>().Init(StateManager, buttonPlacer);
            _selectAllButtonController.TextLabel.text = Localization.Get("ui-select_all");

            var contentView = StateManager.Views.ContentsView["TopList_CheckboxON"];
            _selectAllButtonController.Icon.atlas = StateManager.Display.LoadAtlas(contentView);
            _selectAllButtonController.Icon.spriteName = contentView.Sprite;

            UIEventListener.Get(_selectAllButtonController.gameObject).onClickCustom += SelectAll;
        }

        /// <summary>
        /// Adds a row for each friend that the presents energy allows, in the order the social
        /// service returns them. The counter counts only rows that are added, so the limit is 20
        /// rows, not 20 friends checked.
        /// </summary>
        private System.Collections.IEnumerator LoadFriends(string mask = null)
        {
            var facebookService = StateManager.SocialServices.SocialService;

            var allFriends = facebookService.GetRandomFriends(TypeUsers.App, null, mask);
            var energy = StateManager.Player.PresentsEnergy;

            int counter = 0;

            for (int i = 0; i < allFriends.Count; i++)
            {
                if (counter >= 20)
                {
                    break;
                }

                var friend = allFriends[i];

                if (energy.CheckSend(friend.Uid))
                {
                    var go = StateManager.Display.AddChild(GridFriends.gameObject, "UiSendPresentsFriendViewItem");
                    var friendItem = go.GetComponent<UiSendPresentsItem>();

                    friendItem.GetComponent<UiSendPresentsItem>().Init(StateManager, friend.Uid, _isRequest);

                    // Hooks each row's toggle to the activity check; SendAll removes this handler
                    // before it destroys the row.
                    EventDelegate.Add(friendItem.Toggle.onChange, CheckSendButtonActivity);

                    _friendsList.Add(friendItem);
                    counter += 1;
                }

                // i % 3 is 0 at i = 0, 3, 6 and so on, so the coroutine yields after the first
                // friend and then after every third one, spreading the prefab creation over
                // frames.
                if (i % 3 == 0)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            yield return new WaitForEndOfFrame();

            // The grid is laid out once all rows exist, then the scroll view goes back to the
            // start so the new content is in view.
            GridFriends.Reposition();
            ScrollFriends.ResetPosition();

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Filters the existing rows in place. The mask is split at its first space: "ann lee"
        /// gives name "ann" and lastName "lee"; "ann " gives firstNameLength 4, equal to the
        /// length, so lastName falls back to "ann"; without a space both are the whole mask. A row
        /// stays visible if either part is a prefix of either name field.
        /// </summary>
        private void LoadFriendsFromPool(string mask = null)
        {
            foreach (var friend in _friendsList)
            {
                string name = mask;
                string lastName = mask;

                if (mask.Contains(" "))
                {
                    name = mask.Substring(0, mask.IndexOf(" "));

                    var firstNameLength = mask.Substring(0, mask.IndexOf(" ")).Length + 1;
                    var lastNamePos = mask.IndexOf(" ");

                    lastName = mask.Length > firstNameLength ? mask.Substring(lastNamePos + 1) : name;
                }

                if (CheckContainsMask(friend.FirstName, name) ||
                    CheckContainsMask(friend.LastName, lastName) ||
                    CheckContainsMask(friend.FirstName, lastName) ||
                    CheckContainsMask(friend.LastName, name))
                {
                    friend.gameObject.SetActive(true);
                }
                else
                {
                    friend.gameObject.SetActive(false);
                }

            }

            // After visibility changes, the grid is relaid and the Send and select-all state is
            // recomputed; the activity check also unchecks rows that just became hidden.
            GridFriends.Reposition();

            CheckSendButtonActivity();
            RefreshSelectAllButton();
        }

        /// <summary>
        /// Case-insensitive prefix test that expects the mask to be lowercase already, which
        /// OnInput ensures. A null str, or a mask longer than str, returns false, and an empty mask
        /// matches any non-null str; for example, "Anna" with "an" cuts to "an" and matches.
        /// </summary>
        private bool CheckContainsMask(string str, string mask)
        {
            if (str == null || mask.Length > str.Length)
            {
                return false;
            }

            var lstr = str.ToLowerInvariant().Substring(0, mask.Length);

            return lstr == mask;
        }

        /// <summary>
        /// Flips the select-all state and applies it to the visible rows only; hidden rows are
        /// always set off, so they can't be sent while filtered out.
        /// </summary>
        public void SelectAll(GameObject go)
        {
            _selectAllInProgress = true;
            _isAllSelected = !_isAllSelected;

            foreach (var friend in _friendsList)
            {
                if (friend.gameObject.activeSelf)
                {
                    friend.GetComponent<UiSendPresentsItem>().Toggle.value = _isAllSelected;
                }
                else
                {
                    friend.GetComponent<UiSendPresentsItem>().Toggle.value = false;
                }
            }

            // The guard is cleared before the single recompute, which may set _isAllSelected again
            // from the real toggles; with no visible rows, nothing is unchecked and it becomes
            // true.
            _selectAllInProgress = false;

            CheckSendButtonActivity();
            RefreshSelectAllButton();
        }

        private void RefreshSelectAllButton()
        {
            var contentView = StateManager.Views.ContentsView["TopList_CheckboxOFF"];

            if (_isAllSelected)
            {
                contentView = StateManager.Views.ContentsView["TopList_CheckboxON"];
            }

            _selectAllButtonController.Icon.atlas = StateManager.Display.LoadAtlas(contentView);
            _selectAllButtonController.Icon.spriteName = contentView.Sprite;
        }

        /// <summary>
        /// Send is shown only if at least one visible row is checked. _isAllSelected is true when
        /// no visible row is unchecked, which includes the case where no row is visible. Hidden
        /// rows are forced off here as well.
        /// </summary>
        public void CheckSendButtonActivity()
        {
            if (_selectAllInProgress)
            {
                return;
            }

            var active = false;
            var anyUnchecked = false;

            foreach (var friend in _friendsList)
            {
                if (friend.gameObject.activeSelf)
                {
                    if (friend.Toggle.value)
                    {
                        active = true;
                    }
                    else
                    {
                        anyUnchecked = true;
                    }
                }
                else
                {
                    friend.Toggle.value = false;
                }
            }

            SendAllButtonPlacer.SetActive(active);
            _isAllSelected = !anyUnchecked;

            RefreshSelectAllButton();
        }

        /// <summary>
        /// Loops Count times with a separate index: a successful send removes the row and shifts
        /// the next one into the same index, so index advances only on failure. For example, with 3
        /// rows where the first sends, index stays at 0 and each original row is still visited
        /// once.
        /// </summary>
        public void SendAll(GameObject go)
        {
            var counter = _friendsList.Count;
            var index = 0;

            for (int i = 0; i < counter; i++)
            {
                var friendItem = _friendsList[index].GetComponent<UiSendPresentsItem>();

                if (friendItem.SendPresent())
                {
                    EventDelegate.Remove(friendItem.Toggle.onChange, CheckSendButtonActivity);

                    NGUITools.Destroy(_friendsList[index].gameObject);
                    _friendsList.Remove(_friendsList[index]);
                }
                else
                {
                    ++index;
                }
            }

            // With no rows left there is nothing more to send, so the dialog closes; otherwise the
            // remaining rows are laid out again.
            if (_friendsList.Count == 0)
            {
                Hide();
            }
            else
            {
                GridFriends.Reposition();
                ScrollFriends.ResetPosition();
            }

            CheckSendButtonActivity();
        }

        public void OnInput()
        {
            // Lowercasing here is what lets CheckContainsMask compare against a lowercased name
            // without lowering the mask itself.
            var mask = FindLabel.text.ToLowerInvariant();
            LoadFriendsFromPool(mask);
        }
    }
}
