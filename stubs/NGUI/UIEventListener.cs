// Stand-in for NGUI's UIEventListener: the component that holds an object's click, press, hover,
// drag and drop callbacks. The UI event messages (OnClick, OnPress, ...) sent to the object, for
// example by a test, run them.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);

    public VoidDelegate onClick;
    public VoidDelegate onClickCustom;
    public BoolDelegate onPress;
    public BoolDelegate onHover;
    public VectorDelegate onDrag;
    public ObjectDelegate onDrop;

    /// <summary>
    /// The listener of go, added on first use.
    /// </summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }

    void OnClick()
    {
        if (onClick != null) onClick(gameObject);
        if (onClickCustom != null) onClickCustom(gameObject);
    }

    void OnPress(bool isPressed)
    {
        if (onPress != null) onPress(gameObject, isPressed);
    }

    void OnHover(bool isOver)
    {
        if (onHover != null) onHover(gameObject, isOver);
    }

    void OnDrag(Vector2 delta)
    {
        if (onDrag != null) onDrag(gameObject, delta);
    }

    void OnDrop(GameObject go)
    {
        if (onDrop != null) onDrop(gameObject, go);
    }
}
