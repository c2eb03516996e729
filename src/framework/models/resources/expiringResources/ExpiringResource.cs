/*
 * Resource whose amount drops to zero whenever the clock enters a new period; periods are
 * time-long windows counted from start. The descr node gives the maximum, start and period length,
 * and the init node gives the stored amount and last-change time. Each read of Amount recounts
 * first, so a reset is applied on the next read or change.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.rewards.results;
using assets.framework.models.time;
using assets.framework.models.users;
using assets.framework.models.resources.resources;

namespace Assets.framework.models.resources.expiringResources
{
    public class ExpiringResource : LazyModel<ExpiringResourceModel>, IResource
    {
        public readonly ResourceEvent ResourceEvent;
        private long _start;
        private long _time;

        public ExpiringResource(string id, RawNode descrNode, RawNode initNode, ResourceEvent resourceEvent, IUser user)
            : base(id, descrNode, initNode, resourceEvent, user)
        {
            ResourceEvent = resourceEvent;
        }

        /// <summary>
        /// Reading Amount also stamps the last-change time with now, so every read has that side
        /// effect.
        /// </summary>
        public int Amount { get {
            Model.Recount(_start, _time);
            return Model.Amount;
        } }

        public int Maximum { get; private set; }

        protected override ExpiringResourceModel Factory()
        {
            return new ExpiringResourceModel(_initNode);
        }
        public override void Initialization()
        {
            Maximum = _descrNode.GetInt("maximum", 0);
            _start = _descrNode.GetLong("start", 0);
            _time = _descrNode.GetLong("time", 0);
            Model.Recount(_start, _time);
        }

        public void Increment(int amount)
        {
            var old = Amount;
            // Additions are clamped to Maximum; negative amounts are applied with no floor.
            if (Model.Amount + amount > Maximum)
            {
                Model.Amount = Maximum;
            }
            else
            {
                Model.Amount += amount;
            }
            Event.Call(ResourceEvent.changed, this, new ResourcesParams(old, Amount), _user);
        }

        public void Set(int amount)
        {
            var oldValue = Amount;
            if (amount > Maximum)
            {
                Model.Amount = Maximum;
            }
            else
            {
                Model.Amount = amount;
            }
            Event.Call(ResourceEvent.changed, this, new ResourcesParams(oldValue, Amount), _user);
        }
    }

    public class ExpiringResourceModel
    {
        long _lastChangedTime;

        public ExpiringResourceModel(RawNode initNode)
        {
            Amount = initNode.GetInt("amount", 0);
            _lastChangedTime = initNode.GetLong("time", 0);
        }


        public int Amount { get; set; }

        /// <summary>
        /// Compares the period index of now with that of the last change. With start 0 and time
        /// 100, a change at 150 falls in period 1 and now at 230 in period 2, so the amount resets.
        /// time must be nonzero, or the long division throws.
        /// </summary>
        public void Recount(long start, long time)
        {
            if ((int) ((TimeValue.GetUnixTime() - start)/time) != (int) ((_lastChangedTime - start)/time))
            {
                Amount = 0;
            }
            _lastChangedTime = TimeValue.GetUnixTime();
        }
    }
}
