// Stand-in for NGUI's UIToggle: a checkbox keeping its state and running onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mValue;

    public bool value
    {
        get { return mValue; }
        set
        {
            if (mValue == value) return;
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }

    void OnClick()
    {
        if (enabled) value = !value;
    }
}
