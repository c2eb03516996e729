// Stand-in for NGUI's SpringPosition: moves its object's local position towards target like a
// spring on the engine's frame loop, then disables itself and calls onFinished.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    protected virtual void Update()
    {
        Transform t = transform;
        t.localPosition = NGUIMath.SpringLerp(t.localPosition, target, strength, Time.deltaTime);
        if ((t.localPosition - target).sqrMagnitude > 0.01f) return;
        t.localPosition = target;
        enabled = false;
        if (onFinished != null) onFinished();
    }

    /// <summary>
    /// The spring of go (added if missing), now moving to pos with no earlier callbacks.
    /// </summary>
    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null) sp = go.AddComponent<SpringPosition>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}
