/*
 * Holds a Game Center profile under "gc_"-prefixed keys. The constructor assigns fields silently,
 * and each setter raises OnChanged with the key SerializeData uses, so saved and event keys stay
 * in step.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.Components.SocialAuth.socialData
{
    public class GcSocialData : SocialData
    {
        public GcSocialData(RawNode node)
        {
            if (node != null)
            {
                Uid = node.GetString("gc_id");
                Name = node.GetString("gc_name");
                PhotUrl = node.GetString("gc_photo");
            }
        }

        /// <summary>
        /// Refreshes only the name from "gc_name"; the id and photo are left unchanged.
        /// </summary>
        public override void UpdateData(RawNode node)
        {
            SetName(node.GetString("gc_name"));
        }

        public override void SetUid(string id)
        {
            base.SetUid(id);
            CallEvent("gc_id", id);
        }

        public override void SetName(string name)
        {
            base.SetName(name);
            CallEvent("gc_name", name);
            if (OnChangeName != null)
            {
                OnChangeName(name);
            }
        }

        /// <summary>
        /// Raises OnChanged only; OnChangePhotoUrl is not invoked here.
        /// </summary>
        public override void SetPhotoUrl(string photoUrl)
        {
            base.SetPhotoUrl(photoUrl);
            CallEvent("gc_photo", photoUrl);
        }

        public override Dictionary<string, object> SerializeData()
        {
            var node = new Dictionary<string, object>();
            node["gc_id"] = Uid;
            node["gc_name"] = Name;
            node["gc_photo"] = PhotUrl;

            return node;
        }
    }
}
