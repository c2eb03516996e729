/*
 * Init loads a tooltip under DescriptionTooltipPlacer, using this object's BoxCollider, and hides
 * it at once. It then creates a half-second timer whose callback shows the tooltip. A
 * UiButtonController on the same object is initialised only if one is present.
 */
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Builder
{
	public class UiBuildingUpgradeUnlocksItemView : MonoBehaviour
	{
		public GameObject ItemPlacer;
		public UILabel DescriptionLabel;
		public UISprite BackgroundSprite;
		public UISprite ItemSprite;
		public GameObject DescriptionTooltipPlacer;
		public UiAnimatedTooltip Tooltip;

		private Timer _timer;

		public void Init(StateManager stateManager)
		{
			Tooltip = stateManager.Display.LoadTooltip(DescriptionTooltipPlacer.transform, GetComponent<BoxCollider>(), TooltipOrientation.Top);
			Tooltip.gameObject.SetActive(false);
			_timer = Timer.Create(0.5f, () => Tooltip.gameObject.SetActive(true), true);

			var buttonController = GetComponent<UiButtonController>();
			if (buttonController != null)
				buttonController.Init(stateManager, null);
		}

		/// <summary>
		/// Disposes the timer and destroys the tooltip object that Init created.
		/// </summary>
		void OnDestroy()
		{
			if (_timer != null)
				_timer.Dispose();
			if (Tooltip != null)
				Destroy(Tooltip.gameObject);
		}
	}
}
