/*
 * Declares separate float progress values for loading and for unpacking, plus a completion flag.
 */
namespace Assets.game.bundles
{
    public interface IProgress
    {
        bool IsComplete { get; }
        float LoadingProgress { get; }
        float UnpackProgress { get; }
    }
}
