/*
 * Base trigger view holding progress as current and target integers. Both start at 0 and are set
 * only by subclass constructors.
 */
using Assets.game.stateManager;
using Assets.framework.models.quests.triggers;

namespace Assets.game.views.triggers {
	public class TriggerView {
		public TriggerView()
		{
		}

		public int CurrentValue { get; protected set; }

		public int TargetValue { get; protected set; }
	}
}
