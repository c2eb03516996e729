// Stand-in for NGUI's UIDraggableCamera: a camera that UIDragCamera drags move, scaled per axis,
// and that can be kept over the widgets under rootForBounds.
using UnityEngine;

public class UIDraggableCamera : MonoBehaviour
{
    public Transform rootForBounds;
    public Vector2 scale = Vector2.one;
    public float scrollWheelFactor;
    public UIDragObject.DragEffect dragEffect = UIDragObject.DragEffect.MomentumAndSpring;

    /// <summary>
    /// Moves the camera against a drag of delta, so that what is under it follows the pointer.
    /// </summary>
    internal void Drag(Vector2 delta)
    {
        if (!enabled) return;
        transform.localPosition -= new Vector3(delta.x * scale.x, delta.y * scale.y, 0f);
    }

    /// <summary>
    /// Moves the camera, along the axes it may move on, so that its view stays over the widgets of
    /// rootForBounds. True when it had to move.
    /// </summary>
    public bool ConstrainToBounds(bool immediate)
    {
        if (rootForBounds == null) return false;
        Vector3 bMin, bMax;
        Transform t = transform;
        if (!NGUIMath.CalculateRelativeWidgetBounds(t, rootForBounds, out bMin, out bMax)) return false;
        Vector3 vMin = Vector3.zero;
        Vector3 vMax = Vector3.zero;
        Camera cam = GetComponent<Camera>();
        if (cam != null && cam.orthographic)
        {
            float halfHeight = cam.orthographicSize;
            float halfWidth = halfHeight * cam.aspect;
            vMin = t.InverseTransformPoint(t.position - new Vector3(halfWidth, halfHeight, 0f));
            vMax = t.InverseTransformPoint(t.position + new Vector3(halfWidth, halfHeight, 0f));
        }
        // The bounds are in the camera's own space, so the offset is how far the view must move.
        Vector3 offset = new Vector3(
            scale.x != 0f ? -UIScrollView.ConstrainOffset(bMin.x, bMax.x, vMin.x, vMax.x) : 0f,
            scale.y != 0f ? -UIScrollView.ConstrainOffset(bMin.y, bMax.y, vMin.y, vMax.y) : 0f, 0f);
        if (offset.sqrMagnitude < 0.0001f) return false;
        Vector3 worldTarget = t.TransformPoint(offset);
        Vector3 localTarget = t.parent != null ? t.parent.InverseTransformPoint(worldTarget) : worldTarget;
        if (immediate) t.localPosition = localTarget;
        else SpringPosition.Begin(gameObject, localTarget, 13f);
        return true;
    }
}
