// Stands in for the Unity engine: Input. There is no device: no touches, no mouse buttons and no keys, unless a test
// sets some with the stand-in-only SetMouse, SetTouches and PressKey (held until changed; "Down" holds for one frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved
    }

    public enum KeyCode
    {
        Escape
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public sealed class Input
    {
        static Vector3 mouse;
        static readonly HashSet<int> held = new HashSet<int>();
        static readonly HashSet<int> heldLastFrame = new HashSet<int>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static Touch[] touchList = new Touch[0];

        static Input()
        {
            ResetHooks.Add(() =>
            {
                mouse = Vector3.zero;
                held.Clear();
                heldLastFrame.Clear();
                keysDown.Clear();
                touchList = new Touch[0];
                multiTouchEnabled = true;
            });
        }

        // Called by EngineLoop at the end of each frame: button and key edges last one frame.
        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
            keysDown.Clear();
        }

        public static bool multiTouchEnabled { get; set; } = true;

        public static DeviceOrientation deviceOrientation
        {
            get { return DeviceOrientation.Unknown; }
        }

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static bool GetMouseButton(int button)
        {
            return held.Contains(button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return held.Contains(button) && !heldLastFrame.Contains(button);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static int touchCount
        {
            get { return touchList.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])touchList.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            return touchList[index];
        }

        // Stand-in only: moves the mouse and holds (or releases) the given buttons.
        public static void SetMouse(Vector3 position, params int[] heldButtons)
        {
            mouse = position;
            held.Clear();
            held.UnionWith(heldButtons);
        }

        // Stand-in only: the touches on the screen from now on (none when called without any).
        public static void SetTouches(params Touch[] current)
        {
            touchList = (Touch[])current.Clone();
        }

        // Stand-in only: the key goes down in the coming (or current) frame.
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }
    }
}
