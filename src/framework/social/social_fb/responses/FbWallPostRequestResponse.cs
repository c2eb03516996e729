/*
 * Holds the post id reported by a finished share, stored unchanged as PostId.
 */
using Assets.framework.social.requests.responses;

namespace Assets.framework.social.social_fb.responses
{
    public class FbWallPostRequestResponse : IWallPostRequestResponse
    {
        public string PostId { get; private set; }

        public FbWallPostRequestResponse(string response)
        {
            PostId = response;
        }
    }
}
