/*
 * Keyed collection of divisions built from description data only. It passes an empty init node to
 * its base and creates each Division through PublicFactory with the shared DivisionEvent.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.factories;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.divisions
{
	public class Divisions : LazyModels <Division>
	{
		public Divisions ( string key , RawNode descrNode,
			DivisionEvent modelEvent, IUser user)
			: base ( key, descrNode, new RawNode(), modelEvent, user )
		{
			DivisonEvent = modelEvent;
		}

		public DivisionEvent DivisonEvent { get; private set; }

		public override Division PublicFactory ( string key, RawNode descrNode,
			RawNode initNode, IModelEvent modelEvent, IUser user )
		{
			// The init node argument is ignored here, since Division takes none.
			return new Division ( key, descrNode, (DivisionEvent) modelEvent, user );
		}
	}
}
