// Stand-in for NGUI's UIAtlas: a named set of sprites kept on a prefab. The art itself is missing,
// so a sprite that the atlas does not list is handed out as a blank entry of zero size.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList = new List<UISpriteData>();

    UIAtlas mReplacement;

    /// <summary>
    /// Another atlas that every reference to this one is redirected to (the HD or SD set).
    /// </summary>
    public UIAtlas replacement
    {
        get { return mReplacement; }
        set { mReplacement = value != this ? value : null; }
    }

    public UISpriteData GetSprite(string spriteName)
    {
        if (mReplacement != null) return mReplacement.GetSprite(spriteName);
        if (string.IsNullOrEmpty(spriteName)) return null;
        foreach (UISpriteData data in spriteList)
        {
            if (data.name == spriteName) return data;
        }
        UISpriteData blank = new UISpriteData { name = spriteName };
        spriteList.Add(blank);
        return blank;
    }
}
