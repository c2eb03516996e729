/*
 * Posts a Facebook user story from the player about a target, through the social service held by
 * StateManager. When connected, it posts at once if the current access token already has
 * publish_actions; otherwise it asks for that permission and posts only after a successful,
 * uncancelled login. When not connected, it starts bind-and-login and does not post. Both post
 * callbacks only write to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.framework.social.requests.responses;
using Assets.game.Components.SocialAuth;
using Assets.game.logger;
using Assets.game.modelsView.social;
using Assets.game.stateManager;
using Facebook.Unity;
using FB = Facebook.Unity.FB;

namespace Assets.game.Components
{
    public class FbUserStoryPostManager
    {
        public StateManager StateManager;

        public bool IsChecked;

        public FbUserStoryPostManager(StateManager stateManager)
        {
            this.StateManager = stateManager;
            this.IsChecked = true;
        }

        public void SendUserStory(ISocialInfo playerSocialInfo, ISocialInfo targetSocialInfo,
            SocialAttachment socialAttachment)
        {
            // If either social info is missing, nothing is sent and no login is attempted.
            if (playerSocialInfo == null || targetSocialInfo == null)
            {
                return;
            }

            var facebookService = this.StateManager.SocialServices.SocialService;
            if (facebookService.IsConnected())
            {
                var acessToken = AccessToken.CurrentAccessToken;
                // If the token or its permission list is null, neither a post nor a permission
                // request happens.
                if (acessToken != null && acessToken.Permissions != null)
                {
                    if (acessToken.Permissions.Contains("publish_actions"))
                    {
                        GameLogger.Log("Send user story " + socialAttachment.Id);
                        facebookService.UserStoryPost(playerSocialInfo, targetSocialInfo, socialAttachment,
                            OnStoryPostSuccess, OnStoryPostError);

                        // The analytics event is sent as soon as the post is requested, before its
                        // success or failure is known.
                        GameAnalyticsManager.SendDesignEvent("Social:Facebook:UserStoryPosted");
                    }
                    else
                    {
                        var list = new List<string> { "publish_actions" };
                        FB.LogInWithPublishPermissions(list, delegate (ILoginResult result)
                        {
                            // The post goes ahead only if login returned no error, was not
                            // cancelled, and the manager still has a StateManager.
                            if (string.IsNullOrEmpty(result.Error) && !result.Cancelled && this.StateManager != null)
                            {
                                facebookService.UserStoryPost(playerSocialInfo, targetSocialInfo, socialAttachment,
                                    OnStoryPostSuccess, OnStoryPostError);

                                GameAnalyticsManager.SendDesignEvent("Social:Facebook:UserStoryPosted");
                            }
                        });
                    }
                }
            }
            else
            {
                // Both login callbacks are empty, so the story is not posted after connecting;
                // SendUserStory has to be called again.
                facebookService.BindAndLogin(true, LoggedSocial, OnBindComplete);
            }
        }

        private void OnBindComplete(bool obj)
        {
        }

        private void LoggedSocial(bool obj)
        {
        }

        private void OnStoryPostError(string obj)
        {
            GameLogger.Log("OnFbStoryPostError");
        }

        private void OnStoryPostSuccess(IRequestResponse obj)
        {
            // A successful response is expected to be an IWallPostRequestResponse; a null response
            // skips the log line.
            var storyPost = (IWallPostRequestResponse)obj;
            if (storyPost != null)
            {
                GameLogger.Log("OnFbStoryPostSuccess: " + storyPost.PostId);
            }
        }
    }
}
