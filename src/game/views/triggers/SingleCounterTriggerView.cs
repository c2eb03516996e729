/*
 * Reads progress from a single counter trigger: the current value is the Amount of its model, cast
 * to CounterTriggerModel, and the target is the trigger's own Amount.
 */
using Assets.framework.models.quests.triggers;

namespace Assets.game.views.triggers {
	public class SingleCounterTriggerView : TriggerView {
		public SingleCounterTriggerView(SingleCounterTrigger trigger)
		{
			this.CurrentValue = ((CounterTriggerModel) trigger.TriggerModel).Amount;
			TargetValue = trigger.Amount;
		}
	}
}
