/*
 * Adapts the Facebook SDK to the SocialService base. Init runs the SDK's initialisation once and
 * then reports to CompleteInitialize; after that, login, profile and posting go through FB calls.
 * The current access token supplies both the social id and the server auth fields built in
 * SetSocialParams. The last checked id is kept in PlayerPrefs, so IsCheckedLogin can tell whether
 * the current Facebook user is the one saved before. Wall posts, stories and friend lists are
 * handed to request objects built on the state manager's service, while app users and game groups
 * are answered as unsupported.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.framework.social.requests.responses;
using Assets.framework.social.social_fb;
using Assets.framework.social.social_fb.responses;
using Assets.game.modelsView.social;
using Facebook.Unity;
using fastJSON;
using UnityEngine;

namespace Assets.game.Components.SocialAuth
{
    /// <summary>
    /// Facebook implementation of the game's social service, over the Facebook SDK's FB class.
    /// </summary>
    public class FbSocialService : SocialService
    {
        /// <summary>
        /// Sets the identity fields the base class reads. SocialName is also sent as the "social"
        /// value in SetSocialParams.
        /// </summary>
        public FbSocialService(stateManager.StateManager stateManager)
            : base(stateManager)
        {
            Type = TypeSocial.Facebook;
            SocialName = "fb";
            WaitLoginTime = 6;
            IconName = "fb_icon";
        }

        protected override string GetDisplayName()
        {
            return Localization.Get("ui-fb-title-name");
        }

        public override bool IsCanUserStory()
        {
            return true;
        }

        /// <summary>
        /// If the SDK is already initialised, the completion runs at once, so CompleteInitialize is
        /// raised on either path.
        /// </summary>
        public override void Init()
        {
            if (FB.IsInitialized)
            {
                OnInitComplete();
            }
            else
            {
                FB.Init(OnInitComplete);
            }
        }

        /// <summary>
        /// Initialized is set before CompleteInitialize is raised, so a handler that calls
        /// IsLoggedIn already sees the service as ready.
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
        /// Asks the Graph API for first name, picture and locale, and wraps the parsed JSON in a
        /// RawNode. On an error result the callback is not invoked at all.
        /// </summary>
        public override void GetSocial(Action<RawNode> onConnectionComplete)
        {
            FB.API("/me?fields=first_name,picture,locale", HttpMethod.GET, result =>
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    return;
                }

                if (onConnectionComplete != null)
                {
                    onConnectionComplete(new RawNode(JSON.Instance.Parse(result.RawResult)));
                }
            }, null);
        }

        /// <summary>
        /// With no current token this returns an empty string, which IsCheckedLogin treats as no
        /// match.
        /// </summary>
        public override string GetSocialId()
        {
            var token = AccessToken.CurrentAccessToken;
            return token != null ? token.UserId : string.Empty;
        }

        /// <summary>
        /// Initialized is checked first, so the SDK's login flag is read only after initialisation
        /// has completed.
        /// </summary>
        public override bool IsLoggedIn()
        {
            return Initialized && FB.IsLoggedIn;
        }

        public override void LoginSocial(Action<bool> complete)
        {
            // An existing session answers true at once without opening the login dialog.
            if (IsLoggedIn())
            {
                if (complete != null)
                {
                    complete(true);
                }
                return;
            }

            FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, result =>
            {
                if (complete != null)
                {
                    // Success needs no error, no cancellation and an SDK that reports logged in
                    // afterwards.
                    complete(string.IsNullOrEmpty(result.Error) && !result.Cancelled && FB.IsLoggedIn);
                }
            });
        }

        /// <summary>
        /// Signs out of the SDK first, then runs the base class's logout steps.
        /// </summary>
        public override void LogoutSocial()
        {
            FB.LogOut();
            base.LogoutSocial();
        }

        /// <summary>
        /// Reads the current token without a null check, so it expects a logged-in session. It
        /// fills the social, social_uid and social_auth_key fields from SocialName and the token.
        /// </summary>
        protected override void SetSocialParams(Action<Dictionary<string, object>> action)
        {
            var token = AccessToken.CurrentAccessToken;
            var request = new Dictionary<string, object>();
            request["social"] = SocialName;
            request["social_uid"] = token.UserId;
            request["social_auth_key"] = token.TokenString;

            if (action != null)
            {
                action(request);
            }
        }

        public override void ClearLastSocialId()
        {
            // Writing an empty string makes IsCheckedLogin return false until SaveLastSocialId
            // runs again.
            PlayerPrefs.SetString("social_fb_id_checked", string.Empty);
            PlayerPrefs.Save();
        }

        public override void SaveLastSocialId()
        {
            // Stores the current social id, which is empty when there is no token.
            PlayerPrefs.SetString("social_fb_id_checked", GetSocialId());
            PlayerPrefs.Save();
        }

        public override bool IsCheckedLogin()
        {
            string socialId = PlayerPrefs.GetString("social_fb_id_checked");
            // True only when a non-empty saved id equals the current token's user id. For example,
            // after another account logs in, the ids differ and this returns false.
            return !string.IsNullOrEmpty(socialId) && socialId == GetSocialId();
        }

        public override void UserStoryPost(ISocialInfo sourceUser,
                                           ISocialInfo targetUser,
                                           SocialAttachment attachment,
                                           Action<IWallPostRequestResponse> successCallback,
                                           Action<string> errorCallback)
        {
            // The request gets the state manager's service and both callbacks, and is executed at
            // once; GetFriends below follows the same pattern.
            var request = new FbUserStoryPostRequest(StateManager.Service, sourceUser, targetUser, attachment, successCallback, errorCallback);
            request.Execute();
        }

        public override void WallPost(ISocialInfo sourceUser,
                                      ISocialInfo targetUser,
                                      SocialAttachment attachment,
                                      Action<IWallPostRequestResponse> successCallback,
                                      Action<string> errorCallback)
        {
            var request = new FbWallPostRequest(StateManager.Service, sourceUser, targetUser, attachment, successCallback, errorCallback);
            request.Execute();
        }

        public override void GetFriends(Action<IGetFriendsRequestResponse> successCallback, Action<string> errorCallback = null)
        {
            var request = new FbGetFriendsRequest(StateManager.Service, successCallback, errorCallback);
            request.Execute();
        }

        /// <summary>
        /// Not supported for Facebook; always reports "empty".
        /// </summary>
        public override void GetAppUsers(Action<IRequestResponse> successCallback, Action<string> errorCallback = null)
        {
            if (errorCallback != null)
            {
                errorCallback("empty");
            }
        }

        /// <summary>
        /// Invites open the game's own UIAddFriendView dialog rather than an SDK box.
        /// </summary>
        protected override void OnShowInviteBox()
        {
            StateManager.Display.ShowDialog("UIAddFriendView", null);
        }

        public override void ShowBoxRequest(ISocialInfo owner,
                                            List<string> friends,
                                            SocialAttachment attachment,
                                            Action<IRequestResponse> successCallback,
                                            Action<string> errorCallback,
                                            Action<string> cancelCallback)
        {
            // The female text is used only when the owner is Female; any other Sex value gets the
            // male text, and the title follows the same choice.
            string message = owner.Sex != Sex.Female ? attachment.TextMale : attachment.TextFemale;
            string title = Localization.Get(owner.Sex != Sex.Female ? attachment.TitleMale : attachment.TitleFemale, string.Empty);

            // The friends list is the set of recipients. The result is checked for cancellation
            // first, then for an error, and only then reported as success with the request id.
            FB.AppRequest(message, friends, null, null, null, string.Empty, title, result =>
            {
                if (result.Cancelled)
                {
                    if (cancelCallback != null)
                    {
                        cancelCallback("cancel");
                    }
                    return;
                }
                if (!string.IsNullOrEmpty(result.Error))
                {
                    if (errorCallback != null)
                    {
                        errorCallback(result.Error);
                    }
                    return;
                }
                if (successCallback != null)
                {
                    successCallback(new FbShowBoxRequestResponse(result.RequestID));
                }
            });
        }

        /// <summary>
        /// Facebook has no game group; the player is never reported as a member.
        /// </summary>
        public override void CheckIsGameGroupMember(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        /// <summary>
        /// Always reports false, because there is no group to join.
        /// </summary>
        public override void JoinGameGroup(Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }
    }
}
