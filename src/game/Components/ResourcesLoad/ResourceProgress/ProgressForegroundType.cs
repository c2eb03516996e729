/*
 * Enumerates progress foreground colours; Blue is the default value.
 */
namespace Assets.game.Components.ResourcesLoad.ResourceProgress
{
    public enum ProgressForegroundType
    {
        Blue,
        Gray,
        Orange,
        Red,
        Yellow
    }
}
