// Stand-in for NGUI's UIWidget: a rectangle of the UI that keeps its colour, alpha, depth, size and
// pivot. Nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        Center,
        TopLeft,
        Top,
        TopRight,
        Left,
        Right,
        Bottom,
    }

    public enum AspectRatioSource
    {
        Free,
        BasedOnWidth,
        BasedOnHeight,
    }

    public delegate void OnDimensionsChanged();

    /// <summary>
    /// Called whenever the widget's size changes.
    /// </summary>
    public OnDimensionsChanged onChange;

    protected Color mColor = Color.white;
    protected Pivot mPivot = Pivot.Center;
    protected int mWidth = 100;
    protected int mHeight = 100;
    protected int mDepth;
    protected AspectRatioSource mKeepAspectRatio = AspectRatioSource.Free;
    protected float mAspectRatio = 1f;

    /// <summary>
    /// The panel that draws the widget, the nearest above it; code broadcasts "CreatePanel" after it
    /// moves widgets.
    /// </summary>
    public UIPanel CreatePanel()
    {
        return gameObject.GetComponentInParent<UIPanel>();
    }

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set { mPivot = value; }
    }

    /// <summary>
    /// Where the pivot sits inside the rectangle: (0, 0) is the bottom left corner, (1, 1) the top right.
    /// </summary>
    internal Vector2 pivotOffset
    {
        get { return GetPivotOffset(mPivot); }
    }

    public AspectRatioSource keepAspectRatio
    {
        get { return mKeepAspectRatio; }
        set
        {
            mKeepAspectRatio = value;
            if (value != AspectRatioSource.Free && mHeight > 0) mAspectRatio = (float)mWidth / mHeight;
        }
    }

    public int width
    {
        get { return mWidth; }
        set
        {
            if (mKeepAspectRatio == AspectRatioSource.BasedOnWidth)
                SetSize(value, Mathf.RoundToInt(value / mAspectRatio));
            else
                SetSize(value, mHeight);
        }
    }

    public int height
    {
        get { return mHeight; }
        set
        {
            if (mKeepAspectRatio == AspectRatioSource.BasedOnHeight)
                SetSize(Mathf.RoundToInt(value * mAspectRatio), value);
            else
                SetSize(mWidth, value);
        }
    }

    public Vector2 localSize
    {
        get { return new Vector2(mWidth, mHeight); }
    }

    /// <summary>
    /// The corners of the rectangle in the widget's own space: bottom left and top right.
    /// </summary>
    internal void GetLocalRect(out Vector3 min, out Vector3 max)
    {
        Vector2 po = pivotOffset;
        min = new Vector3(-po.x * mWidth, -po.y * mHeight, 0f);
        max = new Vector3(min.x + mWidth, min.y + mHeight, 0f);
    }

    public void SetDimensions(int w, int h)
    {
        SetSize(w, h);
    }

    protected void SetSize(int w, int h)
    {
        w = Mathf.Max(w, 0);
        h = Mathf.Max(h, 0);
        if (w == mWidth && h == mHeight) return;
        mWidth = w;
        mHeight = h;
        if (onChange != null) onChange();
    }

    protected override void OnAnchor(Vector3 worldMin, Vector3 worldMax, float scaleX, float scaleY)
    {
        Vector2 po = pivotOffset;
        Vector3 position = transform.position;
        position.x = Mathf.Lerp(worldMin.x, worldMax.x, po.x);
        position.y = Mathf.Lerp(worldMin.y, worldMax.y, po.y);
        transform.position = position;
        SetSize(Mathf.RoundToInt((worldMax.x - worldMin.x) / scaleX), Mathf.RoundToInt((worldMax.y - worldMin.y) / scaleY));
    }

    internal static Vector2 GetPivotOffset(Pivot pivot)
    {
        switch (pivot)
        {
            case Pivot.TopLeft: return new Vector2(0f, 1f);
            case Pivot.Top: return new Vector2(0.5f, 1f);
            case Pivot.TopRight: return new Vector2(1f, 1f);
            case Pivot.Left: return new Vector2(0f, 0.5f);
            case Pivot.Right: return new Vector2(1f, 0.5f);
            case Pivot.Bottom: return new Vector2(0.5f, 0f);
            default: return new Vector2(0.5f, 0.5f);
        }
    }
}
