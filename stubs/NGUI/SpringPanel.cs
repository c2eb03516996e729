// Stand-in for NGUI's SpringPanel: springs a panel's local position to a target and shifts its
// clipping the other way, so the panel's content scrolls while the view stays.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    protected virtual void Update()
    {
        Transform t = transform;
        Vector3 before = t.localPosition;
        Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.deltaTime);
        bool done = (after - target).sqrMagnitude <= 0.01f;
        if (done) after = target;
        t.localPosition = after;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector3 moved = after - before;
            panel.clipOffset -= new Vector2(moved.x, moved.y);
        }
        if (done) enabled = false;
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }
}
