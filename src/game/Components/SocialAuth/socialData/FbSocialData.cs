/*
 * Holds a Facebook player's profile, loaded from "fb_"-prefixed saved keys and refreshed from a
 * Graph-style user node. Each setter updates the base value, then raises OnChanged with the
 * matching "fb_" key, and the name and photo setters also raise their dedicated events.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.Components.SocialAuth.socialData
{
    public class FbSocialData : SocialData
    {
        /// <summary>
        /// Assigns the properties directly instead of calling the setters, so loading saved data
        /// raises no change events.
        /// </summary>
        public FbSocialData(RawNode node)
        {
            if (node != null)
            {
                Uid = node.GetString("fb_id");
                Name = node.GetString("fb_name");
                PhotUrl = node.GetString("fb_photo");
                Locale = node.GetString("fb_locale");
            }
        }

        public override void UpdateData(RawNode node)
        {
            SetName(node.GetString("first_name"));
            // Reads the nested path picture → data → url, so the node must contain the picture
            // object with a data child.
            string url = node.GetNode("picture", '/').GetNode("data", '/').GetString("url");
            SetPhotoUrl(url);
            SetLocale(node.GetString("locale"));
            IsAppUser = node.GetBool("is_app_user");
        }

        /// <summary>
        /// Declared virtual instead of override, so it hides the base method: a call through a
        /// SocialData reference runs only the base setter and raises no "fb_locale" event.
        /// </summary>
        public virtual void SetLocale(string locale)
        {
            base.SetLocale(locale);
            CallEvent("fb_locale", locale);
        }

        public override void SetUid(string id)
        {
            base.SetUid(id);
            CallEvent("fb_id", id);
        }

        public override void SetName(string name)
        {
            base.SetName(name);
            CallEvent("fb_name", name);
            if (OnChangeName != null)
            {
                OnChangeName(name);
            }
        }

        public override void SetPhotoUrl(string photoUrl)
        {
            base.SetPhotoUrl(photoUrl);
            CallEvent("fb_photo", photoUrl);
            if (OnChangePhotoUrl != null)
            {
                OnChangePhotoUrl(photoUrl);
            }
        }

        public override Dictionary<string, object> SerializeData()
        {
            var node = new Dictionary<string, object>();
            node["fb_id"] = Uid;
            node["fb_name"] = Name;
            node["fb_photo"] = PhotUrl;

            return node;
        }
    }
}
