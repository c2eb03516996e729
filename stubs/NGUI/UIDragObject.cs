// Stand-in for NGUI's UIDragObject: dragging this object moves the target; after release the
// target glides on with the drag's momentum, and is kept inside panelRegion when one is set.
using UnityEngine;

/// <summary>
/// Each drag delta is added straight to the target's local position, and dragEffect is never read;
/// NGUI's DragEffect also has None and Momentum, which this stub leaves out.
/// </summary>
public class UIDragObject : MonoBehaviour
{
    public enum DragEffect
    {
        MomentumAndSpring,
    }

    public Transform target;
    public UIRect panelRegion;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;

    Vector3 mMomentum;
    bool mPressed;

    /// <summary>
    /// Stops the glide after a release.
    /// </summary>
    public void CancelMovement()
    {
        mMomentum = Vector3.zero;
    }

    void OnPress(bool pressed)
    {
        if (!enabled) return;
        mPressed = pressed;
        if (pressed) CancelMovement();
        else ConstrainToRegion();
    }

    void OnDrag(Vector2 delta)
    {
        if (!enabled || target == null) return;
        Vector3 move = new Vector3(delta.x, delta.y, 0f);
        target.localPosition += move;
        mMomentum = move;
    }

    protected virtual void Update()
    {
        if (mPressed || target == null || mMomentum.sqrMagnitude < 0.0001f) return;
        target.localPosition += mMomentum;
        mMomentum = NGUIMath.SpringLerp(mMomentum, Vector3.zero, 9f, Time.deltaTime);
        if (mMomentum.sqrMagnitude < 0.0001f) ConstrainToRegion();
    }

    void ConstrainToRegion()
    {
        if (panelRegion == null || target == null) return;
        Vector3 cMin, cMax, rMin, rMax;
        if (!NGUIMath.CalculateRelativeWidgetBounds(target.parent != null ? target.parent : target, target, out cMin, out cMax)) return;
        if (!NGUIMath.GetWorldRect(panelRegion.transform, out rMin, out rMax)) return;
        if (target.parent != null)
        {
            rMin = target.parent.InverseTransformPoint(rMin);
            rMax = target.parent.InverseTransformPoint(rMax);
        }
        target.localPosition += new Vector3(UIScrollView.ConstrainOffset(cMin.x, cMax.x, rMin.x, rMax.x),
            UIScrollView.ConstrainOffset(cMin.y, cMax.y, rMin.y, rMax.y), 0f);
    }
}
