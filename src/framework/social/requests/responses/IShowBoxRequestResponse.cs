/*
 * Declares a request response that carries a single Response string from a box request.
 */
namespace Assets.framework.social.requests.responses
{
	public interface IShowBoxRequestResponse : IRequestResponse
	{
		string Response { get; }
	}
}
