/*
 * Keyed collection of balloon islands that creates each island through PublicFactory. Every island
 * receives the same island event and the match-3 random source that the owning balloon passed in.
 */
using assets.framework.core.collections;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.framework.models.balloon.islands {
	public class BalloonIslands : LazyModels<BalloonIsland> {
		private readonly assets.framework.models.randoms.Random _random;
		public BalloonIslands(string key, RawNode descrNode, RawNode initNode, BalloonIslandEvent modelEvent, IUser user, assets.framework.models.randoms.Random match3Random) : base(key, descrNode, initNode, modelEvent, user) {
			BalloonIslandEvent = modelEvent;
			_random = match3Random;
		}

		public BalloonIslandEvent BalloonIslandEvent { get; private set; }

		public override BalloonIsland PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user) {
			// Casts the generic event back to the island event type so that the island's battle
			// base receives it.
			return new BalloonIsland(key, descrNode, initNode, (BalloonIslandEvent) modelEvent, user, _random);
		}
	}
}
