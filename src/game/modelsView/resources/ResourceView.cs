/*
 * Reads one resource's display and shop settings from a RawNode. Icon, mesh, prefab, caption,
 * requirement and target names default to empty strings. Flags default to false, except
 * ShowChestReward and FbConnectionReward, which default to true. The six icon properties have
 * protected setters, so a derived view can overwrite them after this constructor has run; every
 * other property can only be set here.
 */
using assets.framework.core.repositories;
using System;

namespace Assets.game.modelsView.resources
{
    public class ResourceView : ModelView
    {
        public string IconSmall { get; protected set; }
        public string IconMedium { get; protected set; }
        public string IconLarge { get; protected set; }
        public string IconStored { get; protected set; }
        public string IconStoredLarge { get; protected set; }
        public string IconAmount { get; protected set; }
        public string FlyingIcon { get; private set; }
        public string CollectedIcon { get; private set; }
        public string BoosterId { get; private set; }
        public string ShopPrefab { get; private set; }
        public string RequirementText { get; private set; }
        public string TargetBuilding { get; private set; }
        public string TargetResource { get; private set; }
        public string Mesh { get; private set; }
        public bool Stored { get; private set; }
        public bool Buyable { get; private set; }
        public bool Hidden { get; private set; }
        public bool ShowChestReward { get; private set; }
        public bool FbConnectionReward { get; private set; }
        public string StoreCaptionText { get; private set; }
        public string StoreCaptionDescription { get; private set; }
        public string StoreCaptionIcon { get; private set; }

        public ResourceView(RawNode node) : base(node)
        {
            IconSmall = node.GetString("icon_small", String.Empty);
            IconMedium = node.GetString("icon_medium", String.Empty);
            IconLarge = node.GetString("icon_large", String.Empty);
            IconStored = node.GetString("icon_stored", String.Empty);
            IconStoredLarge = node.GetString("icon_stored_large", String.Empty);
            IconAmount = node.GetString("icon_amount", String.Empty);
            FlyingIcon = node.GetString("flying_icon", String.Empty);
            CollectedIcon = node.GetString("collected_icon", String.Empty);
            BoosterId = node.GetString("booster_id", String.Empty);
            ShopPrefab = node.GetString("shop_prefab", String.Empty);
            TargetBuilding = node.GetString("target_building", String.Empty);
            TargetResource = node.GetString("target_resource", String.Empty);
            Mesh = node.GetString("mesh", String.Empty);
            RequirementText = node.GetString("requirement_text", String.Empty);
            // A resource lacking these three keys counts as neither stored, buyable nor hidden;
            // only an explicit true in the data enables them.
            Stored = node.GetBool("stored", false);
            Buyable = node.GetBool("buyable", false);
            Hidden = node.GetBool("hidden", false);
            // These two default to true, so a resource whose data omits them still reports both
            // rewards; the data must say false to turn them off.
            ShowChestReward = node.GetBool("show_chest_reward", true);
            FbConnectionReward = node.GetBool("fb_connection_reward", true);
            StoreCaptionText = node.GetString("store_caption_text", String.Empty);
            StoreCaptionDescription = node.GetString("store_caption_description", String.Empty);
            StoreCaptionIcon = node.GetString("store_caption_icon", String.Empty);
        }
    }
}
