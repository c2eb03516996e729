/*
 * Lazily built collection of PveMaps. It keeps the shared event and random source and passes them
 * to each map it creates.
 */
using assets.framework.core.collections;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.models.randoms;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps
{
	public class PveMaps : LazyModels<PveMap>
	{
		public PveMapEvent PveMapEvent { get; private set; }
		private Random _random;

		public PveMaps(string key, RawNode descrNode, RawNode initNode, PveMapEvent modelEvent, IUser user, Random random)
			: base(key, descrNode, initNode, modelEvent, user)
		{
			PveMapEvent = modelEvent;
			_random = random;
		}

		public override PveMap PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
		{
			// The cast throws InvalidCastException if the base supplies an event that is not a
			// PveMapEvent.
			return new PveMap(key, descrNode, initNode, (PveMapEvent)modelEvent, user, _random);
		}
	}
}
