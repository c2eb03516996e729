/*
 * Three ways a balloon defeat can end; DefeatChest is the default value.
 */
namespace Assets.game.views
{
    public enum BalloonLooseState
    {
        DefeatChest,
        DefeatPlates,
        DefeatEmpty
    }
}
