/*
 * Gives callers one entry point for social posting, splitting the work between a wall-post manager
 * and a Facebook user-story manager that share the StateManager. A user story is sent only while
 * no wall post has been made, so the two kinds of post are exclusive within one round of temporary
 * data.
 */
using Assets.game.modelsView.content;
using Assets.game.modelsView.social;
using UnityEngine;
using socialData = Assets.game.Components.SocialAuth.socialData;

namespace Assets.game.Components
{
    public class SocialPostManager
    {
        private WallPostManager _wallPostManager;

        public SocialPostManager(stateManager.StateManager stateManager)
        {
            FbStoryManager = new FbUserStoryPostManager(stateManager);
            _wallPostManager = new WallPostManager(stateManager);
        }

        public FbUserStoryPostManager FbStoryManager { get; private set; }

        public void CreateWallPost(SocialAuth.ISocialInfo playerSocialInfo, SocialAuth.ISocialInfo targetSocialInfo, SocialAttachment socialAttachment)
        {
            _wallPostManager.CreateWallPost(playerSocialInfo, targetSocialInfo, socialAttachment);
        }

        public void CreateUserStory(SocialAuth.ISocialInfo playerSocialInfo, SocialAuth.ISocialInfo targetSocialInfo, SocialAttachment socialAttachment)
        {
            // Once the wall-post manager reports WallPostMade, story requests are silently
            // dropped.
            if (_wallPostManager.WallPostMade)
                return;

            FbStoryManager.SendUserStory(playerSocialInfo, targetSocialInfo, socialAttachment);
        }

        /// <summary>
        /// Only the wall-post manager's temporary data is cleared; the story manager is untouched.
        /// </summary>
        public void ClearTempData()
        {
            _wallPostManager.ClearTempData();
        }
    }
}
