/*
 * Detects the display type at startup, locks the screen orientation to match it, and then follows
 * screen and orientation changes while the game runs. Awake sets a 30 fps target and turns
 * multi-touch off. It measures the long and short screen sides, classifies the device as HD and as
 * mobile, chooses portrait for mobile and landscape for other devices, and records
 * CurrentResolution. Start sizes the first UIRoot and raises OnOrientationChange once. Update then
 * polls for size changes, which raise OnResolutionChange, and rotates within the allowed
 * orientation family until EnableAutorotate(false) is called. All results are static, so other
 * code reads them without holding this component.
 */
using System;
using Assets.game.logger;
using UnityEngine;

namespace Assets.game
{
    public class ScreenInfo : MonoBehaviour
    {
        /// <summary>
        /// Holds a DeviceOrientation value cast into ScreenOrientation; Update casts it back to
        /// DeviceOrientation to compare it with the live device reading.
        /// </summary>
        private static ScreenOrientation _savedOrientation;
        public static Action OnOrientationChange;
        public static Action<Vector2> OnResolutionChange;
        /// <summary>
        /// This flag is per instance, while _isEnable is static and shared, so OnDestroy stops only
        /// this component's Update.
        /// </summary>
        private bool _initialized;
        private static bool _isEnable;
        /// <summary>
        /// _sizeX always holds the long side and _sizeY the short side, whatever way the screen is
        /// turned.
        /// </summary>
        private int _sizeX;
        private int _sizeY;
        public static Vector2 CurrentResolution { get; private set; }
        public static bool IsMobile { get; private set; }
        public static bool IsHD { get; private set; }
        public static float Diagonal { get; private set; }
        public static bool IsHorizontal { get; private set; }

        public void Awake()
        {
            Application.targetFrameRate = 30;
            Input.multiTouchEnabled = false;

            // Clearing the event here drops any handler added before this Awake, so handlers must
            // subscribe after it to receive the call from Start.
            OnOrientationChange = null;
            _sizeX = Screen.width <= Screen.height ? Screen.height : Screen.width;
            _sizeY = Screen.width >= Screen.height ? Screen.height : Screen.width;
            // HD is judged on the short side only, so 1920x1080 counts as HD and 1280x720 does
            // not.
            IsHD = _sizeY >= 1000 ;
            float diagonal;
            IsMobile = CheckMobile(out diagonal);
            Diagonal = diagonal;

            GameLogger.Log("Diagonal : " + Diagonal + ", IsHD : " + IsHD);

            var orientation = Input.deviceOrientation;
            // A mobile device is locked to a portrait variant and any other device to a landscape
            // variant, facing the way the device is currently held.
            if (IsMobile)
                Screen.orientation = orientation == DeviceOrientation.PortraitUpsideDown ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.Portrait;
            else
                Screen.orientation = orientation == DeviceOrientation.LandscapeRight ? ScreenOrientation.LandscapeRight : ScreenOrientation.LandscapeLeft;

            _savedOrientation = (ScreenOrientation)orientation;

            // Orientation follows the device class alone, so mobile means vertical and anything
            // else means horizontal.
            IsHorizontal = !IsMobile;
            
            // In portrait the short side becomes x; for example, a 720x1280 mobile screen gives
            // CurrentResolution (720, 1280).
            var x = !IsHorizontal ? _sizeY : _sizeX;
            var y = !IsHorizontal ? _sizeX : _sizeY;
            CurrentResolution = new Vector2(x, y);
        }

        void Start()
        {
            UpdateRoot();

            // Fires once after the UIRoot has been sized, so handlers can read the final layout.
            if (OnOrientationChange != null)
                OnOrientationChange();

            _initialized = true;
            _isEnable = true;
        }

        void UpdateRoot()
        {
            _sizeX = Screen.width <= Screen.height ? Screen.height : Screen.width;
            _sizeY = Screen.width >= Screen.height ? Screen.height : Screen.width;

            var x = !IsHorizontal ? _sizeY : _sizeX;
            var y = !IsHorizontal ? _sizeX : _sizeY;

            // Landscape uses a fixed height of 1280 on mobile and 1536 otherwise. Portrait scales
            // that value by height over width; for example, 720x1280 on mobile gives (int)(1280f /
            // 720 * 1280) = 2275. Minimum and maximum are set equal, which pins the UI height.
            UIRoot.list[0].minimumHeight = !IsHorizontal ? (int)((IsMobile ? 1280f : 1536f) / x * y) : IsMobile ? 1280 : 1536;
            UIRoot.list[0].maximumHeight = !IsHorizontal ? (int)((IsMobile ? 1280f : 1536f) / x * y) : IsMobile ? 1280 : 1536;
        }

