/*
 * Runs a helper overlay that plays its appear animation each time it is enabled. It ignores clicks
 * until the fade-in time has passed, then plays the disappear animation and deactivates itself on
 * the first click. On mobile it switches between vertical and horizontal layouts as the
 * orientation changes. It subscribes to orientation changes in Init and unsubscribes when it
 * starts to disappear, so a later enable replays the animation but only a new Init restores layout
 * switching.
 */
using System.Collections;
using Assets.game.logger;
using Assets.game.stateManager;
using UnityEngine;

using Assets.game.Components;
using Assets.game.Components.ResourcesLoad;
using Assets.game.views.Buttons;

namespace Assets.game.views.Widgets
{
    public class UiMainScreenHelperController : MonoBehaviour
    {
        public UISprite BackgroundSprite;
        public BoxCollider BackCollider;
        public Animator Animator;
        public GameObject VerticalRoot;
        public GameObject HorizontalRoot;

        private const float _fadeInTime = 4f;
        private const float _fadeOutTime = 2f;
        /// <summary>
        /// Stays false until the fade-in completes, and is cleared on the accepted click so the
        /// disappear sequence starts only once.
        /// </summary>
        private bool _clickEnabled = false;
        private StateManager _stateManager;

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;

            // Calling the handler straight after subscribing applies the current orientation at
            // once.
            ScreenInfo.OnOrientationChange += OnOrientationChange;
            OnOrientationChange();
        }

        private void OnOrientationChange()
        {
            // On non-mobile screens neither layout root is changed.
            if (!ScreenInfo.IsMobile)
                return;

            VerticalRoot.SetActive(!ScreenInfo.IsHorizontal);
            HorizontalRoot.SetActive(ScreenInfo.IsHorizontal);
        }

        void OnEnable()
        {
            StartCoroutine(AppearCoroutine());
        }

        private IEnumerator AppearCoroutine()
        {
            // The collider is enabled while the overlay appears so that it catches clicks, which
            // OnClicked ignores until the fade-in ends.
            BackCollider.enabled = true;
            Animator.SetTrigger("Appear");
            yield return new WaitForSeconds(_fadeInTime);
            _clickEnabled = true;
        }

        public void OnClicked()
        {
            if (_clickEnabled)
            {
                _clickEnabled = false;
                StartCoroutine(DisappearCoroutine());
            }
        }

        /// <summary>
        /// Sets up the starter pack button and opens its offer. The attention step runs after that
        /// dialog is destroyed, or at once if no dialog opened.
        /// </summary>
        private void ShowStarterPackDialog()
        {
            var currentScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
            currentScreen.InitStarterPackButton();
            var dialog = currentScreen.ShowOfferClick();
            currentScreen.ExtraBuilderView.SetActive(true);
            currentScreen.ExtraBuilderView.GetComponent<UiResourceView>().RefreshBuyButtonState();
            currentScreen.RightSideResourcesGrid.Reposition();
            if (dialog != null)
            {
                dialog.OnDestroyedDialog += ShowRateUsDialog;
            }
            else
            {
                ShowRateUsDialog();
            }
        }

        /// <summary>
        /// Lights the attention marker of the first UiButtonControllerAttention under the map
        /// button placer, unless the version check "pvp_start_d" passes. Each null check turns a
        /// missing piece into a no-op.
        /// </summary>
        private void ShowRateUsDialog()
        {
            if (_stateManager != null)
            {
                var currentScreen = _stateManager.Display.CurrentScreen as UiMainScreenView;
                if (currentScreen != null)
                {
                    var button = currentScreen.CurrentOrientation.MapButtonPlacer.GetComponentInChildren<UiButtonControllerAttention>();
                    if (button != null
                        && button.AttentionObject != null
                        && !_stateManager.Player.Versions.Check("pvp_start_d"))
                        button.AttentionObject.SetActive(true);
                }
            }
        }

        private IEnumerator DisappearCoroutine()
        {
            // Unsubscribing before the fade-out stops orientation events from reaching an overlay
            // that is going away.
            ScreenInfo.OnOrientationChange -= OnOrientationChange;
            BackCollider.enabled = false;
            // Resetting Appear keeps a still-pending Appear trigger from firing after Disappear.
            Animator.ResetTrigger("Appear");
            Animator.SetTrigger("Disappear");
            yield return new WaitForSeconds(_fadeOutTime);
            gameObject.SetActive(false);
        }
    }
}
