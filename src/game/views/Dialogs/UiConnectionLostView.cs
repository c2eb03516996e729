 /*
  * Connection-lost notice that sets itself up without calling the base Init. Init wires its own
  * background, hides the close button and shows the message. The restart button stays hidden until
  * ShowRestart swaps the message for it. A restart click is honoured once: it resets the factory
  * singleton and reloads scene 0.
  */
 using Assets.game.Components;
using Assets.game.views.Buttons;
 using UnityEngine;
 using assets.framework.core.factories; 

namespace Assets.game.views.Dialogs
{
    public class UiConnectionLostView : UiDialogController
    {
        public UILabel InfoLabel;
        public UiDialogBackground DialogBack;
        public GameObject ButtonRestart;

        private bool isClicked=false;

        public void InitView()
        {
            // Public entry to the protected Init, which ends by calling Show.
            Init();
        }

        public void ShowRestart()
        {
            InfoLabel.gameObject.SetActive(false);
            ButtonRestart.SetActive(true);
        }

        private void AcceptButtonClicked(GameObject go)
        {
            if (isClicked) return;
            isClicked = true;

            // The factory singleton is reset before the first scene loads again.
            FactoryManager.ResetInstance();
            UnityEngine.Application.LoadLevel(0);  
        }

        protected override void Init()
        {
            DialogBackground = DialogBack;
            DialogBackground.SetSize(Widget);
            HeadLabel = DialogBackground.TitleLabel;
            DialogBackground.CloseButtonPlacer.SetActive(false);
            DialogBackground.TitleLabel.text = Localization.Get("ui-warning");
            InfoLabel.text = Localization.Get("ui-connection_lost");
            // Set by hand because base.Init is not called here.
            Inited = true;
            ButtonRestart.SetActive(false);
            UIEventListener.Get(ButtonRestart).onClickCustom += AcceptButtonClicked;
           
            
            Show();
        }
    }
}
