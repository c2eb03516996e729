/*
 * Resource whose amount is capped at Maximum plus Boost. Maximum comes from the descr node, while
 * Boost and the model holding the amount come from the init node. Increment and IncrementBoost
 * reject any change that would go below zero, and each accepted change raises an event with the
 * old and new value.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.resources.resources;
using assets.framework.models.users;

namespace assets.framework.models.resources.limitedResources
{
    public class LimitedResource : LazyModel<LimitedResourceModel>, IResource
    {
        public readonly game.assets.framework.models.limitedResources.LimitedResourceEvent LimitedResourceEvent;

        public LimitedResource(string id, RawNode descrNode, RawNode initNode, game.assets.framework.models.limitedResources.LimitedResourceEvent limitedResourceEvent, IUser user)
            : base(id, descrNode, initNode, limitedResourceEvent, user)
        {
            LimitedResourceEvent = limitedResourceEvent;
            Maximum = descrNode.GetInt("maximum", 0);
            Boost = initNode.GetInt("boost", 0);
        }

        public int Maximum { get; private set; }

        public int Amount
        {
            get
            {
                return Model.Amount;
            }
        }

        public int Boost { get; private set; }

        /// <summary>
        /// Raising or lowering Boost does not trim an amount already above the new cap.
        /// </summary>
        public void IncrementBoost(int amount)
        {
            if (Boost + amount < 0)
            {
                return;
            }
            
            var current = Boost;
            Boost += amount;

            Event.Call(LimitedResourceEvent.boostChanged, this, new ResourcesParams(current, Boost), _user);
        }

        public void Increment(int amount)
        {
            // A change that would make the amount negative is dropped whole: with an amount of 3,
            // Increment(-5) leaves 3 and raises no event.
            if (Amount + amount < 0)
            {
                return;
            }
            var current = Amount;

            Model.Amount += amount;

            // Clamps to the boosted cap: with Maximum 10, Boost 2 and an amount of 11,
            // Increment(5) gives 12.
            if (Model.Amount >= Maximum + Boost)
            {
                Model.Amount = Maximum + Boost;
            }
            
            Event.Call(LimitedResourceEvent.changed, this, new ResourcesParams(current, Amount), _user);
        }

        public void Set(int amount)
        {
            // Set rejects only negatives and does not clamp to Maximum plus Boost.
            if (amount < 0)
            {
                return;
            }
            var current = Amount;
            Model.Amount = amount;
            Event.Call(LimitedResourceEvent.changed, this, new ResourcesParams(current, Amount), _user);
        }

        protected override LimitedResourceModel Factory()
        {
            return new LimitedResourceModel(_initNode);
        }

        public override void Initialization()
        {
        }
    }
}
