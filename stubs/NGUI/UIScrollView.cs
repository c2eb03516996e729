// Stand-in for NGUI's UIScrollView: scrolls the content of the panel on the same object by moving
// the panel and shifting its clipping the other way, and keeps the content inside the view.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
    }

    public Movement movement = Movement.Horizontal;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

    /// <summary>
    /// Content that fits inside the view cannot be dragged.
    /// </summary>
    public bool disableDragIfFits;

    UIPanel mPanel;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    bool canMoveHorizontally { get { return movement == Movement.Horizontal; } }

    bool canMoveVertically { get { return movement == Movement.Vertical; } }

    /// <summary>
    /// Moves the content by relative, in the scroll view's own space.
    /// </summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        if (panel != null) panel.clipOffset -= new Vector2(relative.x, relative.y);
    }

    /// <summary>
    /// Scrolls back to the start: the content's corner named by contentPivot meets the same corner
    /// of the view.
    /// </summary>
    public void ResetPosition()
    {
        Vector3 cMin, cMax, vMin, vMax;
        if (!GetRects(out cMin, out cMax, out vMin, out vMax)) return;
        Vector2 po = UIWidget.GetPivotOffset(contentPivot);
        Vector3 offset = new Vector3(
            canMoveHorizontally ? Mathf.Lerp(vMin.x, vMax.x, po.x) - Mathf.Lerp(cMin.x, cMax.x, po.x) : 0f,
            canMoveVertically ? Mathf.Lerp(vMin.y, vMax.y, po.y) - Mathf.Lerp(cMin.y, cMax.y, po.y) : 0f, 0f);
        MoveRelative(offset);
    }

    /// <summary>
    /// Brings the view back over the content after the content has changed.
    /// </summary>
    public void UpdatePosition()
    {
        RestrictWithinBounds(true);
    }

    public bool RestrictWithinBounds(bool instant)
    {
        return RestrictWithinBounds(instant, canMoveHorizontally, canMoveVertically);
    }

    /// <summary>
    /// Moves the content so that it leaves no empty edge in the view (or, when it is smaller than
    /// the view, so that it lies wholly inside). True when it had to move.
    /// </summary>
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
    {
        Vector3 cMin, cMax, vMin, vMax;
        if (!GetRects(out cMin, out cMax, out vMin, out vMax)) return false;
        Vector3 offset = new Vector3(
            horizontal ? ConstrainOffset(cMin.x, cMax.x, vMin.x, vMax.x) : 0f,
            vertical ? ConstrainOffset(cMin.y, cMax.y, vMin.y, vMax.y) : 0f, 0f);
        if (offset.sqrMagnitude < 0.0001f) return false;
        if (instant) MoveRelative(offset);
        else SpringPanel.Begin(gameObject, transform.localPosition + offset, 13f);
        return true;
    }

    /// <summary>
    /// A drag of delta over the scroll view or one of its items, along the movement axis only.
    /// </summary>
    internal void Drag(Vector2 delta)
    {
        Vector3 cMin, cMax, vMin, vMax;
        if (!GetRects(out cMin, out cMax, out vMin, out vMax)) return;
        bool fits = canMoveHorizontally ? cMax.x - cMin.x <= vMax.x - vMin.x : cMax.y - cMin.y <= vMax.y - vMin.y;
        if (disableDragIfFits && fits) return;
        MoveRelative(new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f));
    }

    internal static float ConstrainOffset(float contentMin, float contentMax, float viewMin, float viewMax)
    {
        bool larger = contentMax - contentMin > viewMax - viewMin;
        if (larger ? contentMin > viewMin : contentMin < viewMin) return viewMin - contentMin;
        if (larger ? contentMax < viewMax : contentMax > viewMax) return viewMax - contentMax;
        return 0f;
    }

    // The content's widget bounds and the panel's view, both in the scroll view's own space.
    bool GetRects(out Vector3 cMin, out Vector3 cMax, out Vector3 vMin, out Vector3 vMax)
    {
        vMin = vMax = Vector3.zero;
        if (!NGUIMath.CalculateRelativeWidgetBounds(transform, transform, out cMin, out cMax) || panel == null) return false;
        panel.GetLocalViewRect(out vMin, out vMax);
        return true;
    }
}
