/*
 * Enumerates the four sides a tooltip may face; Left is the default value.
 */
namespace Assets.game
{
    public enum TooltipOrientation
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
