/*
 * Shows a chain trigger's progress through a single step. The step shown is the first trigger in
 * trigger.Triggers, in enumeration order, that is available and not completed. Its view is built
 * by the factory and its values copied; with no such step, both values stay 0.
 */
using Assets.framework.models.quests.triggers;
using assets.framework.core.factories;
using System.Collections.Generic;

namespace Assets.game.views.triggers {
	public class ChainTriggerView : TriggerView {
		public ChainTriggerView(ChainTrigger trigger) {
			foreach (KeyValuePair<string, Trigger> keyValueTrigger in trigger.Triggers)
			{
				if (keyValueTrigger.Value.IsAvailable() && !keyValueTrigger.Value.IsCompleted())
				{
					var triggerView = (TriggerView) FactoryManager.Instance.Build<Trigger>(typeof(TriggerView), keyValueTrigger.Value.Type, keyValueTrigger.Value);
					this.CurrentValue = triggerView.CurrentValue;
					this.TargetValue = triggerView.TargetValue;
					// Stopping here keeps the first matching step and ignores any later one.
					break;
				}
			}
		}
	}
}
