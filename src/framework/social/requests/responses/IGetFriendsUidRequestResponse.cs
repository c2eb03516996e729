/*
 * Declares a request response that carries friend ids as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace Assets.framework.social.requests.responses
{
	public interface IGetFriendsUidRequestResponse : IRequestResponse
	{
		Dictionary<string, string> FriendIds { get; }
	}
}
