/*
 * Extends the base button with a text label whose outline (effectColor) follows the button colour
 * after the base class has swapped the background sprite. Each of the five named colours has a
 * fixed outline, and Inactive is grey. The price fields are only assignable here.
 */
namespace Assets.game.views.Buttons
{
    using UnityEngine;

    public class UiButtonTextController : UiButtonController
    {
        public UILabel TextLabel;
        public GameObject PriceObject;
        public UISprite PriceSprite;
        public UILabel PriceLabel;

        public override void ChangeState(ButtonColor color)
        {
            base.ChangeState(color);

            // The base call returns early for None, but this switch still runs. None has no case,
            // so the outline stays unchanged. TextLabel must be assigned for any of the listed
            // colours.
            switch (color)
            {
                case ButtonColor.Blue:
                    this.TextLabel.effectColor = new Color32(0, 120, 180, 255);
                    break;
                case ButtonColor.Green:
                    this.TextLabel.effectColor = new Color32(40, 130, 0, 255);
                    break;
                case ButtonColor.Yellow:
                    this.TextLabel.effectColor = new Color32(200, 120, 0, 255);
                    break;
                case ButtonColor.Red:
                    this.TextLabel.effectColor = new Color32(170, 30, 30, 255);
                    break;
                case ButtonColor.Inactive:
                    this.TextLabel.effectColor = new Color32(70, 70, 70, 255);
                    break;
            }
        }
    }
}
