/*
 * Reads progress from a trigger's association. Once the trigger is completed, the current value is
 * reported as the target, so progress shows as full whatever the association returns.
 */
using Assets.game.stateManager;
using Assets.framework.models.quests.triggers;
using assets.framework.core.factories;

namespace Assets.game.views.triggers.associations {
	public class AssociationTriggerView : TriggerView {
		public AssociationTriggerView(AssociationTrigger trigger)
		{
			this.TargetValue   = trigger.Association.TargetValue();

			this.CurrentValue  = trigger.IsCompleted() ? this.TargetValue : trigger.Association.CurrentValue();
		}
	}
}
