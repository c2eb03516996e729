/*
 * A reward subtype that adds nothing, so it behaves exactly as its Reward base.
 */
using assets.framework.core.repositories;
using assets.framework.models.rewards;
using assets.framework.models.users;

namespace Assets.framework.models.analytics {
	public class TrackReward : Reward {
		public TrackReward(RawNode rawNode, IUser user) : base(rawNode, user) { }
	}
}
