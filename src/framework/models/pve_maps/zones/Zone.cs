/*
 * One zone of a PvE map. Its battles child is registered in Initialization rather than in the
 * constructor, and it gets the zone's BattleEvent and random source. SortingBattles returns the
 * battles ordered by their numeric ids.
 */
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.core.events;
using System.Collections.Generic;
using assets.framework.models.randoms;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps.zones
{
	public class Zone : LazyModel
	{
		public ZoneEvent ZoneEvent;
		private readonly Random _random;

		public Zone(string id, RawNode descrNode, RawNode initNode, ZoneEvent zoneEvent, IUser user, Random random)
			: base(id, descrNode, initNode, zoneEvent, user)
		{
			ZoneEvent = zoneEvent;
			_random = random;
		}

		public Battles Battles
		{
			get { return GetChild("battles") as Battles; }
		}

		public override void Initialization()
		{
			AddChild("battles",
				() => new Battles("battles", _descrNode.GetNode("battles"), _initNode.GetNode("battles"), ZoneEvent.BattleEvent, _user, _random));
		}

		/// <summary>
		/// Builds the ids 0 to Count-1, then for each i scans all battles and adds those whose Id
		/// parses to i. Example: Ids "2", "0", "1" come back as 0, 1, 2. Battles with non-numeric
		/// ids, or ids of Count or more, are left out.
		/// </summary>
		public List<PveBattle> SortingBattles()
		{
			var ids = new List<int>();
			for (int i = 0; i < Battles.Count(); i++)
			{
				if (!ids.Contains(i))
				ids.Add(i);
			}
			ids.Sort();
			var result = new List<PveBattle>();
			for (int i = 0; i < ids.Count; i++)
			{
				foreach (var battle in Battles)
				{
					int parsing = -1;
					if (int.TryParse(battle.Value.Id, out parsing) && parsing == i)
					result.Add(battle.Value);
				}
			}
			return result;
		}
	}
}
