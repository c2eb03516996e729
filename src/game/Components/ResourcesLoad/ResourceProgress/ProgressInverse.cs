/*
 * Progress bar that shows the room left instead of the amount: with Maximum 100 and an amount of
 * 30, both the fill (0.7) and the final label text (70) show 70.
 */
using UnityEngine;

namespace Assets.game.Components.ResourcesLoad.ResourceProgress
{
    public class ProgressInverse: Progress
    {

        protected override void SetProgress(int amount)
        {
            int newAmount = Maximum - amount;
            base.SetProgress(newAmount);
            SetText(amount);
        }

        protected override void SetText(int amount)
        {
            base.SetText(Maximum - amount);
        }
    }
}
