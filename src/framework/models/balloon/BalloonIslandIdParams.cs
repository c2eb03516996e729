/*
 * Event payload that carries the id of the island a balloon event refers to.
 */
using assets.framework.core.events;

namespace Assets.framework.models.balloon {
	public class BalloonIslandIdParams : IModelParams {
		public BalloonIslandIdParams(string islandId) {
			BalloonIslandId = islandId;
		}

		public string BalloonIslandId { get; private set; }
	}
}
