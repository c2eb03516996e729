/*
 * Holds a Google Play Games profile under "gpgs_"-prefixed keys. Constructor loading raises no
 * events, while each setter raises OnChanged with the same key that SerializeData writes, so a
 * listener can persist single fields.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.Components.SocialAuth.socialData
{
    public class GPGSSocialData : SocialData
    {
        public GPGSSocialData(RawNode node)
        {
            if (node != null)
            {
                Uid = node.GetString("gpgs_id");
                Name = node.GetString("gpgs_name");
                PhotUrl = node.GetString("gpgs_photo");
            }
        }

        /// <summary>
        /// Only the name is refreshed; the id and photo keep their stored values.
        /// </summary>
        public override void UpdateData(RawNode node)
        {
            SetName(node.GetString("gpgs_name"));
        }

        public override void SetUid(string id)
        {
            base.SetUid(id);
            CallEvent("gpgs_id", id);
        }

        public override void SetName(string name)
        {
            base.SetName(name);
            CallEvent("gpgs_name", name);
            if (OnChangeName != null)
            {
                OnChangeName(name);
            }
        }

        /// <summary>
        /// Raises OnChanged but not OnChangePhotoUrl, so photo listeners hear nothing from this
        /// class.
        /// </summary>
        public override void SetPhotoUrl(string photoUrl)
        {
            base.SetPhotoUrl(photoUrl);
            CallEvent("gpgs_photo", photoUrl);
        }

        public override Dictionary<string, object> SerializeData()
        {
            var node = new Dictionary<string, object>();
            node["gpgs_id"] = Uid;
            node["gpgs_name"] = Name;
            node["gpgs_photo"] = PhotUrl;

            return node;
        }
    }
}
