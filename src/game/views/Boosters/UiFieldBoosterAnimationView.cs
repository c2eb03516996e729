/*
 * An animation view that attaches no events and, on any cell click, empties TargetCells instead of
 * recording a target, whatever cell or flag is passed.
 */
using Assets.framework;
using Assets.game.match3.model;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.events;
using Assets.game.match3.model.events.modelParams;
using Assets.game.stateManager;
using Assets.game.views.Field;

namespace Assets.game.views.Boosters
{
	class UiFieldBoosterAnimationView : UiBoosterAnimationView
	{
      

		protected override void AttachEvents()
		{
		}


        public override void ClickedCell(int cellId, bool isImmediately)
        {
                TargetCells.Clear();
        }
    }
}
