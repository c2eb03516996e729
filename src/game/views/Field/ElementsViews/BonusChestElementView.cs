/*
 * Shows a bonus chest opening: on "Activated" it fires the "Open" animator trigger and hides the
 * HP bar.
 */
using Assets.game.match3.model;
#pragma warning disable 0618,0612
using Assets.game.stateManager;
#pragma warning restore 0618,0612
using Assets.game.views.Builder.Buildings.HUD;
using Assets.game.views.Field.AnimationViews;

namespace Assets.game.views.Field.ElementsViews{
	internal class BonusChestElementView : BuildingElementView
	{
		
		public override void Activate(FieldView fieldView, string action, bool hideFx = false)
		{
			base.Activate(fieldView, action, false);
			if (action == "Activated")
			{
				if (_animator != null)
				{
					_animator.SetTrigger("Open");
				}
				HpHud.gameObject.SetActive(false);
			}
		}
	}
}
