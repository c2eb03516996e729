/*
 * Sets the button's default background colour to white on each Init. This colour is restored
 * whenever the button is not pressed.
 */
namespace Assets.game.views.Buttons
{
    using UnityEngine;

    public class UiButtonControllerNotLight : UiButtonController
    {
        protected override void InnerInit()
        {
            base.InnerInit();

            this._backgroundDefaultColor = Color.white;
        }
    }
}
