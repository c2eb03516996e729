/*
 * Completes once the counted total reaches a target taken from the description's "amount". The
 * total lives in a SingleCounterTriggerModel restored from the init node. Activation either
 * completes at once or subscribes to the counter, and each increment adds to the total and
 * completes the trigger when the target is met.
 */
using Assets.framework.models.quests.triggers.counters;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.quests.triggers
{
    public class SingleCounterTrigger : CounterTrigger
    {
        public SingleCounterTrigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user)
            : base(id, descrNode, initNode, triggerEvent, user)
        {
            int amount = descrNode.GetInt("amount", 0);
            // A missing or zero amount means a target of 1.
            Amount = amount == 0 ? 1 : amount; 
        }

        public int Amount { get; private set; }

        protected override void Activate()
        {
            var tModel = (SingleCounterTriggerModel)Model;

            // A saved total may already meet the target, so it completes at once without listening
            // to the counter. Only the counter is detached first: Complete still finds the model
            // available and marks it completed.
            if (tModel.Amount >= Amount)
            {
                CounterDeactivate();
                Complete();
            }
            else
            {
                CounterActivate();
            }
        }

        protected override void OnCounterInc(CoreParams cp, IModelParams modelParams)
        {
            // Events without CounterParams, or a model of another type, are ignored instead of
            // throwing.
            var counterParams = modelParams as CounterParams;

            if (counterParams != null)
            {
                {
                    var model = Model as SingleCounterTriggerModel;

                    if (model != null)
                    {
                        {
                            model.Change(counterParams.Amount);

                            // Example: target 5 and saved total 3. An increment of 2 makes 5, so
                            // the counter is detached and the trigger completes.
                            if (model.Amount >= Amount)
                            {
                                CounterDeactivate();
                                Complete();
                            }
                        }
                    }
                }
            }
        }

        protected override TriggerModel Factory()
        {
            return new SingleCounterTriggerModel(_initNode);
        }
    }

    public class SingleCounterTriggerModel : CounterTriggerModel
    {
        public SingleCounterTriggerModel (RawNode initNode) : base(initNode)
        {
        }

        /// <summary>
        /// Has the same effect as Inc: it adds the amount, which may be negative, to the total.
        /// </summary>
        public void Change(int amount)
        {
            Amount += amount;
        }
    }
}
