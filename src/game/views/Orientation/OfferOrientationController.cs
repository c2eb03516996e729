/*
 * References for an offer window's timer, old price, buy and close buttons and background. It
 * derives from MonoBehaviour, so it does no anchoring.
 */
using Assets.game.views.Buttons;
using UnityEngine;

namespace Assets.game.views.Orientation
{
	public class OfferOrientationController : MonoBehaviour
	{
		public GameObject TimeGo;
		public UILabel TimeLabel;
		public GameObject OldPriceGo;
		public UILabel OldPriceLabel;
		public GameObject BlockedOldPrice;
		public ButtonPlacer BuyButtonPlacer;
		public GameObject CloseButtonPlacer;
		public GameObject BackgroundPlacer;
	}
}
