/*
 * Marker interface for views; it declares no members.
 */
namespace Assets.game.views
{
	public interface IView
	{
	}
}
