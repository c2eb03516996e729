// Stand-in for NGUI's UIPopupList: a drop-down list of strings keeping the chosen one; onChange runs,
// with UIPopupList.current set to the list, when the choice changes.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
    /// <summary>
    /// The list whose onChange is running.
    /// </summary>
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    /// <summary>
    /// Shows the opened list in a scrolling panel.
    /// </summary>
    public bool PopupScrollList;

    string mValue;

    public string value
    {
        get { return mValue; }
        set
        {
            if (mValue == value) return;
            mValue = value;
            UIPopupList previous = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = previous;
        }
    }

    public void AddItem(string text)
    {
        items.Add(text);
    }

    public void Clear()
    {
        items.Clear();
    }
}
