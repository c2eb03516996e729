/*
 * Button kinds; TextPrice is the only value and so also the default.
 */
namespace Assets.game.views.Buttons
{
    public enum ButtonType
    {
        TextPrice
    }
}
