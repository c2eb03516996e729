/*
 * Keyed collection of balloons that creates each Balloon on demand through PublicFactory. It
 * passes every balloon the same match-3 random source, which the balloon hands on to its islands.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.users;
using Random = assets.framework.models.randoms.Random;

namespace Assets.framework.models.balloon {
	public class Balloons : LazyModels<Balloon> {
		private readonly Random _match3Random;

		public Balloons(string key, RawNode descrNode, RawNode initNode, BalloonEvent modelEvent, IUser user, Random match3Random) : base(key, descrNode, initNode, modelEvent, user) {
			BalloonEvent = modelEvent;
			_match3Random = match3Random;
		}

		public BalloonEvent BalloonEvent { get; private set; }

		public override Balloon PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) {
			// The framework supplies the event as IModelEvent, so it is cast back to the
			// BalloonEvent type that this collection was built with.
			return new Balloon(key, descrNode, initNode,(BalloonEvent) modelEvent, user, _match3Random);
		}
	}
}
