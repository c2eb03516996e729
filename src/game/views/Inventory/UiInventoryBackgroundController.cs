/*
 * Fills a grid with placeholder slots: Start adds five blank items sized to BlankItemSize and
 * repositions the grid once, and SetBlankItemsActive shows or hides all of them together.
 */
using UnityEngine;

namespace Assets.game.views.Inventory
{
  public class UiInventoryBackgroundController : MonoBehaviour
  {

    public UiInventoryBlankItem BlankItem;
    public UIGrid GridItems;

    public Vector2 BlankItemSize;
    private int _amountItem = 5;

    private void Start()
    {
      for (var i = 0; i < _amountItem; i++)
      {
        var item = NGUITools.AddChild(GridItems.gameObject, BlankItem.gameObject).GetComponent<UiInventoryBlankItem>();
        item.UpdateSize(BlankItemSize);
      }

      GridItems.Reposition();
    }

    public void SetBlankItemsActive(bool isActive)
    {
      GridItems.gameObject.SetActive(isActive);
    }
  }
}
