/*
 * On Start, stretches Root over this object with zero offsets and updates its anchors once.
 * Subclasses add placers or override InitAnchors.
 */
using UnityEngine;

namespace Assets.game.views.Orientation
{
	public class OrientationController : MonoBehaviour
	{
		public UIWidget Root;

		private void Start()
		{
			InitAnchors();
		}

		protected virtual void InitAnchors()
		{
			PrepareAnchors();
		}

		public virtual void PrepareAnchors()
		{
			Root.SetAnchor(gameObject, 0, 0, 0, 0);
			Root.updateAnchors = UIRect.AnchorUpdate.OnStart;
			Root.UpdateAnchors();
		}
	}
}
