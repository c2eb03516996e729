/*
 * Reuses the ice-elemental frost beam sequence unchanged.
 */
namespace Assets.game.views.Field.AnimationViews.BuildingsAnimation
{
	public class ScorpionAnimationView : IceElementalAnimationView
	{
	}
}
