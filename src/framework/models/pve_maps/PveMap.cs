/*
 * A single PvE map. It holds two lazily created children: its zones and its current-battle
 * trackers. The zones get the map event's ZoneEvent, and the trackers get the Zones child, so
 * battle events raised in any zone reach the trackers.
 */
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.pve_maps.zones;
using assets.framework.core.events;
using assets.framework.models.randoms;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps
{
	public class PveMap : LazyModel
	{
		public readonly PveMapEvent PveMapEvent;

		public PveMap(string id, RawNode descrNode, RawNode initNode, PveMapEvent pveMapEvent, IUser user, Random random)
			: base(id, descrNode, initNode, pveMapEvent, user)
		{
			PveMapEvent = pveMapEvent;
			AddChild("zones", () => new Zones("zones", _descrNode.GetNode("zones"), initNode.GetNode("zones"), pveMapEvent.ZoneEvent, _user, random));
			// The lambda reads the Zones property when current_battles is first built, so that
			// resolves the zones child at that moment.
			AddChild("current_battles", () => new CurrentBattles("current_battles", _descrNode.GetNode("current_battles"), initNode.GetNode("current_battles"), _user, Zones));
		}

		public Zones Zones
		{
			get { return GetChild("zones") as Zones; }
		}

		public CurrentBattles CurrentBattles
		{
			get { return GetChild("current_battles") as CurrentBattles; }
		}

		/// <summary>
		/// Walks keys "0" to Count-1 and moves the result to zone i+1 whenever its numeric Id is
		/// higher than zone i's. Example: Ids "0", "1", "2" give zone "2". A non-numeric Id makes
		/// int.Parse throw.
		/// </summary>
		public Zone GetLastZone()
		{
			var result = Zones["0"];
			for (int i = 0; i < Zones.Count() - 1; i++)
			{
				if (int.Parse(Zones[(i + 1).ToString()].Id) > int.Parse(Zones[i.ToString()].Id))
				result = Zones[(i + 1).ToString()];
			}
			return result;
		}

		public override void Initialization()
		{
		}
	}
}
