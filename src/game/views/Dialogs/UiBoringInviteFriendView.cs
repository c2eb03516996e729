/*
 * An invite dialog. It counts the social service's friends who are not app users and builds an
 * invite button that is greyed out when there are none. It fills the FriendsAvatar slots from the
 * end with those friends and hides the slots left over. It then fetches the player's own social
 * record to put the player's name in front of the title. Clicking the button hides the dialog and
 * opens the service's invite box.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.framework.models.social_connect;
using Assets.game.Components;
using Assets.game.Components.SocialAuth;
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Dialogs
{
    public class UiBoringInviteFriendView : UiDialogController
    {

        public List<GameObject> FriendsAvatar = new List<GameObject>();
        public GameObject AvatarPrefab;
        public GameObject InviteButtonPlacer;

        private int _countFriend;

        protected override void Init()
        {
            base.Init();

            // Title
            this.HeadLabel.text = Localization.Get("ui-boring_invite_friends");

            //all friends
            foreach (KeyValuePair<string, ISocialInfo> friend in this.StateManager.SocialServices.SocialService.Friends)
            {
                // Only friends who are not yet app users count, matching the filter used by
                // InitButtons and LoadFriends.
                if (!friend.Value.IsAppUser)
                {
                    _countFriend++;
                }
            }

            //Invite Button
            InitButtons();

            LoadFriends();

            StateManager.AllUsers.Get(StateManager.Service.Uid, Callback);

        }

        private void Callback(SocialConnect socialConnect)
        {
            // The HeadLabel check covers a callback that arrives after the label no longer exists.
            if (socialConnect == null || HeadLabel == null)
            {
                return;
            }

            HeadLabel.text = socialConnect.SocialInfo.Name + ", " + Localization.Get("ui-boring_invite_friends");

        }

        private void InitButtons()
        {
            ButtonPlacer buttonPlacerController = InviteButtonPlacer.GetComponent<ButtonPlacer>();

            GameObject buttonPrefab = StateManager.Display.LoadPrefab("button_" + buttonPlacerController.ButtonSize + "_" + buttonPlacerController.ButtonType);
            GameObject buttonGameObject = NGUITools.AddChild(InviteButtonPlacer, buttonPrefab);
            UiButtonTextController uiButton = buttonGameObject.GetComponent<UiButtonTextController>();
            uiButton.Init(this.StateManager, buttonPlacerController);
            uiButton.TextLabel.text = Localization.Get("ui-invite");

            // With zero friends who are not app users, the button is shown as inactive, but the
            // click handler is still attached below.
            int count = StateManager.SocialServices.SocialService.Friends.Count(friend => !friend.Value.IsAppUser);
            if (count == 0)
            {
                uiButton.ChangeState(ButtonColor.Inactive);
            }

            UIEventListener.Get(buttonGameObject).onClickCustom += SendAll;
        }

        private void LoadFriends()
        {
            int count = FriendsAvatar.Count;

            if (count == 0)
            {
                return;
            }

            foreach (KeyValuePair<string, ISocialInfo> friend in StateManager.SocialServices.SocialService.Friends)
            {
                if (!friend.Value.IsAppUser && count > 0)
                {
                    // Slots are filled from the last index down: with 5 slots and 3 eligible
                    // friends, slots 4, 3 and 2 get friends.
                    FriendsAvatar[count - 1].GetComponent<UiBoringAvatarViewItem>().Init(StateManager, friend.Key);
                    count--;
                }

            }

            // The remaining count equals the number of unfilled slots at the front of the list, so
            // slots 0 to count-1 are hidden; in the example above, slots 0 and 1.
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    FriendsAvatar[i].SetActive(false);
                }
            }
        }

        public void SendAll(GameObject go)
        {
            // Sends no friend ids: the service's own invite box does the selection.
            Hide();
            StateManager.SocialServices.SocialService.ShowInviteBox();
        }
    }
}
