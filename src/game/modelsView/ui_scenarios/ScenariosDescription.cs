/*
 * Collection of scenarios; its constructor only forwards the node to the ModelsViews base.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.ui_scenarios
{
	public class ScenariosDescription : ModelsViews<ScenarioDescription>
	{
		public ScenariosDescription(RawNode dictionaryRawNode) : base(dictionaryRawNode)
		{

		}
	}
}
