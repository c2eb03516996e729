/*
 * Holds the references for one screen layout (grids, button placers, labels, highlight scale and
 * rotation) that the starter-pack dialog switches between.
 */
using UnityEngine;

namespace Assets.game.views.Dialogs.starterPackView
{
    public class StarterPackOrientationController : MonoBehaviour
    {
        public UIGrid ItemsGrid;
        public UIGrid AdditionalItemsGrid;
        public GameObject BuyButtonPlacer;
        public GameObject CloseButtonPlacer;
        public UILabel TimeLabel;
        public Vector2 ScaleFactor = new Vector2(1.0F, 1.1F);
        public int Rotate;
        public UITable ProffitTable;
        public UILabel OldPriceLabel;
    }
}
