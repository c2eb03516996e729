/*
 * Collection of triggers; the constructor only forwards the node to the ModelsViews base.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.tutorials
{
	public class TutorialTriggersView : ModelsViews<TutorialTriggerView>
	{
		public TutorialTriggersView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
		{

		}
	}
}
