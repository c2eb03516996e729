/*
 * Declares a progress display. Init sets up its state manager, colour, direction, amount, maximum
 * and optional length, label and extra depth or sort order. UpdateProgress and SetMaximum then
 * change the amount and the maximum.
 */
using Assets.game.stateManager;

namespace Assets.game.Components.ResourcesLoad.ResourceProgress
{
    public interface IProgress
    {
        void Init(StateManager stateManager, ProgressForegroundType type, ProgressDirection direction, int amount, int maximum, int length = 270, UILabel amountLabel = null, int additionalDepth = 0, int additionalSortOrder = 0);

        void UpdateProgress(int amount);

        void SetMaximum(int maximum);
    }
}
