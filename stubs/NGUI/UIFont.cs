// Stand-in for NGUI's UIFont: a bitmap font kept on a prefab; only its replacement (the HD or SD
// version) is tracked, since no text is drawn.
using UnityEngine;

public class UIFont : MonoBehaviour
{
    UIFont mReplacement;

    public UIFont replacement
    {
        get { return mReplacement; }
        set { mReplacement = value != this ? value : null; }
    }
}
