/*
 * A board element either stands still or is falling; Stands is the default.
 */
namespace Assets.game.match3.model.elements
{
    public enum ElementState
    {
        Stands,
        Falling
    }
}
