/*
 * Holds string names used to look up content: one asset source for the avatar view and one prefab
 * for requirement text. Each constant's value equals its own name.
 */
namespace Assets.game.Components
{
    public static class ContentConstants
    {
        public static class AssetSourceNames
        {
            public const string ui_avatar_view = "ui_avatar_view";
        }

        public static class PrefabsNames
        {
            public const string UIRequirementText = "UIRequirementText";
        }
    }
}
