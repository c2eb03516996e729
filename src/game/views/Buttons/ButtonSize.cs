/*
 * Three button sizes; Small is the zero, default value.
 */
namespace Assets.game.views.Buttons
{
    public enum ButtonSize
    {
        Small,
        Medium,
        Large
    }
}
