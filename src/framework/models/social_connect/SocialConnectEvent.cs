/*
 * Event categories that SocialConnect raises: Changed for profile data and ChangedToken for
 * SetToken.
 */
namespace Assets.framework.models.social_connect
{
    using assets.framework.core.events;

    public class SocialConnectEvent : IModelEvent
    {
        public EventCategory Changed = new EventCategory("social_changed");
        public EventCategory ChangedToken = new EventCategory("token_changed");
    }
}
