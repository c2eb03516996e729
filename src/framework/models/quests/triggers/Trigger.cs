/*
 * Base quest trigger. A lazily built TriggerModel holds the completed, available and bought flags
 * read from the init node, and each state change is announced on the trigger's TriggerEvent
 * categories. The lifecycle is Available, then TriggerActivate, which runs a subclass's Activate
 * only while the trigger is available, then Complete, Fail or Deactivate. Initialization must run
 * before Complete or Buy, because it creates the reward and price they use. TriggerParams carries
 * the old and new amounts for a change event.
 */
using System;
using assets.framework.models.prices;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.logger;

namespace Assets.framework.models.quests.triggers
{
    public class Trigger : LazyModel<TriggerModel>
    {
        public Trigger(string id, RawNode descrNode, RawNode initNode, TriggerEvent triggerEvent, IUser user)
            : base(id, descrNode, initNode, triggerEvent, user)
        {
            TriggerEvent = triggerEvent;
        }
        
        public string Type { get { return _descrNode.GetString("type", string.Empty); } }
        public TriggerModel TriggerModel { get { return (TriggerModel) Model; } }
        public IReward Reward { get; private set; }
        public IPrice Price { get; private set; }
        public TriggerEvent TriggerEvent { get; private set; }

        public override void Initialization()
        {
            Reward = FactoryManager.Instance.Build<Reward>(_descrNode.GetNode("reward", '/'), _user);
            Price = FactoryManager.Instance.Build<Price>(_descrNode.GetNode("price", '/'), _user);
        }

        public void Complete()
        {
            GameLogger.Log("TriggerComplete: " + Id);

            // The reward is granted before any availability check, so it is given on every call.
            IRewardResult results = Reward.Award();

            // Completion is recorded, and Deactivate is run, only if the trigger is still
            // available; the complete event is raised either way.
            if (Model.IsAvailable)
            {
                Model.Complete();
                Deactivate();
            }

            Event.Call(TriggerEvent.complete, this, new RewardParams(results), _user);
        }

        public void Fail()
        {
            Model.Fail();

            Event.Call(TriggerEvent.fail, this, modelParams: null, user: _user);
        }

        public void TriggerActivate()
        {
            // An unavailable or completed trigger ignores activation.
            if (Model.IsAvailable)
            {
                GameLogger.Log("Trigger activated: " + Id);

                Activate();
            }
        }

        protected virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
            Model.Deactivate();

            Event.Call(TriggerEvent.deactivate, this, modelParams: null, user: _user);
        }

        public void Available()
        {
            Model.Available();

            Event.Call(TriggerEvent.available, this, modelParams: null, user: _user);

            // Children are made available after this trigger's own available event, so listeners
            // see the parent first.
            InnerAvailable();
        }

        protected virtual void InnerAvailable()
        {
        }

        public bool IsAvailable()
        {
            return Model.IsAvailable;
        }

        public bool IsCompleted()
        {
            return Model.IsCompleted;
        }

        /// <summary>
        /// Requires Initialization for Price. The buy event follows the deactivate and complete
        /// events.
        /// </summary>
        public void Buy()
        {
            Price.Pay();

            Deactivate();

            Complete();

            Event.Call(TriggerEvent.buy, this, modelParams: null, user: _user);
        }

        protected override TriggerModel Factory()
        {
            return new TriggerModel(_initNode);
        }
    }

    public class TriggerModel
    {
        public TriggerModel(RawNode initNode)
        {
            // Each flag defaults to false when its key is absent from the init node.
            IsCompleted = initNode.GetBool("completed", false);
            IsAvailable = initNode.GetBool("available", false);
            IsBought = initNode.GetBool("bought", false);
        }

        public bool IsCompleted { get; protected set; }
        public bool IsAvailable { get; protected set; }
        public bool IsBought { get; protected set; }

        public void Complete()
        {
            Deactivate();

            IsCompleted = true;
        }

        public void Deactivate()
        {
            IsAvailable = false;
        }

        /// <summary>
        /// Failure also sets IsCompleted, so a failed trigger reads as completed.
        /// </summary>
        public void Fail()
        {
            Deactivate();

            IsCompleted = true;
        }

        /// <summary>
        /// Virtual so that models can reset their own state. Making a trigger available clears any
        /// previous completion.
        /// </summary>
        public virtual void Available()
        {
            IsCompleted = false;
            IsAvailable = true;
        }
    }

    public class TriggerParams : IModelParams
    {
        public TriggerParams(int oldAmount, int amount)
        {
            OldAmount = oldAmount;
            Amount = amount;
        }

        public int OldAmount { get; private set; }

        public int Amount { get; private set; }
    }
}
