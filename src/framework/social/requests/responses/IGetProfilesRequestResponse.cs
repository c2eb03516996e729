/*
 * Declares a request response that carries SocialConnect profiles keyed by a string.
 */
using System.Collections.Generic;
using Assets.framework.models.social_connect;

namespace Assets.framework.social.requests.responses
{
	public interface IGetProfilesRequestResponse : IRequestResponse
	{
		Dictionary<string, SocialConnect> Profiles { get; }
	}
}
