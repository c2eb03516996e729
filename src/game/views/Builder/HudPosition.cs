/*
 * Three HUD placements, Right, Left and Top; Right is the default value.
 */
namespace Assets.game.views.Builder
{
    public enum HudPosition
    {
        Right,
        Left,
        Top
    }
}
