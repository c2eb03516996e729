/*
 * Shows the newest chat message on the main screen as a short-lived overlay that fades out. Init
 * subscribes to the chat manager's message event and sizes the overlay to the current
 * orientation's chat bounds. Each incoming message restarts the fade timer. OnDestroy removes the
 * subscription.
 */
using System.Collections;
using Assets.game.stateManager;
using UnityEngine;

namespace Assets.game.views.JabberChat
{
    public class JabberChatButton : MonoBehaviour
    {
        public GameObject Root;
        public UILabel MessageLabel;
        public UISprite MessageBackground;
        public UIWidget MessageObjectWidget;

        private StateManager _stateManager;
        private int _maxTextLength;

        public void Init(StateManager stateManager)
        {
            // The overlay starts fully transparent and empty until a message arrives.
            MessageObjectWidget.alpha = 0f;
            MessageLabel.text = string.Empty;

            _stateManager = stateManager;
            _stateManager.Display.JabberChatManager.OnMessageTimeRecieved += OnChatMessageRecieved;
            // The button stays inactive while the tutorial is running.
            gameObject.SetActive(!_stateManager.TutorialDirector.IsEnabled);
            OnChangeOrientation();
        }

        public void OnChangeOrientation()
        {
            // Casts the current screen to the main screen view, so this must only run while that
            // screen is shown.
            var mainScreen = ((UiMainScreenView) _stateManager.Display.CurrentScreen);

            var bounds = mainScreen.CurrentOrientation.ChatBounds.GetComponent<UIWidget>();
            bounds.ResetAndUpdateAnchors();
            MessageObjectWidget.transform.position = mainScreen.CurrentOrientation.ChatBounds.transform.position;
            MessageObjectWidget.SetDimensions(bounds.width, bounds.height);
        }

        private void OnChatMessageRecieved(string text)
        {
            // Messages are dropped while the full chat dialog is open or the tutorial runs.
            if ((_stateManager.Display.JabberChatManager.Dialog != null &&
                 _stateManager.Display.JabberChatManager.Dialog.IsShow) || _stateManager.TutorialDirector.IsEnabled)
                return;

            // Stops any fade already under way, so a new message gets a fresh five-second display.
            StopAllCoroutines();

            MessageObjectWidget.alpha = 1f;
            MessageLabel.enabled = true;
            MessageLabel.text = text;
            StartCoroutine(FadeOutText());
        }

        private IEnumerator FadeOutText()
        {
            yield return new WaitForSeconds(5f);
            // After the wait, alpha falls by 0.05 each frame, so a fully visible overlay takes
            // about 20 frames to vanish.
            while (MessageObjectWidget.alpha > 0f)
            {
                MessageObjectWidget.alpha -= 0.05f;
                yield return new WaitForEndOfFrame();
            }
            MessageLabel.enabled = false;
        }

        private void OnDestroy()
        {
            // Each link is checked because the state manager or its display may already be gone
            // when this object is destroyed.
            if (
                _stateManager != null &&
                _stateManager.Display != null &&
                _stateManager.Display.JabberChatManager != null
                )
            {
                _stateManager.Display.JabberChatManager.OnMessageTimeRecieved -= OnChatMessageRecieved;
            }
        }
    }
}
