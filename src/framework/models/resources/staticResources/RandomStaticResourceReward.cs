/*
 * Gives a rolled amount to one static resource chosen at random from the "resources" list. The
 * random source named by "random" picks the index.
 */
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.amounts;
using assets.framework.models.paths;
using assets.framework.models.randoms;
using assets.framework.models.resources.resources;
using assets.framework.models.resources.staticResources;
using assets.framework.models.rewards.results;
using assets.framework.models.users;
using System.Collections.Generic;

namespace Assets.framework.models.resources.staticResources
{
    public class RandomStaticResourceReward : ResourceReward {
        private readonly List<string> _resourcesList;
        private readonly string _randomId;

        public RandomStaticResourceReward(RawNode rawNode, IUser user): base(rawNode, user) {
            _resourcesList = new List<string>(rawNode.GetStringArray("resources"));
            _randomId = rawNode.GetString("random");
        }

        protected override IRewardResult OnAward() {
            var staticResources = _user.GetChild("static_resources") as StaticResources;
            var randoms = _user.GetChild("randoms") as Randoms;

			// The chosen index picks a key from the list, and that key is then looked up in the
			// user's static resources.
			var i = randoms[_randomId].GetInt(_resourcesList.Count, true);
            var staticResource = staticResources[_resourcesList[i]];
            var amount = Amount.Number(randoms);

            staticResource.Increment(amount);

            return new StaticResourceRewardResult(Type, staticResource, amount);
        }

        /// <summary>
        /// Returning null means this reward is never tied to a path; OnAward picks its own target
        /// and does not test for a null path.
        /// </summary>
        public override Path PinReward(){
            return null;
        }
	}
}
