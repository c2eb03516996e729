/*
 * Time-based resource whose value is a Unix timestamp, held in a lazily created TimeResourceModel.
 * Increment either restarts the timestamp from the current time or extends it, depending on
 * whether it has already passed. Set overwrites it. Both methods fire the changed event with the
 * old and new values. Requirements, prices, rewards and associations elsewhere read Amount as this
 * timestamp.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.resources.resources;
using assets.framework.models.time;
using assets.framework.models.users;

namespace Assets.framework.models.resources.timeResources
{
    public class TimeResource : LazyModel<TimeResourceModel>, IResource
    {
        public readonly ResourceEvent ResourceEvent;

        public TimeResource(string id, RawNode descrNode, RawNode initNode, ResourceEvent resourceEvent, IUser user)
            : base(id, descrNode, initNode, resourceEvent, user)
        {
            ResourceEvent = resourceEvent;
        }

        protected override TimeResourceModel Factory()
        {
            // The model is created from the init node on first access. Its "amount" key defaults
            // to 0, which is a timestamp in the past.
            return new TimeResourceModel(_initNode);
        }

        public override void Initialization()
        {
        }

        public void Increment(int ts)
        {
            int oldVal = Model.Ts;
            int now = (int)TimeValue.GetUnixTime();
            // A timestamp that has passed restarts from now, and one in the future is extended.
            // With now = 1000 and ts = 60, a stored 900 becomes 1060, while a stored 1200 becomes
            // 1260.
            if (Model.Ts <= now)
            {
                Model.Ts = now+ts;
            }
            else
            {
                Model.Ts += ts;
            }
            
            // Amount has already been updated at this point, so the params carry the old and new
            // timestamps.
            Event.Call(ResourceEvent.changed, this, new ResourcesParams(oldVal, Amount), _user);
        }
        
        public void Set(int ts)
        {
            int oldVal = Model.Ts;
            Model.Ts = ts;
            
            Event.Call(ResourceEvent.changed, this, new ResourcesParams(oldVal, Amount), _user);
        }

        public int Amount => Model.Ts;
    }

    /// <summary>
    /// Holds the stored timestamp that TimeResource reads and writes.
    /// </summary>
    public class TimeResourceModel
    {
        public int Ts { get; set; }

        public TimeResourceModel(RawNode initNode)
        {
            Ts = initNode.GetInt("amount", 0);
        }
    }
}
