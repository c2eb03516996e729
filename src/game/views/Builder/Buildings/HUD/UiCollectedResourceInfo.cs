/*
 * Holds inspector references to an icon sprite, a label and a booster placement object.
 */
using UnityEngine;

namespace Assets.game.views.Builder.Buildings.HUD
{
    public class UiCollectedResourceInfo : MonoBehaviour
    {
        public UISprite Icon;
        public UILabel Label;
        public GameObject BoosterPlacer;
    }
}
