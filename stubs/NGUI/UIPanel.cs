// Stand-in for NGUI's UIPanel: the container that orders and clips widgets. It keeps its depth,
// sorting order, alpha and clipping rectangle; nothing is drawn or clipped.
using UnityEngine;

public class UIPanel : UIRect
{
    public int depth;
    public int sortingOrder;

    /// <summary>
    /// The clipping rectangle: x and y its centre, z and w its size, in the panel's own space.
    /// </summary>
    public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f);

    /// <summary>
    /// How far the clipped view has been moved inside the panel, opposite to the panel's own moves.
    /// </summary>
    public Vector2 clipOffset;

    float mAlpha = 1f;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public float width { get { return baseClipRegion.z; } }

    public float height { get { return baseClipRegion.w; } }

    public void SetRect(float x, float y, float width, float height)
    {
        baseClipRegion = new Vector4(x, y, width, height);
    }

    public Vector2 GetViewSize()
    {
        return new Vector2(baseClipRegion.z, baseClipRegion.w);
    }

    /// <summary>
    /// The corners of the visible region in the panel's own space: bottom left and top right.
    /// </summary>
    internal void GetLocalViewRect(out Vector3 min, out Vector3 max)
    {
        float cx = baseClipRegion.x + clipOffset.x;
        float cy = baseClipRegion.y + clipOffset.y;
        min = new Vector3(cx - baseClipRegion.z * 0.5f, cy - baseClipRegion.w * 0.5f, 0f);
        max = new Vector3(cx + baseClipRegion.z * 0.5f, cy + baseClipRegion.w * 0.5f, 0f);
    }

    protected override void OnAnchor(Vector3 worldMin, Vector3 worldMax, float scaleX, float scaleY)
    {
        Vector3 min = transform.InverseTransformPoint(worldMin);
        Vector3 max = transform.InverseTransformPoint(worldMax);
        baseClipRegion = new Vector4((min.x + max.x) * 0.5f - clipOffset.x, (min.y + max.y) * 0.5f - clipOffset.y,
            max.x - min.x, max.y - min.y);
    }
}
