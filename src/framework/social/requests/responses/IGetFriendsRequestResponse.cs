/*
 * Declares a request response that carries the friends as a list of ISocialInfo profiles.
 */
using System.Collections.Generic;
using Assets.game.Components.SocialAuth;

namespace Assets.framework.social.requests.responses
{
	public interface IGetFriendsRequestResponse : IRequestResponse
	{
		List<ISocialInfo> Friends { get; }
	}
}
