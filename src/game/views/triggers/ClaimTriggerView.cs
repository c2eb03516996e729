/*
 * Reports a claim-reward trigger's progress as that of the trigger it holds. That trigger's view
 * is built through the factory, keyed by its Type.
 */
using Assets.framework.models.quests.triggers;
using assets.framework.core.factories;

namespace Assets.game.views.triggers {

	public class ClaimTriggerView : TriggerView {
		public ClaimTriggerView(ClaimRewardTrigger trigger) {
			var triggerView = (TriggerView)FactoryManager.Instance.Build<Trigger>(typeof(TriggerView), trigger.Trigger.Type, trigger.Trigger);
			this.CurrentValue = triggerView.CurrentValue;
			this.TargetValue = triggerView.TargetValue;
		}
	}
}
