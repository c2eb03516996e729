/*
 * Holds scene references for the booster view's button placers, its selected-booster and grid
 * tweens, and its background sprites; it has no behaviour of its own.
 */
using UnityEngine;

namespace Assets.game.views.Boosters
{
    public class BoosterViewButtonsController : MonoBehaviour
    {
        public GameObject ConfirmButtonPlacer;
        public GameObject ExitButtonPlacer;

        public GameObject CurrentBoosterPlacer;
        public TweenPosition SelectedBoosterTweenPosition;

        public TweenPosition BoostersTweenPosition;
        public GameObject BoostersGridPlacer;

        public UISprite BackgroundSprite;
        public UISprite BackgroundGradientSprite;
    }
}
