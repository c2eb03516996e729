// Stand-in for NGUI's UISlider: a slider keeping its value between 0 and 1.
using UnityEngine;

public class UISlider : MonoBehaviour
{
    float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set { mValue = Mathf.Clamp01(value); }
    }
}
