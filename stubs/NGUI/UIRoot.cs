// Stand-in for NGUI's UIRoot: the root of the UI. Every enabled root is listed in UIRoot.list; the
// UI's virtual height follows the screen height, clamped between minimumHeight and maximumHeight, and the
// root is scaled so that the UI's height is two units: the view of a camera of orthographicSize 1.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();

    public int manualWidth = 1280;
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    /// <summary>
    /// The height of the UI in virtual pixels.
    /// </summary>
    internal int activeHeight
    {
        get
        {
            int height = Mathf.Max(Screen.height, 1);
            if (height < minimumHeight) return minimumHeight;
            if (height > maximumHeight) return maximumHeight;
            return height;
        }
    }

    /// <summary>
    /// Virtual pixels per screen pixel.
    /// </summary>
    public float pixelSizeAdjustment
    {
        get { return (float)activeHeight / Mathf.Max(Screen.height, 1); }
    }

    protected virtual void OnEnable()
    {
        list.Add(this);
        UpdateScale();
    }

    protected virtual void Update()
    {
        UpdateScale();
    }

    void UpdateScale()
    {
        float size = 2f / activeHeight;
        transform.localScale = new Vector3(size, size, size);
    }

    protected virtual void OnDisable()
    {
        list.Remove(this);
    }

    protected virtual void OnDestroy()
    {
        list.Remove(this);
    }
}
