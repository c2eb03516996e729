// Stand-in for NGUI's NGUIMath: the spring easing, plus the rectangle and bounds sums that the
// layout stand-ins (anchors, grids, tables, scroll views, drag cameras) share.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>
    /// Moves from towards to as a spring of the given strength would in deltaTime seconds.
    /// </summary>
    public static float SpringLerp(float from, float to, float strength, float deltaTime)
    {
        return Mathf.Lerp(from, to, SpringFactor(strength, deltaTime));
    }

    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        return Vector3.Lerp(from, to, SpringFactor(strength, deltaTime));
    }

    static float SpringFactor(float strength, float deltaTime)
    {
        if (deltaTime <= 0f || strength <= 0f) return 0f;
        return 1f - Mathf.Exp(-strength * deltaTime);
    }

    /// <summary>
    /// The rectangle that an object covers, in world space: a widget's rectangle, a panel's view,
    /// or the whole screen for the UI root. False for any other object.
    /// </summary>
    internal static bool GetWorldRect(Transform t, out Vector3 min, out Vector3 max)
    {
        min = max = Vector3.zero;
        UIWidget widget = t.GetComponent<UIWidget>();
        UIPanel panel = t.GetComponent<UIPanel>();
        UIRoot root = t.GetComponent<UIRoot>();
        Vector3 localMin, localMax;
        if (widget != null)
        {
            widget.GetLocalRect(out localMin, out localMax);
        }
        else if (panel != null)
        {
            panel.GetLocalViewRect(out localMin, out localMax);
        }
        else if (root != null)
        {
            float h = root.activeHeight;
            float w = h * Screen.width / Mathf.Max(Screen.height, 1);
            localMin = new Vector3(-w * 0.5f, -h * 0.5f, 0f);
            localMax = new Vector3(w * 0.5f, h * 0.5f, 0f);
        }
        else
        {
            return false;
        }
        min = t.TransformPoint(localMin);
        max = t.TransformPoint(localMax);
        return true;
    }

    /// <summary>
    /// The bounds of every active widget under content (content included), in relativeTo's space.
    /// False when there is none.
    /// </summary>
    internal static bool CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, out Vector3 min, out Vector3 max)
    {
        min = new Vector3(float.MaxValue, float.MaxValue, 0f);
        max = new Vector3(float.MinValue, float.MinValue, 0f);
        bool found = false;
        foreach (UIWidget widget in content.GetComponentsInChildren<UIWidget>())
        {
            if (!widget.enabled) continue;
            Vector3 localMin, localMax;
            widget.GetLocalRect(out localMin, out localMax);
            Vector3 a = relativeTo.InverseTransformPoint(widget.transform.TransformPoint(localMin));
            Vector3 b = relativeTo.InverseTransformPoint(widget.transform.TransformPoint(localMax));
            min = Vector3.Min(min, Vector3.Min(a, b));
            max = Vector3.Max(max, Vector3.Max(a, b));
            found = true;
        }
        min.z = max.z = 0f;
        return found;
    }
}
