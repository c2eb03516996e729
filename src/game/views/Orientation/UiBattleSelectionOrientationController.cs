/*
 * Unity component holding the battle selection screen's placers, locked label and two background
 * sprites, with two helpers: one refreshes anchors on every widget in Widgets, the other sizes
 * both background sprites from the screen's pixel width.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Orientation
{
  public class UiBattleSelectionOrientationController : MonoBehaviour
  {
    public GameObject PvpButtonPlacer;

    public GameObject PveButtonPlacer;

    public UILabel LockedPvPLabel;

    public UI2DSprite PvpBack;

    public UI2DSprite PveBack;

    public List<UIWidget> Widgets;

    public void UpdateWidgetsAnchors()
    {
      foreach (UIWidget widget in Widgets)
        widget.UpdateAnchors();
    }

    public void UpdateSpritesWidth()
    {
      Vector2 sizes = ScreenInfo.GetPixelScreenSizes();
      // Horizontal screens halve the width, so 1920 px gives 960 for each sprite; otherwise each
      // sprite gets the full width, and the int cast drops any fraction.
      int num = (int) (!ScreenInfo.IsHorizontal ? (double) sizes.x : (double) sizes.x / 2.0);
      PvpBack.width = num;
      PveBack.width = num;
    }
  }
}
