/*
 * A balloon island is a PVE battle that keeps a typed reference to the island event it was built
 * with.
 */
using assets.framework.core.repositories;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.users;

namespace Assets.framework.models.balloon.islands {
	public class BalloonIsland : PveBattle {
		public BalloonIslandEvent BalloonIslandEvent;
		/// <summary>
		/// The match-3 random source goes straight to the PveBattle base.
		/// </summary>
		public BalloonIsland(string id, RawNode descrNode, RawNode initNode, BalloonIslandEvent balloonIslandEvent, IUser user, assets.framework.models.randoms.Random match3Random) : base(id, descrNode, initNode, balloonIslandEvent, user, match3Random) {
			BalloonIslandEvent = balloonIslandEvent;
		}
	}
}
