// Stand-in for NGUI's UILabel: a text widget keeping its text, font and effect settings. The text
// is not measured or drawn.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect
    {
        None,
        ShadowOutline,
    }

    protected string mText = "";

    public UIFont bitmapFont;
    public int fontSize = 16;
    public Effect effectStyle = Effect.None;
    public Color effectColor = Color.black;
    public Vector2 effectDistance = Vector2.one;
    public bool applyGradient;
    public Color gradientTop = Color.white;
    public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

    /// <summary>
    /// The text as it was set; a new text counts as a change of the label's dimensions.
    /// </summary>
    public string text
    {
        get { return mText; }
        set
        {
            if (mText == value) return;
            mText = value;
            if (onChange != null) onChange();
        }
    }

    /// <summary>
    /// NGUI lays the text out again here; the stand-in keeps no layout.
    /// </summary>
    public void ProcessText()
    {
    }
}
