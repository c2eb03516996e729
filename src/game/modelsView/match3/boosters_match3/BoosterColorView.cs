/*
 * Reads one booster color entry: an RGB color plus a back sprite name and a color name.
 */
using assets.framework.core.repositories;
using UnityEngine;

namespace Assets.game.modelsView.match3.boosters_match3
{
    public class BoosterColorView : ModelView
    {
        public BoosterColorView(RawNode node) : base(node)
        {
            // A non-empty color array needs at least three entries, each from 0 to 255, or the
            // byte conversion fails. An empty array gives opaque white, and alpha is always 255.
            var rgb = node.GetIntArray("color");
            byte[] rgbNew = rgb.Length > 0 ? new[]
                {
                    System.Convert.ToByte(rgb[0]),
                    System.Convert.ToByte(rgb[1]),
                    System.Convert.ToByte(rgb[2])
                }
                : new byte[] {255, 255, 255};

            Color = new Color32(rgbNew[0], rgbNew[1], rgbNew[2], 255);
            SpriteBack = node.GetString("sprite_back", string.Empty);
            ColorName = node.GetString("color_name", string.Empty);
        }

        public Color32 Color { get; private set; }
        public string ColorName { get; private set; }
        public string SpriteBack { get; private set; }
    }
}
