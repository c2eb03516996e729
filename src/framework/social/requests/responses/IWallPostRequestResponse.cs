/*
 * Declares a request response that carries the PostId string of a wall post.
 */
namespace Assets.framework.social.requests.responses
{
	public interface IWallPostRequestResponse : IRequestResponse
	{
		string PostId { get; }
	}
}
