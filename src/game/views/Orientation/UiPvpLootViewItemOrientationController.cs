/*
 * Unity component holding editor-assigned root, amount label and icon references; no logic.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
  public class UiPvpLootViewItemOrientationController : MonoBehaviour
  {
    public GameObject Root;

    public UILabel AmountLabel;

    public UISprite Icon;
  }
}
