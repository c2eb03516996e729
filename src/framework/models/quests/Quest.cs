/*
 * A quest wraps one trigger and re-raises the trigger's events under its own QuestEvent.
 * Initialization builds the trigger through the factory from the "type" of the description's
 * trigger node, subscribes to its complete and visual progress events, then initializes it.
 * Completion and availability are read straight from the trigger.
 */
using assets.framework.core.factories;
using Assets.framework.models.quests.triggers;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.models.users;
using assets.framework.models.paths;
using assets.framework.models.requirement;

namespace Assets.framework.models.quests
{
    public class Quest : LazyModel
    {
		public Trigger Trigger
		{
			get
			{
				return (Trigger)GetChild("trigger");
			}
		}
		public QuestEvent QuestEvent { get; set; }

		public Quest(string id, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) :
            base(id, descrNode, initNode, modelEvent, user)
        {
			QuestEvent = (QuestEvent)modelEvent;
        }

		/// <summary>
		/// Order matters here. The child must exist before Trigger can be read. The handlers are
		/// attached before Trigger.Initialization, so events it raises while initializing are
		/// already forwarded.
		/// </summary>
		public override void Initialization()
		{
			var triggerNode = _descrNode.GetNode("trigger", '/');
			AddChild("trigger",
			         (Trigger)FactoryManager.Instance.Build<string, RawNode, RawNode, TriggerEvent, IUser>(typeof (Trigger),
			                 triggerNode.GetString("type", string.Empty),
			                 triggerNode.Key,
			                 triggerNode,
			                 _initNode.GetNode("trigger", '/'),
			                 QuestEvent.TriggerEvent,
			                 _user), true);
			Trigger.Event.Attach(Trigger.TriggerEvent.complete, OnQuestComplete, "Quest -> Initialization");
			Trigger.Event.Attach(Trigger.TriggerEvent.visual_progress, OnTriggerVisualProgress, "Quest -> Initialization");
			Trigger.Initialization();
		}

		/// <summary>
		/// Both handlers are unsubscribed first, so a completion is forwarded at most once per
		/// Initialization.
		/// </summary>
		private void OnQuestComplete(CoreParams coreParams, IModelParams modelParams)
		{
			Trigger.Event.Detach(Trigger.TriggerEvent.complete, OnQuestComplete);
			Trigger.Event.Detach(Trigger.TriggerEvent.visual_progress, OnTriggerVisualProgress);
			Event.Call(QuestEvent.complete, this, modelParams, _user);
		}

		private void OnTriggerVisualProgress(CoreParams coreParams, IModelParams modelParams)
		{
			// Forwarded every time, unlike complete.
			Event.Call(QuestEvent.visual_progress, this, modelParams, _user);
		}

		public bool IsCompleted()
		{
			return Trigger.IsCompleted();
		}

		public bool IsAvailable()
		{
			return Trigger.IsAvailable();
		}
	}

	/// <summary>
	/// TriggerEvent is handed to the quest's trigger when the trigger is built.
	/// </summary>
	public class QuestEvent : IModelEvent
	{
		public TriggerEvent TriggerEvent = new TriggerEvent();
		public EventCategory complete = new EventCategory("QuestEvent_complete");
		public EventCategory visual_progress = new EventCategory("QuestEvent_visual_progress");
	}
}
