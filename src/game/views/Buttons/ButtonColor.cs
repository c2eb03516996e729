/*
 * Colour styles for buttons; None is the zero, default value.
 */
namespace Assets.game.views.Buttons
{
    public enum ButtonColor
    {
        None,
        Inactive,
        Green,
        Red,
        Yellow,
        Blue,
        RedColor,
        PurpleColor
    }
}
