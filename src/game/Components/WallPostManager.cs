/*
 * Makes a social wall post from a player to a target with a given attachment. CreateWallPost
 * stores the inputs in fields and calls PostOnFeed. If the social service is connected, PostOnFeed
 * posts right away; otherwise it binds and logs in first and retries from OnBindComplete after a
 * delay. WallPostMade turns true only in the success callback, and CreateWallPost and
 * ClearTempData reset it.
 */
using Assets.game.models;
using Assets.game.logger;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.modelsView.social;
using UnityEngine;
using Assets.game.Components.SocialAuth;
using Assets.framework.social.requests.responses;
using Assets.game.ga;
using Ga = Assets.game.ga.Ga;

namespace Assets.game.Components
{
    public class WallPostManager
    {
        public bool WallPostMade = false;

        private StateManager _stateManager;
        private SocialAttachment _wallPostSocialAttachment;
        private ISocialInfo _playerSocialInfo;
        private ISocialInfo _targetSocialInfo;


        public WallPostManager(StateManager stateManager)
        {
            _stateManager = stateManager;

        }

        #region tutorialHelper data
        public void ClearTempData()
        {
            WallPostMade = false;
                       
        }
        #endregion

        public void CreateWallPost(ISocialInfo playerSocialInfo, ISocialInfo targetSocialInfo, SocialAttachment socialAttachment)
        {
            GameLogger.Log("PlaterSocialnfoFbId:" + (playerSocialInfo == null ? "null" : playerSocialInfo.Uid) + " TargetSocialInfoFbId: " + (targetSocialInfo == null ? "null" : targetSocialInfo.Uid));
            // Missing player or target info is logged and no post is attempted.
            if (playerSocialInfo == null || targetSocialInfo == null)
            {
                return;
            }

            // The inputs are kept in fields because the post may run later from the login retry; a
            // new call before then replaces them.
            _playerSocialInfo = playerSocialInfo;
            _targetSocialInfo = targetSocialInfo;
            _wallPostSocialAttachment = socialAttachment;
            WallPostMade = false;

            PostOnFeed();
        }

        private void PostOnFeed()
        {
            ISocialService fbSocialService = _stateManager.SocialServices.SocialService;

			if (fbSocialService.IsConnected ())
            {
                GameLogger.Log("FB is connected, making wall post");

                fbSocialService.WallPost(_playerSocialInfo, _targetSocialInfo, _wallPostSocialAttachment, OnWallPostSuccess, OnWallPostError);

                // The analytics event is sent when the request is made, before success or error is
                // known.
                GameAnalyticsManager.SendDesignEvent("Social:Facebook:WallPostMade");
            }
            else
            {
                fbSocialService.BindAndLogin(true, OnBindComplete);                
            }            
        }

        private void OnBindComplete(bool obj)
        {
            GameLogger.Log("FB OnBindComplete");
            if (obj)
            {
                // On old devices, or when binding fails, no post is retried after login.
                if (!ScreenInfo.IsOldDevice())
                {
                    GameLogger.Log("FB PostOnFeed Timer");
                    // The retry waits 1.5 s and goes through PostOnFeed again, so a service that
                    // is still disconnected starts another bind.
                    Timer.Create(1.5f, PostOnFeed);                    
                }
            }
        }

        private void OnWallPostSuccess(Assets.framework.social.requests.responses.IRequestResponse response)
        {
            WallPostMade = true;
            IWallPostRequestResponse wallPostResponse = (IWallPostRequestResponse)response;

            Ga.Event("social_posts", "posted", _wallPostSocialAttachment.Id);

            GameLogger.Log("OnWallPostSuccess: " + wallPostResponse.PostId);
        }

        private void OnWallPostError(string error)
        {
            GameLogger.Log("OnWallPostError: " + error);
        }
    }
}
