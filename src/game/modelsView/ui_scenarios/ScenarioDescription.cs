/*
 * Holds one scenario's ScenarioSteps entries; the constructor only forwards the node.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.ui_scenarios
{
	public class ScenarioDescription : ModelsViews<ScenarioSteps>
	{
		public ScenarioDescription(RawNode dictionaryRawNode) : base(dictionaryRawNode)
		{

		}
	}
}
