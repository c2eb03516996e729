// Stand-in for NGUI's UIForwardEvents: sends the UI events that reach this object on to target.
using UnityEngine;

public class UIForwardEvents : MonoBehaviour
{
    public GameObject target;

    void Forward(string funcName, object arg)
    {
        if (target != null && enabled) target.SendMessage(funcName, arg, SendMessageOptions.DontRequireReceiver);
    }

    void OnClick()
    {
        if (target != null && enabled) target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    void OnPress(bool isPressed)
    {
        Forward("OnPress", isPressed);
    }

    void OnHover(bool isOver)
    {
        Forward("OnHover", isOver);
    }

    void OnDrag(Vector2 delta)
    {
        Forward("OnDrag", delta);
    }

    void OnDrop(GameObject go)
    {
        Forward("OnDrop", go);
    }
}
