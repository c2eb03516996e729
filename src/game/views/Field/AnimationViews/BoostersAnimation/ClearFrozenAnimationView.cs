/*
 * Reuses ClearStunAnimationView's per-cell effects and finish counting, only swapping in the
 * ice-clearing effect name.
 */
using Assets.game.views.Field.AnimationViews.BoostersAnimation;

namespace Assets.game.views.Field.AnimationViews.BoostersAnimation
{
    class ClearFrozenAnimationView: ClearStunAnimationView
    {
        
        protected override string GetFxName()
        {
            return "fx_item_clear_ice";
        }

    }
}
