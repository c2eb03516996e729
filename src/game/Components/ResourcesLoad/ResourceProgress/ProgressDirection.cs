/*
 * Gives Left the value 1 and Right the value -1, not 0 and 1.
 */
namespace Assets.game.Components.ResourcesLoad.ResourceProgress
{
    public enum ProgressDirection
    {
        Left = 1,
        Right = -1
    }
}
