/*
 * Behaves like ClearStunAnimationView but spawns the sleep-clearing effect on each cell.
 */
using Assets.game.views.Field.AnimationViews;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class ClearSleepAnimationView: ClearStunAnimationView
    {

        protected override string GetFxName()
        {
	        return "fx_item_clear_sleep";
        }

    }
}
