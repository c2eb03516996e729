/*
 * Holds the raw Graph result text of a story post as its PostId.
 */
using Assets.framework.social.requests.responses;

namespace Assets.framework.social.social_fb.responses
{
	public class FbUserStoryPostRequestResponse : IWallPostRequestResponse
	{
		public string PostId { get; private set; }

		public FbUserStoryPostRequestResponse(string response)
		{
			PostId = response;
		}
	}
}
