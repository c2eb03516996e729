/*
 * Holds the look settings of a button. GetContentName joins the size and type enum names into a
 * content key, for example "button_Medium_" followed by the type name.
 */
using UnityEngine;

namespace Assets.game.views.Buttons
{
    public class ButtonPlacer : MonoBehaviour
    {
        public ButtonType ButtonType;
        public ButtonColor ButtonColor;
        public ButtonSize ButtonSize = ButtonSize.Medium;

        public bool ScaleWhenNotHover;

        [HideInInspector]
        public string IconName;

        public string GetContentName()
        {
            return "button_" + ButtonSize + "_" + ButtonType;
        }
    }
}
