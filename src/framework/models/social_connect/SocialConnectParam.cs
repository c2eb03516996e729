/*
 * Immutable key/value payload attached to SocialConnect events, naming which profile field changed
 * and its new value.
 */
namespace Assets.framework.models.social_connect
{
    using assets.framework.core.events;

    public class SocialConnectParam : IModelParams
    {
        public string Key { get; private set; }

        public string Value { get; private set; }

        public SocialConnectParam(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
