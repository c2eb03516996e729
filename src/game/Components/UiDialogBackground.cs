/*
 * Builds the shared frame behind a dialog. Init switches on every decorative part except Fade and
 * spawns the close button. SetSize copies a widget's dimensions and records them as StartSize,
 * which UpdateSize later narrows from or restores on mobile. Despose removes only the spawned
 * button.
 */
using Assets.game.stateManager;
using UnityEngine;
using Assets.game.views.Buttons;

namespace Assets.game.Components
{

    public class UiDialogBackground : MonoBehaviour
    {
        public GameObject TitlePlace;
		public GameObject CloseButtonPlacer;
		public GameObject Fade;
		public GameObject Shadows;
		public GameObject Frame;
		public GameObject BackgroundObject;
        public GameObject Background;
		public GameObject BackgroundGlow;
		public GameObject BottomShadow;

        [HideInInspector]
        public GameObject CloseButton;

        public UIWidget Widget;
        public UILabel TitleLabel;

        /// <summary>
        /// Zero until SetSize runs, so calling UpdateSize earlier would size the widget from zero.
        /// </summary>
        public Vector2 StartSize { get; private set; }

        public int AdditionalBackgroundWidthForMobile { get; set; }

        public void Init(StateManager stateManager)
        {
            TitlePlace.SetActive(true);
            CloseButtonPlacer.SetActive(true);
            Shadows.SetActive(true);
            Frame.SetActive(true);
            Fade.SetActive(false);
            BackgroundObject.SetActive(true);
            Background.SetActive(true);
            BackgroundGlow.SetActive(true);
            BottomShadow.SetActive(true);

            // The button is created under CloseButtonPlacer and kept in CloseButton, so an owner
            // can hook its click and Despose can remove it.
            CloseButton = stateManager.Display.AddChild(CloseButtonPlacer, "close_button");
            CloseButton.GetComponent<UiButtonController>().Init(stateManager);
            // Set here, so any value assigned before Init is overwritten with 80.
            AdditionalBackgroundWidthForMobile = 80;
        }

        public void SetSize(UIWidget widget)
        {
            Widget.width = widget.width;
            Widget.height = widget.height;
            // Resets the background to its parent's origin.
            transform.localPosition = Vector3.zero;
            StartSize = new Vector2(Widget.width, Widget.height);
        }

        /// <summary>
        /// Changes size only on mobile. Portrait sets the width to 80 less than the start width,
        /// however often it is called (for example 800 becomes 720 and stays 720).
        /// Landscape restores StartSize.
        /// </summary>
        public void UpdateSize()
        {
            if (ScreenInfo.IsMobile)
            {
                if (!ScreenInfo.IsHorizontal)
                {
                    Widget.width = (int)StartSize.x - AdditionalBackgroundWidthForMobile;
                }
                else
                {
                    Widget.SetDimensions((int)StartSize.x, (int)StartSize.y);
                }
            }
        }

        public void Despose()
        {
            // Only the close button is destroyed; the background object itself is left to its
            // owner.
            if (CloseButton != null)
            {
                Destroy(CloseButton);
            }
        }
    }
}
