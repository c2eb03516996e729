/*
 * Collection of tutorial steps; the constructor only forwards the node to ModelsViews.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.tutorials
{
	public class TutorialStepsView : ModelsViews<TutorialStepView>
	{
		public TutorialStepsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
		{

		}
	}
}
