/*
 * Declares an abstract LoopBehaviour subtype with no members of its own.
 */
namespace Assets.game.behaviours
{
    public abstract class ViewBehaviour : LoopBehaviour
    {
    }
}
