/*
 * Sizes of present box, declared from Empty (the default) up to Large.
 */
namespace Assets.game.views.Widgets
{
	public enum PresentBoxeTypes
	{
		Empty,
		Small,
		Medium,
		Large
	}
}
