/*
 * Accepts the selection only if the booster can activate on it, and otherwise clears it for a
 * fresh pick.
 */
using UnityEngine;

namespace Assets.game.views.Boosters
{
    internal class UiTargetBoosterAnimationView : UiBoosterAnimationView
    {
        public override bool CheckTargetCells()
        {
            if (_boosterMatch3.CheckActivate(TargetCells))
            {
                return true;
            }
            TargetCells.Clear();
            return false;
        }
    }
}
