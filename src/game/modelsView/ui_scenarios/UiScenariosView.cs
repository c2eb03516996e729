/*
 * Root of the UI scenario config. It builds the screens, actions and scenarios collections from
 * the matching child nodes; actions become lists of step dictionaries, and scenarios become string
 * step maps.
 */
using assets.framework.core.repositories;

namespace Assets.game.modelsView.ui_scenarios
{
	public class UiScenariosView : ModelView
	{
		public UiScenariosView (RawNode node) : base(node)
		{
			Screens = new ScreensView(node.GetNode("screens", '/'));
			Actions = new ScenarioActions(node.GetNode("actions", '/'));
			Scenarios = new ScenariosDescription(node.GetNode("scenarios", '/'));
		}

		public ScreensView Screens { get; private set; }
		public ScenarioActions Actions { get; private set; }
		public ScenariosDescription Scenarios { get; private set; }
	}
}
