/*
 * Wraps the VK plugin's static VkApi so the game's generic social layer can log in, read the
 * player's profile, post, invite and manage group membership through VK. Init picks up
 * VkApi.VkApiInstance, and most other members call into _vkApi, so Init must have found an
 * instance first. Login is event driven: LoginSocial stores the callback and subscribes to the
 * API's events, and OnLogged reports the outcome and unsubscribes. The last verified player id is
 * kept in PlayerPrefs under "social_vk_id_checked" by SaveLastSocialId, ClearLastSocialId and
 * IsCheckedLogin. Every VK request reports back through a callback, never a return value.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using Assets.framework.social.requests.responses;
using Assets.framework.social.social_fb.responses;
using Assets.framework.social.social_vk;
using Assets.game.logger;
using Assets.game.modelsView.social;
using com.calroRix.VkUnityPlugin;
using fastJSON;
using UnityEngine;

namespace Assets.game.Components.SocialAuth
{
    public class VkSocialService : SocialService
    {
        /// <summary>
        /// Sent as the group_id parameter by both CheckIsGameGroupMember and JoinGameGroup.
        /// </summary>
        private const string GameGroupId = "VK_GROUP_ID";

        /// <summary>
        /// Set only by Init; it stays null when no VkApi instance exists, and the members that use
        /// it need Init to have succeeded.
        /// </summary>
        private VkApi _vkApi;
        /// <summary>
        /// Holds the caller's callback from LoginSocial until the LoggedIn or AccessDenied event
        /// arrives; OnLogged invokes it once and then clears it.
        /// </summary>
        private Action<bool> _loginComplete;

        public VkSocialService(stateManager.StateManager stateManager)
            : base(stateManager)
        {
            Type = TypeSocial.Vk;
            SocialName = "vk";
            WaitLoginTime = 6;
            IconName = "vk_icon";
        }

        protected override string GetDisplayName()
        {
            return Localization.Get("ui-vk-title-name");
        }

        public override void Init()
        {
            // When the plugin has no instance yet, Initialized stays false and CompleteInitialize
            // is not raised, so the service simply remains unusable until Init is called again.
            if (VkApi.VkApiInstance != null)
            {
                _vkApi = VkApi.VkApiInstance;
                Initialized = true;
                if (CompleteInitialize != null)
                {
                    CompleteInitialize(Type);
                }
            }
        }

        /// <summary>
        /// Fetches the current user's record with users.get, adding the photo_50 field that
        /// VkSocialData.UpdateData reads, and hands it to the callback as a RawNode.
        /// </summary>
        public override void GetSocial(Action<RawNode> onConnectionComplete)
        {
            VKRequest request = new VKRequest
            {
                url = "users.get?user_ids=" + GetSocialId() + "&fields=photo_50",
                CallBackFunction = (requestSocialData) =>
                {
                    // On a VK error the callback is never invoked, so callers get no reply rather
                    // than a failure.
                    if (requestSocialData.error != null)
                    {
                        return;
                    }

                    object userInfo = JSON.Instance.Parse(requestSocialData.response);
                    RawNode dataNode = new RawNode(userInfo);
                    // The reply is shaped like {"response":[{...}]}: the "response" array holds
                    // one record per requested id, and only element 0 is passed on.
                    RawNode responseNode = new RawNode(dataNode.GetNode("response", '/').Array[0]);

                    if (onConnectionComplete != null)
                    {
                        onConnectionComplete(responseNode);
                    }
                }
            };

            _vkApi.Call(request);
        }

        public override string GetSocialId()
        {
            return VkApi.CurrentToken != null ? VkApi.CurrentToken.user_id : string.Empty;
        }

        public override bool IsLoggedIn()
        {
            // Initialized is tested first so _vkApi is never touched before Init. A logged-in
            // session whose token reports a TokenValidFor value under 100 is treated as logged
            // out, so a nearly expired token forces a fresh login.
            return Initialized && _vkApi.IsUserLoggedIn && !(VKToken.TokenValidFor() < 100);
        }

        public override void LoginSocial(Action<bool> complete)
        {
            if (IsLoggedIn())
            {
                if (complete != null)
                {
                    complete(true);
                }
            }
            else
            {
                // The callback is stored and both handlers are attached before Login runs, so an
                // event raised by Login, even synchronously, still reaches OnLogged.
                _loginComplete = complete;
                _vkApi.LoggedIn += OnLogged;
                _vkApi.AccessDenied += VkApiOnAccessDenied;
                _vkApi.Login();
            }
        }

        /// <summary>
        /// A denied login goes through the same path as a successful one; the caller learns the
        /// outcome from IsUserLoggedIn, not from which event fired.
        /// </summary>
        private void VkApiOnAccessDenied(object sender, Error error)
        {
            OnLogged();
        }

        private void OnLogged()
        {
            // Both handlers are detached whichever event fired, so the next LoginSocial starts
            // with exactly one subscription of each.
            _vkApi.AccessDenied -= VkApiOnAccessDenied;
            _vkApi.LoggedIn -= OnLogged;

            if (_loginComplete != null)
            {
                _loginComplete(_vkApi.IsUserLoggedIn);
            }

            // Cleared after the call so a later stray event has no callback to invoke.
            _loginComplete = null;
        }

        public override void LogoutSocial()
        {
            _vkApi.Logout();
            // The plugin session is closed before the shared base logout logic runs.
            base.LogoutSocial();
        }

        /// <summary>
        /// Expects a current token: with VkApi.CurrentToken null, reading user_id throws
        /// NullReferenceException before the action runs.
        /// </summary>
        protected override void SetSocialParams(Action<Dictionary<string, object>> action)
        {
            var request = new Dictionary<string, object>();
            request["social"] = SocialName;
            request["social_uid"] = VkApi.CurrentToken.user_id;
            request["social_auth_key"] = VkApi.CurrentToken.access_token;

            if (action != null)
            {
                action(request);
            }
        }

        public override void ClearLastSocialId()
        {
            // An empty stored id makes IsCheckedLogin return false until SaveLastSocialId runs
            // again.
            PlayerPrefs.SetString("social_vk_id_checked", string.Empty);
            PlayerPrefs.Save();
        }

        public override void UserStoryPost(ISocialInfo sourceUser,
                                           ISocialInfo targetUser,
                                           SocialAttachment attachment,
                                           Action<IWallPostRequestResponse> successCallback,
                                           Action<string> errorCallback)
        {
            // Not supported for VK: it reports the error "empty" and never calls the success
            // callback.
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
            // Any sex other than Female, including an unset value, selects the male text; for
            // example a Female source user posts attachment.TextFemale.
            string message = sourceUser.Sex != Sex.Female ? attachment.TextMale : attachment.TextFemale;
            GameLogger.Log("VKWallPost" + message);

            var req = new VKShare((request) =>
                {
                    if (request.error != null)
                    {
                        if (errorCallback != null)
                        {
                            errorCallback("fail");
                        }
                        return;
                    }

                    if (successCallback != null)
                    {
                        // Success carries no post id, only an empty string wrapped in the Facebook
                        // response type that the shared interface expects.
                        successCallback(new FbWallPostRequestResponse(string.Empty));
                    }
                },
                                  message,
                                  null,
                                  string.Empty,
                                  0);

            req.SetPhotoId(attachment.Image);

            req.Share();
        }

        public override void GetFriends(Action<IGetFriendsRequestResponse> successCallback, Action<string> errorCallback = null)
        {
            var request = new VkGetFriendsRequest(StateManager.Service, GetSocialId(), successCallback, errorCallback);
            request.Execute();
        }

        /// <summary>
        /// Like UserStoryPost, this only reports "empty" through errorCallback.
        /// </summary>
        public override void GetAppUsers(Action<IRequestResponse> successCallback, Action<string> errorCallback = null)
        {
            if (errorCallback != null)
            {
                errorCallback("empty");
            }
        }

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
            // Only the first friend is invited; an empty list makes friends[0] throw
            // ArgumentOutOfRangeException before any request is built.
            VKRequest request = new VKRequest
            {
                url = "apps.sendRequest?type=invite&user_id=" + friends[0],
                CallBackFunction = (requestSocialData) =>
                {
                    if (requestSocialData.error != null)
                    {
                        if (errorCallback != null)
                        {
                            errorCallback("fail");
                        }
                        return;
                    }
                    if (successCallback != null)
                    {
                        successCallback(new FbShowBoxRequestResponse(string.Empty));
                    }
                }
            };

            _vkApi.Call(request);
        }

        public override void SaveLastSocialId()
        {
            PlayerPrefs.SetString("social_vk_id_checked", GetSocialId());
            PlayerPrefs.Save();
        }

        public override bool IsCheckedLogin()
        {
            string socialId = PlayerPrefs.GetString("social_vk_id_checked");
            // True only when a non-empty id was saved and it matches the current token's id; a
            // saved "123" against a current "456" gives false.
            return !string.IsNullOrEmpty(socialId) && socialId == GetSocialId();
        }

        public override void CheckIsGameGroupMember(Action<bool> callback)
        {
            // The user id comes from the currently active social service held by StateManager, not
            // from this instance's own GetSocialId.
            VKRequest request = new VKRequest
            {
                url = "groups.isMember?group_id=" + GameGroupId + "&user_id=" + StateManager.SocialServices.SocialService.GetSocialId(),
                CallBackFunction = (requestSocialData) =>
                {
                    if (requestSocialData.error != null)
                    {
                        return;
                    }
                    if (callback != null)
                    {
                        var serverSaveJson = (Dictionary<string, object>)JSON.Instance.Parse(requestSocialData.response);
                        var requestNode = new RawNode(serverSaveJson);
                        // VK answers with a number in "response"; only 1 counts as a member, and
                        // any other value reports false.
                        callback(requestNode.GetInt("response") == 1);
                    }
                }
            };

            // Calls through the static VkApiInstance, not _vkApi, so this path does not depend on
            // Init having stored the instance.
            VkApi.VkApiInstance.Call(request);
        }

        public override void JoinGameGroup(Action<bool> callback)
        {
            VKRequest request = new VKRequest
            {
                url = "groups.join?group_id=" + GameGroupId,
                CallBackFunction = (requestSocialData) =>
                {
                    if (requestSocialData.error != null)
                    {
                        return;
                    }
                    if (callback != null)
                    {
                        var serverSaveJson = (Dictionary<string, object>)JSON.Instance.Parse(requestSocialData.response);
                        var requestNode = new RawNode(serverSaveJson);
                        // Same reply convention as the membership check: only a "response" of 1
                        // reports the join as successful.
                        callback(requestNode.GetInt("response") == 1);
                    }
                }
            };

            VkApi.VkApiInstance.Call(request);
        }
    }
}
