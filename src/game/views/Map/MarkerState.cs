/*
 * The state of a map marker: Unlocked (the default), Locked or Active.
 */
namespace Assets.game.views.Map
{
    public enum MarkerState
    {
        Unlocked,
        Locked,
        Active
    }
}
