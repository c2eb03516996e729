/*
 * Places two corner markers around a square whose side is the longer screen dimension in pixels
 * plus 522. The positions are set at Start and recomputed on each orientation change, and
 * OnDestroy removes the handler.
 */
using UnityEngine;

namespace Assets.game.Components
{
    public class CameraViewportScaler : MonoBehaviour
    {
        private const int Offset = 512;
        public Transform TopLeftWidget;
        public Transform BottomRightWidget;

        public void Start()
        {
            ScreenInfo.OnOrientationChange += OnResolutionChange;
            OnResolutionChange();
        }

        private void OnResolutionChange()
        {
            UpdateViewportRect();
        }

        public void UpdateViewportRect()
        {
            var sideWidth = GetRectSide();
            TopLeftWidget.localPosition = new Vector3(-sideWidth / 2f, sideWidth / 2f);
            BottomRightWidget.localPosition = new Vector3(sideWidth / 2f, -sideWidth / 2f);
        }

        public int GetRectSide()
        {
            var sizes = ScreenInfo.GetPixelScreenSizes();
            // A 1920x1080 screen gives a side of 2442, which puts the markers at ±1221.
            var sideWidth = (int)(sizes.x > sizes.y ? sizes.x : sizes.y) + Offset + 10;
            return sideWidth;
        }

        private void OnDestroy()
        {
            ScreenInfo.OnOrientationChange -= OnResolutionChange;
        }
    }
}
