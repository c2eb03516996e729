/*
 * A trigger fed by a counter built from the description's "counter" node. CounterActivate
 * subscribes to the counter's inc event and attaches the counter, and CounterDeactivate reverses
 * both. Deactivating the trigger also detaches the counter. Each increment is added to a
 * CounterTriggerModel, whose Amount is restored from the init node and reset to zero whenever the
 * trigger is made available. Changed only raises a change event with the old and new amounts.
 */
using Assets.framework.models.quests.triggers.associations;
using Assets.framework.models.quests.triggers.counters;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.quests.triggers
{
    public class CounterTrigger : Trigger
    {
        public CounterTrigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user)
            : base(id, descrNode, initNode, triggerEvent, user)
        {
            Counter =
                (Counter)
                FactoryManager.Instance.Build(typeof(Counter), descrNode.GetNode("counter", '/').GetString("type", string.Empty),
                    descrNode.GetNode("counter", '/'),
                    new CounterEvent(), user);
        }

        public Counter Counter { get; private set; }

        public void Changed(int oldAmount, int amount)
        {
            Event.Call(TriggerEvent.change, this, new TriggerParams(oldAmount, amount), _user);
        }

        protected void CounterActivate()
        {
            Counter.Event.Attach(Counter.CounterEvent.inc, OnCounterInc, "*CounterTrigger -> CounterActivate");
            Counter.Attach();
        }

        protected void CounterDeactivate()
        {
            Counter.Event.Detach(Counter.CounterEvent.inc, OnCounterInc);
            Counter.Detach();
        }

        protected virtual void OnCounterInc(CoreParams cp, IModelParams modelParams)
        {
            // Assumes the event carries CounterParams and the model is a CounterTriggerModel;
            // otherwise the casts throw.
            int amount = ((CounterParams)modelParams).Amount;

            var tModel = (CounterTriggerModel)Model;

            tModel.Inc(amount);
        }

        public override void Deactivate()
        {
            base.Deactivate();

            CounterDeactivate();
        }

        protected override TriggerModel Factory()
        {
            return new CounterTriggerModel(_initNode);
        }
    }

    public class CounterTriggerModel : TriggerModel
    {
        public CounterTriggerModel(RawNode initNode) : base(initNode)
        {
            Amount = initNode.GetInt("amount", 0);
        }

        public int Amount { get; protected set; }

        public void Inc(int amount)
        {
            Amount += amount;
        }

        public override void Available()
        {
            // Resetting after base.Available restarts the count for each new run, for example from
            // a saved 7 back to 0.
            base.Available();

            Amount = 0;
        }
    }
}
