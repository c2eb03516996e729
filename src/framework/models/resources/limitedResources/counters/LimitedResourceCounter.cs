/*
 * Quest counter fed by a limited resource. It resolves the resource from the "path" node at
 * construction, listens to the resource's changed event between Attach and Detach, and counts only
 * gains.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.resources.resources;
using assets.framework.models.users;
using assets.framework.models.randoms;
using assets.framework.models.resources.limitedResources;
using Assets.framework.models.quests.triggers.counters;

namespace Assets.framework.models.resources.limitedResources.counters
{
    public class LimitedResourceCounter : Counter {
        private readonly LimitedResource _resource;

        public LimitedResourceCounter(RawNode descrNode, CounterEvent counterEvent, IUser user) : base(counterEvent, user) {
            var randoms = (Randoms) _user.GetChild("randoms");
            var path = Path.Create(user, descrNode.GetNode("path", '/'), randoms);
            _resource = path.PathResult.GetResult<LimitedResource>();
       }

        /// <summary>
        /// Only changes after Attach are counted; the amount already held is not.
        /// </summary>
        public override void Attach(){
            _resource.Event.Attach(_resource.LimitedResourceEvent.changed, OnResourceChanged, "*LimitedResourceCounter -> Attach");
        }

        public override void Detach(){
            _resource.Event.Detach(_resource.LimitedResourceEvent.changed, OnResourceChanged);
        }

        /// <summary>
        /// The params must be ResourcesParams or the cast throws. Decreases and unchanged amounts
        /// add nothing, so a change from 3 to 7 calls Inc(4) while a change from 7 to 3 is ignored.
        /// </summary>
        private void OnResourceChanged(CoreParams cp, IModelParams param){
            ResourcesParams resourcesParams = (ResourcesParams) param;
            if(resourcesParams.Amount > resourcesParams.OldAmount){
                Inc(resourcesParams.Amount - resourcesParams.OldAmount);
            }
        }
	}
}
