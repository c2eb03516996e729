/*
 * Converts between Unity colors and hex strings in alpha-first order, #AARRGGBB. GetColor chooses
 * a parser by string length, and malformed input returns black instead of throwing.
 */
using UnityEngine;
using System;

namespace Assets.game
{
class ColorHelper
{
    public static string GetTextColor(Color c)
    {
        // Channels are truncated, not rounded: 0.999 gives 254, written FE.
        byte r = (byte)(c.r * 255);
        byte g = (byte)(c.g * 255);
        byte b = (byte)(c.b * 255);
        byte a = (byte)(c.a * 255);
        return ("#" + a.ToString("X2") + r.ToString("X2") + g.ToString("X2") + b.ToString("X2"));
    }

    public static Color32 GetColor(string color)
    {
        // Up to seven characters is read as RGB with full alpha, and anything longer as ARGB:
        // "#FF0000" gives opaque red, while "#80FF0000" gives red with alpha 0x80.
        return color.Length <= 7 ? GetColor32(color) : GetColor32A(color);
    }

    public static Color32 GetColor32A(string color)
    {
        Color32 result;
        try
        {
            color = color.Trim('#');
            byte a = Convert.ToByte(color.Substring(0, 2), 16);
            byte r = Convert.ToByte(color.Substring(2, 2), 16);
            byte g = Convert.ToByte(color.Substring(4, 2), 16);
            byte b = Convert.ToByte(color.Substring(6, 2), 16);
            result = new Color32(r, g, b, a);
        }
        catch (Exception)
        {
            result = Color.black;
        }

        return result;
    }
    public static Color32 GetColor32(string color)
    {
        Color32 result;
        try
        {
            color = color.Trim('#');
            byte r = Convert.ToByte(color.Substring(0, 2), 16);
            byte g = Convert.ToByte(color.Substring(2, 2), 16);
            byte b = Convert.ToByte(color.Substring(4, 2), 16);
            result = new Color32(r, g, b, 255);
        }
        catch (Exception)
        {
            result = Color.black;
        }

        return result;
    }
}
}
