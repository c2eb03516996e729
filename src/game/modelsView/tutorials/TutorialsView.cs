/*
 * Collection of tutorials; the constructor only forwards the node to ModelsViews.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.tutorials
{
	public class TutorialsView : ModelsViews<TutorialView>
	{
		public TutorialsView(RawNode dictionaryRawNode) : base(dictionaryRawNode)
		{

		}
	}
}
