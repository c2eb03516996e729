// Stand-in for NGUI's UIInput: a text field keeping its text; onChange runs when the text changes
// and onSubmit when it is submitted.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public List<EventDelegate> onSubmit = new List<EventDelegate>();

    string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            if (value == null) value = "";
            if (mValue == value) return;
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }
}
