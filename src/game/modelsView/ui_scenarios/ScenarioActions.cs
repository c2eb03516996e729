/*
 * Collection of actions; the constructor only forwards the node to ModelsViews.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.ui_scenarios
{
	public class ScenarioActions : ModelsViews<ScenarioAction>
	{
		public ScenarioActions(RawNode dictionaryRawNode) : base(dictionaryRawNode)
		{

		}
	}
}
