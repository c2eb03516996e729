/*
 * Each frame, sets the label's pivot from the tooltip's local x: right above 500, left below -500,
 * centre otherwise. The label is recentred only when the pivot actually changes.
 */
using UnityEngine;

namespace Assets.game.views.Widgets
{
	public class TooltipDirectionsController : MonoBehaviour
	{
		public UILabel Label;
		private Transform _transform;
		private Transform _labelTransform;

		void Awake()
		{
			_transform = transform;
			_labelTransform = Label.transform;
		}

		private void Update()
		{
			if(Label == null)
				return;
			var pivot = UIWidget.Pivot.Center;
			if (_transform.localPosition.x > 500)
				pivot = UIWidget.Pivot.Right;
			else if (_transform.localPosition.x < -500)
				pivot = UIWidget.Pivot.Left;
			if (Label.pivot == pivot)
				return;
			Label.pivot = pivot;
			_labelTransform.localPosition = Vector3.zero;
		}
	}
}
