/*
 * Enumerates loop modes; None is the default value zero.
 */
namespace Assets.game.Components
{
    public enum LoopType
    {
        None,
        Simple,
        CrossFade,
        Seamless,
        Loop,
        Disable
    }
}
