// Stand-in for NGUI's UISprite: a widget showing one sprite of an atlas, keeping the atlas and the
// sprite name.
using UnityEngine;

public class UISprite : UIBasicSprite
{
    protected UIAtlas mAtlas;
    protected string mSpriteName;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }

    public UISpriteData GetAtlasSprite()
    {
        return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
    }

    /// <summary>
    /// Sizes the widget to the sprite's own size in the atlas; a sprite of unknown size keeps the
    /// current size.
    /// </summary>
    public void MakePixelPerfect()
    {
        UISpriteData data = GetAtlasSprite();
        if (data == null || data.width <= 0 || data.height <= 0) return;
        SetDimensions(data.width, data.height);
    }
}
