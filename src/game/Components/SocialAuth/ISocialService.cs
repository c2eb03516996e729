/*
 * Declares one social network's service: its identity and display, connection state, account
 * binding and unbinding, friends, and the posting, invite and game-group calls. Results return
 * through optional callbacks rather than return values, and OnChangeConnectionStatus reports
 * connection changes.
 */
using System;
using System.Collections.Generic;
using Assets.framework.social.requests.responses;
using Assets.game.modelsView.social;

namespace Assets.game.Components.SocialAuth
{
    public interface ISocialService
    {
        Action<bool> OnChangeConnectionStatus { get; set; }

        TypeSocial Type { get; }

        string DisplayName { get; }

        string IconName { get; }

        Dictionary<string, ISocialInfo> Friends { get; }

        bool IsConnected();

        bool IsCanLogin();

        bool IsCanUserStory();

        string GetSocialId();

        /// <summary>
        /// Takes a manual flag and two optional callbacks, one named for the social login and one
        /// for completing the bind.
        /// </summary>
        void BindAndLogin(bool manual, Action<bool> loggedSocial = null, Action<bool> completeBind = null);

        void UnbindService(Action<bool> completeUnbind = null);

        void ShowInviteBox();

        /// <summary>
        /// By default this covers all user types, with no amount or mask set.
        /// </summary>
        List<ISocialInfo> GetRandomFriends(TypeUsers typeUsers = TypeUsers.All, int? amount = null, string mask = null);

        void UserStoryPost(ISocialInfo sourceUser, ISocialInfo targetUser, SocialAttachment attachment, Action<IWallPostRequestResponse> successCallback, Action<string> errorCallback);

        void WallPost(ISocialInfo sourceUser, ISocialInfo targetUser, SocialAttachment attachment, Action<IWallPostRequestResponse> successCallback, Action<string> errorCallback);

        void ShowBoxRequest(ISocialInfo owner, List<string> friends,
            SocialAttachment attachment, Action<IRequestResponse> successCallback, Action<string> errorCallback,
            Action<string> cancelCallback);

        void CheckIsGameGroupMember(Action<bool> callback);

        void JoinGameGroup(Action<bool> callback);
    }
}
