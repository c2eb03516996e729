/*
 * Lazily built collection of CurrentBattle entries. It keeps the map's Zones so that each new
 * entry can subscribe to the zones' battle events.
 */
using assets.framework.core.collections;
using assets.framework.core.models;
using Assets.framework.models.pve_maps.zones;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps
{
	public class CurrentBattles : LazyModels<CurrentBattle>
	{
		private Zones _zones;

		public CurrentBattles(string key, RawNode descrNode, RawNode initNode, IUser user, Zones zones)
			: base(key, descrNode, initNode, null, user)
		{
			_zones = zones;
		}

		public override CurrentBattle PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
		{
			// The modelEvent argument is ignored, because a CurrentBattle is built without an
			// event of its own.
			return new CurrentBattle(key, descrNode, initNode, user, _zones);
		}
	}
}
