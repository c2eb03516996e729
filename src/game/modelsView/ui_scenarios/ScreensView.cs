/*
 * Collection of screens; the constructor only forwards the node to ModelsViews.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.ui_scenarios
{
	public class ScreensView : ModelsViews<ScreenView>
	{
		public ScreensView(RawNode dictionaryRawNode) : base (dictionaryRawNode)
		{
			
		}
	}
}
