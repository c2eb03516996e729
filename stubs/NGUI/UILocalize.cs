// Stand-in for NGUI's UILocalize: keeps the UILabel on the same object showing the text of key in
// the current language, again on every language change.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
    string mKey;
    bool mStarted;

    /// <summary>
    /// The localization key; with none, the label's own text is taken as the key.
    /// </summary>
    public string key
    {
        get { return mKey; }
        set
        {
            mKey = value;
            if (mStarted && enabled) OnLocalize();
        }
    }

    protected virtual void OnEnable()
    {
        Localization.onLocalize += OnLocalize;
        if (mStarted) OnLocalize();
    }

    protected virtual void Start()
    {
        mStarted = true;
        OnLocalize();
    }

    protected virtual void OnDisable()
    {
        Localization.onLocalize -= OnLocalize;
    }

    void OnLocalize()
    {
        UILabel label = GetComponent<UILabel>();
        if (label == null) return;
        if (string.IsNullOrEmpty(mKey)) mKey = label.text;
        if (!string.IsNullOrEmpty(mKey)) label.text = Localization.Get(mKey);
    }
}
