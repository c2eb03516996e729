/*
 * Island events reuse the battle event categories unchanged.
 */
using Assets.framework.models.pve_maps.zones.battles;

namespace Assets.framework.models.balloon.islands {
	public class BalloonIslandEvent : BattleEvent { }
}
