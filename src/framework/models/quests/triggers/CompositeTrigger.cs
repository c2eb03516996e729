/*
 * Base for triggers made of named inner triggers, built lazily from the "triggers" description and
 * init nodes. The constructor subscribes once to each child's complete and visual_progress events.
 * A child's completion is re-raised as progress of the composite, carrying that child, and visual
 * progress is forwarded as it is. Deactivating the composite also deactivates each child that is
 * still available. LazyTriggers builds each child through the factory from its type string, and
 * subclasses supply the activation order and their own unsubscription in InnerTriggerDetach.
 */
using System.Collections.Generic;
using assets.framework.models.requirement;
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.quests.triggers
{
    public class CompositeTrigger : Trigger
    {
        public CompositeTrigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user)
            : base(id, descrNode, initNode, triggerEvent, user)
        {
            Triggers = new LazyTriggers(descrNode.GetNode("triggers", '/'), initNode.GetNode("triggers", '/'), user);

            foreach (KeyValuePair<string, Trigger> keyValuePair in Triggers)
            {
                keyValuePair.Value.Event.Attach(keyValuePair.Value.TriggerEvent.complete, OnInnerTriggerComplete, "*CompositeTrigger -> CompositeTrigger");
                keyValuePair.Value.Event.Attach(keyValuePair.Value.TriggerEvent.visual_progress, OnInnerTriggerVisualProgress, "*CompositeTrigger -> CompositeTrigger");
            }
        }

        public LazyTriggers Triggers { get; private set; }

        void OnInnerTriggerComplete(CoreParams cp, IModelParams param)
        {
            Trigger trigger = cp.stack.GetSelf<Trigger>();
            // Each handler detaches itself, so each child contributes at most one progress event.
            trigger.Event.Detach(trigger.TriggerEvent.complete, OnInnerTriggerComplete);
            Event.Call(TriggerEvent.progress, this, new CompositeTriggerParams(trigger), _user);
        }

        void OnInnerTriggerVisualProgress(CoreParams cp, IModelParams modelParams)
        {
            Trigger trigger = cp.stack.GetSelf<Trigger>();
            trigger.Event.Detach(trigger.TriggerEvent.visual_progress, OnInnerTriggerVisualProgress);
            Event.Call(TriggerEvent.visual_progress, this, modelParams, _user);
        }

        void InnerTriggersDeactivate()
        {
            foreach (KeyValuePair<string, Trigger> keyValuePair in Triggers)
            {
                // Children that are not available, such as completed ones, are left untouched.
                if (keyValuePair.Value.IsAvailable())
                {
                    keyValuePair.Value.Deactivate();
                }
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();

            InnerTriggersDeactivate();
        }

        /// <summary>
        /// Hook for subclasses to drop a finished child from their own bookkeeping; it does nothing
        /// here.
        /// </summary>
        protected virtual void InnerTriggerDetach(Trigger trigger)
        {
        }
    }

    public class LazyTriggers : LazyDictionary<Trigger>
    {
        private readonly RawNode _initNode;

        public LazyTriggers(RawNode dictionaryRawNode, RawNode initNode, IUser user) : base(dictionaryRawNode, user)
        {
            // Holds the whole "triggers" init node; each child's own init node is looked up by its
            // key when the child is built.
            _initNode = initNode;
        }

        protected override Trigger PublicFactory(RawNode node)
        {
            var trigger =
                (Trigger)
                FactoryManager.Instance.Build(typeof(Trigger),
                    node.GetString("type", string.Empty), node.Key, node, _initNode.GetNode(node.Key, '/'),
                    new TriggerEvent(), _user);

            // Initialization sets the child's reward and price before the child is handed out.
            trigger.Initialization();

            return trigger;
        }
    }

    public class CompositeTriggerParams : IModelParams
    {
        public CompositeTriggerParams(Trigger innerTrigger)
        {
            InnerTrigger = innerTrigger;
        }

        public Trigger InnerTrigger { get; private set; }
    }
}
