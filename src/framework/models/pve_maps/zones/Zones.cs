/*
 * Lazily built collection of zones. It keeps the ZoneEvent and random source and hands them to
 * each Zone created by the factory.
 */
using assets.framework.core.collections;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.models.randoms;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps.zones
{
	public class Zones : LazyModels<Zone>
	{
		private readonly Random _random;
		public ZoneEvent ZoneEvent { get; private set; }

		public Zones(string key, RawNode descrNode, RawNode initNode, ZoneEvent zoneEvent, IUser user, Random random)
			: base(key, descrNode, initNode, zoneEvent, user)
		{
			ZoneEvent = zoneEvent;
			_random = random;
		}

		public override Zone PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
		{
			// The cast throws if the supplied event is not a ZoneEvent.
			return new Zone(key, descrNode, initNode, (ZoneEvent)modelEvent, user, _random);
		}
	}
}