        /// <summary>
        /// Returns the screen size in UI units: the height is clamped into the first UIRoot's range
        /// and the width is scaled to keep the aspect ratio.
        /// </summary>
        public static Vector2 GetPixelScreenSizes()
        {
            var sizeX = Screen.width <= Screen.height ? Screen.height : Screen.width;
            var sizeY = Screen.width >= Screen.height ? Screen.height : Screen.width;
            var currentX = !IsHorizontal ? sizeY : sizeX;
            var currentY = !IsHorizontal ? sizeX : sizeY;
            var nowSize = new Vector2(currentX, currentY);
            // For example, a 1920x1080 desktop screen with a range of 1536 has an aspect ratio of
            // 1.778, so the height rises to 1536 and the width to about 2730.7.
            var currentMispect = nowSize.x / nowSize.y;
            if (nowSize.y < UIRoot.list[0].minimumHeight)
            {
                nowSize.y = UIRoot.list[0].minimumHeight;
                nowSize.x = nowSize.y * currentMispect;
            }
            else if (nowSize.y > UIRoot.list[0].maximumHeight)
            {
                nowSize.y = UIRoot.list[0].maximumHeight;
                nowSize.x = nowSize.y * currentMispect;
            }

            return new Vector2(nowSize.x, nowSize.y);
        }

        private bool CheckMobile(out float diagonal)
        {
            diagonal = 0;
            var dpi = Screen.dpi;
            // A dpi of 0 means the density is not reported; the device is then treated as mobile
            // and Diagonal stays 0.
            if (dpi == 0)
                return true;

            var v = new Vector2(Screen.height, Screen.width);
            // The diagonal in inches is the pixel diagonal divided by dpi; for example, 1080x1920
            // at 400 dpi gives about 2203 / 400 = 5.5, which is at most 7.5, so the device counts
            // as mobile.
            diagonal = v.magnitude / dpi;
            return diagonal <= 7.5f;
        }

        void Update()
        {
            // Nothing is tracked before Start finishes, after OnDestroy, or while autorotate is
            // off; this includes resolution changes.
            if (!_initialized || !_isEnable)
                return;

            var newSizeX = Screen.width > Screen.height ? Screen.width : Screen.height;
            var newSizeY = Screen.width < Screen.height ? Screen.width : Screen.height;
            // Because long and short sides are compared, a plain rotation that swaps width and
            // height does not count as a resize.
            if (newSizeX != _sizeX || newSizeY != _sizeY)
            {
                _sizeX = newSizeX;
                _sizeY = newSizeY;
                
                var x = IsHorizontal ? _sizeX : _sizeY;
                var y = IsHorizontal ? _sizeY : _sizeX;
                CurrentResolution = new Vector2(x, y);

                if (OnResolutionChange != null)
                    OnResolutionChange(CurrentResolution);
            }

            var orientation = Input.deviceOrientation;
            // Face-up, face-down and unknown readings give no usable direction, so the current
            // lock is kept.
            if (IsAnyOrientation(orientation))
                return;

            if (IsMobile)
            {
                // A mobile device follows only the two portrait variants, and any other device
                // only the two landscape variants; a reading from the other family is ignored.
                if (IsPortrait(orientation))
                {
                    if (orientation != (DeviceOrientation)_savedOrientation)
                    {
                        Screen.orientation = orientation == DeviceOrientation.PortraitUpsideDown ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.Portrait;
                        _savedOrientation = (ScreenOrientation)orientation;
                    }
                }
            }
            else
            {
                if (IsLandscape(orientation))
                {
                    if (orientation != (DeviceOrientation)_savedOrientation)
                    {
                        Screen.orientation = orientation == DeviceOrientation.LandscapeRight ? ScreenOrientation.LandscapeRight : ScreenOrientation.LandscapeLeft;
                        _savedOrientation = (ScreenOrientation)orientation;
                    }
                }
            }
        }

        void CallOnChangeOrientation(bool newOrientation)
        {
            // Sets the orientation flag, then recomputes the UIRoot height for it before notifying
            // handlers.
            IsHorizontal = newOrientation;
            UpdateRoot();

            if (OnOrientationChange != null)
                OnOrientationChange();
        }

        public static void EnableAutorotate(bool isEnable)
        {
            // Turning this off stops all of Update's tracking for every instance, because the flag
            // is static.
            _isEnable = isEnable;
        }

        private static bool IsAnyOrientation(DeviceOrientation orientation)
        {
            return orientation == DeviceOrientation.FaceUp ||
                   orientation == DeviceOrientation.FaceDown ||
                   orientation == DeviceOrientation.Unknown;
        }

        private static bool IsLandscape(DeviceOrientation orientation)
        {
            return orientation == DeviceOrientation.LandscapeLeft ||
                   orientation == DeviceOrientation.LandscapeRight;
        }

        private static bool IsPortrait(DeviceOrientation orientation)
        {
            return orientation == DeviceOrientation.Portrait ||
                   orientation == DeviceOrientation.PortraitUpsideDown;
        }

        public static bool IsOldDevice()
        {
            // SystemInfo.systemMemorySize is reported in megabytes, so a device counts as old
            // below 600 MB of RAM.
            return SystemInfo.systemMemorySize < 600;
        }

        void OnDestroy()
        {
            _initialized = false;
        }
    }
}
