/*
 * Groups the event categories that a balloon raises. The nested island event is passed down to the
 * balloon's islands, so island battle events stay separate from balloon-level ones.
 */
using assets.framework.core.events;
using Assets.framework.models.balloon.islands;

namespace Assets.framework.models.balloon {
	public class BalloonEvent : IModelEvent {
		public BalloonIslandEvent BalloonIslandEvent = new BalloonIslandEvent();
		public readonly EventCategory Generated = new EventCategory("balloon_generated");
		public readonly EventCategory ChestDiscovered = new EventCategory("balloon_chest_discovered");
		public readonly EventCategory ChestOpened = new EventCategory("balloon_chest_opened");
		public readonly EventCategory IslandCleared = new EventCategory("island_cleared");
		public readonly EventCategory BalloonBattleStart = new EventCategory("balloon_island_battle_start");
	}
}
