/*
 * Marker event type that adds nothing to Event beyond its own type.
 */
using assets.framework.core.events;

namespace assets.framework.social.oauth
{
	public class OAuthEvent : Event
	{
	}
}
