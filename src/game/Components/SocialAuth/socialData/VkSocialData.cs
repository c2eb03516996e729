/*
 * Holds a VK player's profile under "vk_"-prefixed keys and refreshes it from a VK users.get
 * record. The constructor loads fields without events, and the setters raise OnChanged with the
 * keys SerializeData writes, plus OnChangeName and OnChangePhotoUrl.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.Components.SocialAuth.socialData
{
    public class VkSocialData : SocialData
    {
        public VkSocialData(RawNode node)
        {
            if (node != null)
            {
                Uid = node.GetString("vk_id");
                Name = node.GetString("vk_name");
                PhotUrl = node.GetString("vk_photo");
            }
        }

        public override void UpdateData(RawNode node)
        {
            // Joins first and last name with one space; a first_name of "A" and a last_name of "B"
            // give "A B".
            SetName(node.GetString("first_name") + " " + node.GetString("last_name"));
            // Reads photo_50, the field VkSocialService.GetSocial requests, so both sides must
            // agree on that name.
            SetPhotoUrl(node.GetString("photo_50"));
        }

        public override void SetUid(string id)
        {
            base.SetUid(id);
            CallEvent("vk_id", id);
        }

        public override void SetName(string name)
        {
            base.SetName(name);
            CallEvent("vk_name", name);
            if (OnChangeName != null)
            {
                OnChangeName(name);
            }
        }

        public override void SetPhotoUrl(string photoUrl)
        {
            base.SetPhotoUrl(photoUrl);
            CallEvent("vk_photo", photoUrl);
            if (OnChangePhotoUrl != null)
            {
                OnChangePhotoUrl(photoUrl);
            }
        }

        public override Dictionary<string, object> SerializeData()
        {
            var node = new Dictionary<string, object>();
            node["vk_id"] = Uid;
            node["vk_name"] = Name;
            node["vk_photo"] = PhotUrl;
            return node;
        }
    }
}
