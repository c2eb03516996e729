/*
 * Represents one friend row in the send-presents list. Init stores the friend id and mode, picks a
 * matching present from the player's presents, adds an avatar and asks the user store to load the
 * profile; OnUserLoaded later fills in the name and photo. The list's SendAll calls SendPresent,
 * which sends only when a present was found, the energy allows this friend and the row's toggle is
 * checked.
 */
using Assets.framework.models.presents;
using Assets.framework.models.social_connect;
using Assets.game.stateManager;
using Assets.game.views.Widgets;
using System;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiSendPresentsItem : MonoBehaviour
    {
        public UIWidget AvatarPlacer;
        public UILabel NameLabel;
        public UIToggle Toggle;
        public int AvatarSize;
        /// <summary>
        /// Called with this row's object by DestroyItem just before the object is destroyed.
        /// </summary>
        public Action<GameObject> OnDestroyed;

        private StateManager _stateManager;
        private UiAvatarView _avatarView;
        private Present _present;
        private string _userId;
        private bool _isRequest;

        public string FriendId
        {
            get
            {
                return _userId;
            }
        }

        public string FirstName
        {
            get; private set;
        }

        public string LastName
        {
            get; private set;
        }

        /// <summary>
        /// The fields are set before InitAppUser because GetPresent reads _userId and _isRequest.
        /// </summary>
        public void Init(StateManager stateManager, string userId, bool isRequest)
        {
            _stateManager = stateManager;
            _userId = userId;
            _isRequest = isRequest;

            InitAppUser();

            _avatarView = stateManager.Display.AddChild(AvatarPlacer.gameObject, "ui_avatar_view").GetComponent<UiAvatarView>();
            _avatarView.Init(stateManager, AvatarSize, AvatarSize, false, 64);

            // The profile callback can arrive after the row is gone; in that case a destroyed
            // NameLabel compares equal to null under Unity's overloaded ==, and OnUserLoaded
            // returns early.
            stateManager.AllUsers.Get(userId, OnUserLoaded);
        }

        private void OnUserLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null || NameLabel == null)
            {
                return;
            }

            if (_avatarView != null)
            {
                _avatarView.gameObject.SetActive(true);
                _avatarView.Load(socialConnect.SocialInfo.PhotUrl);
            }

            // Both name fields get the same full display name, so the list's search matches
            // prefixes of that one string.
            FirstName = socialConnect.SocialInfo.Name;
            LastName = socialConnect.SocialInfo.Name;

            NameLabel.text = socialConnect.SocialInfo.Name;
        }

        public string GetUserId()
        {
            return _userId;
        }

        private void InitAppUser()
        {
            _present = GetPresent();
        }

        /// <summary>
        /// Returns null for the player's own id. In request mode it takes the first present that
        /// has a ReplyId; in send mode, the first one whose ReplyId is empty. Which one comes first
        /// depends on how Player.Presents enumerates.
        /// </summary>
        private Present GetPresent()
        {
            if (_userId == _stateManager.Player.Id)
            {
                return null;
            }

            Present present = null;

            foreach (var presentModel in _stateManager.Player.Presents)
            {
                if (_isRequest && !string.IsNullOrEmpty(presentModel.Value.ReplyId))
                {
                    present = presentModel.Value;
                    return present;
                }

                if (!_isRequest && string.IsNullOrEmpty(presentModel.Value.ReplyId))
                {
                    present = presentModel.Value;
                    return present;
                }
            }

            return null;
        }

        public bool SendPresent()
        {
            var success = false;

            var energy = _stateManager.Player.PresentsEnergy;

            // If any check fails, the method returns false, and SendAll keeps the row in the list.
            if (_present != null && energy.CheckSend(_userId) && Toggle.value)
            {
                _present.Send(_userId);
                success = true;
            }

            return success;
        }

        public void DestroyItem()
        {
            if (OnDestroyed != null)
            {
                OnDestroyed(gameObject);
            }

            NGUITools.Destroy(gameObject);
        }
    }
}
