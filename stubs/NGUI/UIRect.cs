// Stand-in for NGUI's UIRect: the common base of widgets and panels (alpha and anchoring to
// another object).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public enum AnchorUpdate
    {
        OnUpdate,
        OnStart,
    }

    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    // The object this rect is stretched over, and the pixel offsets of its left, bottom, right
    // and top edges from that object's edges.
    protected Transform mAnchorTarget;
    protected int mAnchorLeft;
    protected int mAnchorBottom;
    protected int mAnchorRight;
    protected int mAnchorTop;

    public abstract float alpha { get; set; }

    public Transform cachedTransform { get { return transform; } }

    public GameObject cachedGameObject { get { return gameObject; } }

    public void SetAnchor(GameObject go)
    {
        SetAnchor(go, 0, 0, 0, 0);
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        mAnchorTarget = go != null ? go.transform : null;
        mAnchorLeft = left;
        mAnchorBottom = bottom;
        mAnchorRight = right;
        mAnchorTop = top;
    }

    /// <summary>
    /// The anchor target is read afresh on every update, so there is nothing cached to reset.
    /// </summary>
    public void ResetAnchors()
    {
    }

    public void ResetAndUpdateAnchors()
    {
        ResetAnchors();
        UpdateAnchors();
    }

    /// <summary>
    /// Stretches this rect over its anchor target, shifted by the edge offsets.
    /// </summary>
    public void UpdateAnchors()
    {
        if (mAnchorTarget == null) return;
        Vector3 min, max;
        if (!NGUIMath.GetWorldRect(mAnchorTarget, out min, out max)) return;
        Vector3 scale = transform.lossyScale;
        float sx = scale.x != 0f ? scale.x : 1f;
        float sy = scale.y != 0f ? scale.y : 1f;
        min.x += mAnchorLeft * sx;
        min.y += mAnchorBottom * sy;
        max.x += mAnchorRight * sx;
        max.y += mAnchorTop * sy;
        OnAnchor(min, max, sx, sy);
    }

    /// <summary>
    /// Takes the world rectangle computed by UpdateAnchors.
    /// </summary>
    protected abstract void OnAnchor(Vector3 worldMin, Vector3 worldMax, float scaleX, float scaleY);

    protected virtual void Start()
    {
        UpdateAnchors();
    }

    protected virtual void Update()
    {
        if (updateAnchors == AnchorUpdate.OnUpdate) UpdateAnchors();
    }
}
