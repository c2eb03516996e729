/*
 * Placeholder inventory slot whose root widget can be resized.
 */
using UnityEngine;

namespace Assets.game.views.Inventory
{
  public class UiInventoryBlankItem : MonoBehaviour
  {
    public UIWidget Root;

    public void UpdateSize(Vector2 size)
    {
      // The casts truncate, so a width of 120.7 becomes 120.
      Root.SetDimensions((int)size.x, (int)size.y);
    }
  }
}
