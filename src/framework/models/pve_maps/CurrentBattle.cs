/*
 * Tracks which zone and battle are in progress. Both ids come from the init data, and then the
 * zones' battle events keep them current. A Started event sets them from the event stack, and a
 * Completed or Failed event resets both to empty strings. An empty id is how readers such as the
 * sale and complexity rewards tell that no battle is running.
 */
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.core.events;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps
{
	public class CurrentBattle : LazyModel
	{
		public string CurrentBattleZoneId { get; private set; }
		public string CurrentBattleId { get; private set; }

		public CurrentBattle(string id, RawNode descrNode, RawNode initNode, IUser user, Zones zones)
			: base(id, descrNode, initNode, null, user)
		{
			CurrentBattleZoneId = initNode.GetString("zone", string.Empty);
			CurrentBattleId = initNode.GetString("battle", string.Empty);
			// All three handlers subscribe through the Zones event object, so they react to
			// battles in every zone of the map, not just one.
			zones.Event.Attach(zones.ZoneEvent.BattleEvent.Started, OnBattleStarted, "*CurrentBattle -> CurrentBattle");
			zones.Event.Attach(zones.ZoneEvent.BattleEvent.Completed, OnBattleComplete, "*CurrentBattle -> CurrentBattle");
			zones.Event.Attach(zones.ZoneEvent.BattleEvent.Failed, OnBattleFailed, "*CurrentBattle -> CurrentBattle");
		}

		private void OnBattleStarted(CoreParams cp, IModelParams param)
		{
			var zone = cp.stack.Get<Zone>();
			var battle = cp.stack.GetSelf<PveBattle>();
			CurrentBattleZoneId = zone.Id;
			CurrentBattleId = battle.Id;
		}

		private void OnBattleFailed(CoreParams cp, IModelParams param)
		{
			Clear();
		}

		private void OnBattleComplete(CoreParams cp, IModelParams param)
		{
			Clear();
		}

		/// <summary>
		/// Both ids are always cleared together, so readers can check either one to see whether a
		/// battle is active.
		/// </summary>
		private void Clear()
		{
			CurrentBattleZoneId = string.Empty;
			CurrentBattleId = string.Empty;
		}

		public override void Initialization()
		{
		}
	}
}
