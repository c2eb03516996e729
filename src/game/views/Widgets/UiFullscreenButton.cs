/*
 * Switches the application between windowed and fullscreen when its object is pressed, and shows
 * the icon that matches Screen.fullScreen. The screen size captured in Start becomes the windowed
 * resolution when leaving fullscreen. Init registers the press handler. OnChangeModeAction lets an
 * owner react just before each switch. ToggleMode flips the FX mute flag and has nothing to do
 * with fullscreen.
 */
using System;
using Assets.game.Components.ResourcesLoad;
using Assets.game.stateManager;
using UnityEngine;

using Assets.game.views.Buttons;

namespace Assets.game.views.Widgets
{
    public class UiFullscreenButton : MonoBehaviour
    {
        public Transform Root;
        public UISprite IconOn;
        public UISprite IconOff;

        private StateManager _stateManager;
        /// <summary>
        /// Window size taken in Start; it is restored by SetResolution when fullscreen is left.
        /// </summary>
        private int _windowWidth;
        private int _windowHeight;

        public Action OnChangeModeAction;

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;

            // The handler is added with +=, so Init should run once; a second call would make one
            // press toggle twice.
            UIEventListener.Get(gameObject).onPress += OnFullscreenClicked;
        }

        #region Actions

        private void OnFullscreenClicked(GameObject go, bool down)
        {
            // Only the press-down edge acts; the release is ignored.
            if (down)
            {
                Root.localScale = Vector3.one;

                if (OnChangeModeAction != null)
                    OnChangeModeAction();

                if (Screen.fullScreen)
                {
                    // On WebGL the fullScreen flag is set directly, in addition to the
                    // SetResolution call.
                    if (Application.platform == RuntimePlatform.WebGLPlayer)
                    {
                        Screen.fullScreen = false;
                    }
                    Screen.SetResolution(_windowWidth, _windowHeight, false);
                }
                else
                {
                    if (Application.platform == RuntimePlatform.WebGLPlayer)
                    {
                        Screen.fullScreen = true;
                    }
                    // Entering fullscreen uses the monitor's current resolution rather than the
                    // stored window size.
                    var curResolution = Screen.currentResolution;
                    Screen.SetResolution(curResolution.width, Screen.currentResolution.height, true);
                }
            }
        }

        public void ToggleMode()
        {
            _stateManager.SoundManager.SetMuteFxSound(!_stateManager.SoundManager.IsMuteFxSound);
        }

        private void Start()
        {
            _windowWidth = Screen.width;
            _windowHeight = Screen.height;
        }

        /// <summary>
        /// The icon is polled from Screen.fullScreen, so it also follows fullscreen changes made by
        /// other means.
        /// </summary>
        void FixedUpdate()
        {
            if (Screen.fullScreen)
            {
                IconOn.gameObject.SetActive(true);
                IconOff.gameObject.SetActive(false);
            }
            else
            {
                IconOn.gameObject.SetActive(false);
                IconOff.gameObject.SetActive(true);
            }
        }

        #endregion
    }
}
