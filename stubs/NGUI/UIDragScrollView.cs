// Stand-in for NGUI's UIDragScrollView: passes a drag that starts on an item on to the scroll view
// that holds it.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void OnDrag(Vector2 delta)
    {
        if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(transform);
        if (scrollView != null && enabled) scrollView.Drag(delta);
    }
}
