/*
 * Holds the game's own local profile under unprefixed keys: id, name, country, device and photo.
 * The constructor assigns fields without events. The setters raise OnChanged under the same keys
 * SerializeData writes, and UpdateData refreshes name, country and device together.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.Components.SocialAuth.socialData
{
    /// <summary>
    /// SetUid is not overridden, so id changes, including the one made by Clear, raise no OnChanged
    /// event here.
    /// </summary>
    public class LocalSocialData : SocialData
    {
        public LocalSocialData(RawNode node)
        {
            if (node != null)
            {
                Uid = node.GetString("id");
                Name = node.GetString("name");
                Country = node.GetString("country");
                Device = node.GetString("device");
                PhotUrl = node.GetString("photo");
            }
        }

        /// <summary>
        /// The photo is not part of the refresh; it changes only through SetPhotoUrl.
        /// </summary>
        public override void UpdateData(RawNode node)
        {
            SetName(node.GetString("name"));
            SetCountry(node.GetString("country"));
            SetDevice(node.GetString("device"));
        }

        public override void SetName(string name)
        {
            base.SetName(name);
            // Unlike the platform subclasses, this raises only OnChanged and never OnChangeName.
            CallEvent("name", name);
        }

        public override void SetCountry(string country)
        {
            base.SetCountry(country);
            CallEvent("country", country);
        }

        public override void SetDevice(string device)
        {
            base.SetDevice(device);
            CallEvent("device", device);
        }

        public override void SetPhotoUrl(string photoUrl)
        {
            base.SetPhotoUrl(photoUrl);
            CallEvent("photo", photoUrl);
        }

        public override Dictionary<string, object> SerializeData()
        {
            var node = new Dictionary<string, object>();
            node["id"] = Uid;
            node["name"] = Name;
            node["photo"] = PhotUrl;
            node["country"] = Country;
            node["device"] = Device;

            return node;
        }
    }
}
