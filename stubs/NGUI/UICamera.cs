// Stand-in for NGUI's UICamera: the UI's input state. With no real pointer it only reports what
// UnityEngine.Input holds and what a test sets (hovered object, touches, last hit).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    /// <summary>
    /// One pointer: the object it pressed and how far it has dragged since.
    /// </summary>
    public class MouseOrTouch
    {
        public GameObject pressed;
        public Vector2 totalDelta;
    }

    static readonly List<UICamera> mList = new List<UICamera>();

    public static GameObject hoveredObject;
    public static Vector2 lastTouchPosition;
    public static RaycastHit lastHit;
    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();

    /// <summary>
    /// The camera of the first enabled UICamera, else the main camera.
    /// </summary>
    public static Camera mainCamera
    {
        get
        {
            foreach (UICamera uiCamera in mList)
            {
                Camera cam = uiCamera.GetComponent<Camera>();
                if (cam != null) return cam;
            }
            return Camera.main;
        }
    }

    public static int touchCount
    {
        get { return CountInputSources(); }
    }

    /// <summary>
    /// Touches plus held mouse buttons.
    /// </summary>
    public static int CountInputSources()
    {
        int count = Input.touchCount;
        for (int button = 0; button < 3; ++button)
        {
            if (Input.GetMouseButton(button)) ++count;
        }
        return count;
    }

    public static bool IsPressed(GameObject go)
    {
        if (go == null) return false;
        if (currentTouch != null && currentTouch.pressed == go) return true;
        foreach (MouseOrTouch touch in activeTouches)
        {
            if (touch.pressed == go) return true;
        }
        return false;
    }

    protected virtual void OnEnable()
    {
        mList.Add(this);
    }

    protected virtual void OnDisable()
    {
        mList.Remove(this);
    }
}
