/*
 * Adds one assignable sprite field to the base button controller, with no behaviour of its own.
 */
namespace Assets.game.Components
{
    using Assets.game.views.Buttons;

    public class UiButtonIconController : UiButtonController
    {
        public UISprite IconSprite;
    }
}
