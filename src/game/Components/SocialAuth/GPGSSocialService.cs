/*
 * Adapts Google Play Games to the SocialService base. Init activates the platform and defers the
 * completion report through SyncCaller to a later Update. GetSocial, LoginSocial, LogoutSocial and
 * SetSocialParams use _platform directly, so Init must run before them, while IsLoggedIn and
 * GetSocialId stay guarded by Initialized. Server parameters pair the player id with an id token,
 * and the last checked id is kept in PlayerPrefs. Every social feature answers with an "empty"
 * error or false.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.framework.social.requests.responses;
using Assets.game.modelsView.social;
using GooglePlayGames;
using UnityEngine;

namespace Assets.game.Components.SocialAuth
{
    /// <summary>
    /// Google Play Games implementation of the game's social service. It is the platform service:
    /// it signs in and binds progress, and has no friends, posts or invites.
    /// </summary>
    public class GPGSSocialService : SocialService
    {
        /// <summary>
        /// Null until Init runs, and Initialized only becomes true on a later Update. Between those
        /// points IsLoggedIn returns false without touching the platform.
        /// </summary>
        private PlayGamesPlatform _platform;

        public GPGSSocialService(stateManager.StateManager stateManager)
            : base(stateManager)
        {
            Type = TypeSocial.GPGS;
            SocialName = "gpgs";
            WaitLoginTime = 6;
            IconName = "gpgs_icon";
        }

        protected override string GetDisplayName()
        {
            return Localization.Get("ui-gpgs-title-name");
        }

        public override void Init()
        {
            // Activate returns the platform instance that all later calls use.
            _platform = PlayGamesPlatform.Activate();
            // The platform reports its start on a later frame, as Play Games does once it is up;
            // SocialServices counts the reports only after every service is registered.
            SyncCaller.Add(OnInitComplete, SyncCallerLoop.Update);
        }

        /// <summary>
        /// Initialized is set before CompleteInitialize is raised, so handlers see the service as
        /// ready.
        /// </summary>
        private void OnInitComplete()
        {
            Initialized = true;
            if (CompleteInitialize != null)
            {
                CompleteInitialize(Type);
            }
        }

        /// <summary>
        /// Builds the node locally from the display name under "gpgs_name" and calls back at once.
        /// No network request is made and there is no error path.
        /// </summary>
        public override void GetSocial(Action<RawNode> onConnectionComplete)
        {
            var data = new Dictionary<string, object>();
            data["gpgs_name"] = _platform.GetUserDisplayName();

            if (onConnectionComplete != null)
            {
                onConnectionComplete(new RawNode(data));
            }
        }

        public override string GetSocialId()
        {
            // Empty when not logged in, so SaveLastSocialId would then store an empty id, which
            // IsCheckedLogin treats as no match.
            return IsLoggedIn() ? _platform.GetUserId() : string.Empty;
        }

        public override bool IsLoggedIn()
        {
            return Initialized && _platform.IsAuthenticated();
        }

        public override void LoginSocial(Action<bool> complete)
        {
            // An authenticated player answers true at once without starting sign-in again.
            if (IsLoggedIn())
            {
                if (complete != null)
                {
                    complete(true);
                }
                return;
            }

            _platform.Authenticate(result =>
            {
                if (complete != null)
                {
                    // The platform's bool result is passed straight to the callback.
                    complete(result);
                }
            });
        }

        public override void LogoutSocial()
        {
            // Signs out of the platform first, then runs the base class's logout steps.
            _platform.SignOut();
            base.LogoutSocial();
        }

        /// <summary>
        /// Sends the player id as social_uid and the platform's id token as social_auth_key, with
        /// SocialName as the social field.
        /// </summary>
        protected override void SetSocialParams(Action<Dictionary<string, object>> action)
        {
            var request = new Dictionary<string, object>();
            request["social"] = SocialName;
            request["social_uid"] = _platform.GetUserId();
            request["social_auth_key"] = _platform.GetIdToken();

            if (action != null)
            {
                action(request);
            }
        }

        public override void ClearLastSocialId()
        {
            // Writing an empty string makes IsCheckedLogin return false until SaveLastSocialId
            // runs again.
            PlayerPrefs.SetString("social_gpgs_id_checked", string.Empty);
            PlayerPrefs.Save();
        }

        public override void SaveLastSocialId()
        {
            PlayerPrefs.SetString("social_gpgs_id_checked", GetSocialId());
            PlayerPrefs.Save();
        }

        public override bool IsCheckedLogin()
        {
            string socialId = PlayerPrefs.GetString("social_gpgs_id_checked");
            // True only when a non-empty saved id equals the id of the player signed in now.
            return !string.IsNullOrEmpty(socialId) && socialId == GetSocialId();
        }

        /// <summary>
        /// Not supported for Google Play Games; always reports "empty".
        /// </summary>
        public override void UserStoryPost(ISocialInfo sourceUser,
                                           ISocialInfo targetUser,
                                           SocialAttachment attachment,
                                           Action<IWallPostRequestResponse> successCallback,
                                           Action<string> errorCallback)
        {
            if (errorCallback != null)
            {
                errorCallback("empty");
            }
        }

        public override void WallPost(ISocialInfo sourceUser,
                                      ISocialInfo targetUser,
                                      SocialAttachment attachment,
                                      Action<IWallPostRequestResponse> successCallback,
                                      Action<string> errorCallback)
        {
            if (errorCallback != null)
            {
                errorCallback("empty");
            }
        }

        public override void GetFriends(Action<IGetFriendsRequestResponse> successCallback, Action<string> errorCallback = null)
        {
            if (errorCallback != null)
            {
                errorCallback("empty");
            }
        }

        public override void GetAppUsers(Action<IRequestResponse> successCallback, Action<string> errorCallback = null)
        {
            if (errorCallback != null)
            {
                errorCallback("empty");
            }
        }

        /// <summary>
        /// Does nothing; this service has no invite box.
        /// </summary>
        protected override void OnShowInviteBox()
        {
        }

        public override void ShowBoxRequest(ISocialInfo owner,
                                            List<string> friends,
                                            SocialAttachment attachment,
                                            Action<IRequestResponse> successCallback,
                                            Action<string> errorCallback,
                                            Action<string> cancelCallback)
        {
            if (errorCallback != null)
            {
                errorCallback("empty");
            }
        }

        /// <summary>
        /// Always reports false, because this service has no game group.
        /// </summary>
        public override void CheckIsGameGroupMember(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public override void JoinGameGroup(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}
