/*
 * Lazily built collection of a battle's complexity options. The factory casts the supplied event
 * to BattleEvent, so any other event type throws there.
 */
using assets.framework.core.collections;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class BattleComplexityOptions : LazyModels<BattleComplexityOption>
	{
		public BattleComplexityOptions(string id, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
			: base(id, descrNode, initNode, modelEvent, user)
		{
		}

		public override BattleComplexityOption PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
		{
			return new BattleComplexityOption(key, descrNode, initNode, (BattleEvent)modelEvent, user);
		}
	}
}
