/*
 * Declares the empty base interface that the other request response interfaces extend.
 */
namespace Assets.framework.social.requests.responses
{
	public interface IRequestResponse
	{
	}
}
