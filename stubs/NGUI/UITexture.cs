// Stand-in for NGUI's UITexture: a widget showing a whole texture, keeping the texture and the
// material set on it.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
    public Material material;
}
