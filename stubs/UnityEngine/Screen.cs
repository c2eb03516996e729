// Stands in for the Unity engine: Screen (a desktop window, 1280x720 unless SetResolution changes it) and Cursor.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public int refreshRate { get; set; }
    }

    public sealed class Screen
    {
        const int DefaultWidth = 1280;
        const int DefaultHeight = 720;

        static int widthValue = DefaultWidth;
        static int heightValue = DefaultHeight;

        static Screen()
        {
            ResetHooks.Add(() =>
            {
                widthValue = DefaultWidth;
                heightValue = DefaultHeight;
                fullScreen = false;
                orientation = ScreenOrientation.LandscapeLeft;
            });
        }

        public static int width
        {
            get { return widthValue; }
        }

        public static int height
        {
            get { return heightValue; }
        }

        public static float dpi
        {
            // Always 96 here; Unity reports the display's real DPI.
            get { return 96f; }
        }

        public static bool fullScreen { get; set; }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        // The display the window is on.
        public static Resolution currentResolution
        {
            // Always 1920x1080 at 60 Hz here; Unity reports the display's current mode.
            get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            widthValue = width;
            heightValue = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorMode
    {
    }

    public sealed class Cursor
    {
        /// <summary>
        /// Does nothing here; Unity shows the texture as the cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
