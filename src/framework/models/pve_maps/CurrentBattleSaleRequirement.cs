/*
 * Passes when the running battle of map _mapId offers sale _saleId for its current attempt and the
 * sale has not been bought yet. It looks the battle up through the user's pve_maps, the map's
 * CurrentBattles entry "0", and the zone and battle ids stored there.
 */
using System;
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;
using Assets.framework.models.pve_maps.zones.battles;

namespace Assets.framework.models.pve_maps
{
	public class CurrentBattleSaleRequirement : Requirement
	{
		private readonly string _mapId;
		private readonly string _saleId;

		public CurrentBattleSaleRequirement(RawNode rawNode, IUser user)
			: base(rawNode, user)
		{
			_mapId = rawNode.GetString("map", string.Empty);
			_saleId = rawNode.GetString("sale", string.Empty);
		}

		public override bool Check()
		{
			var map = _user.GetChild("pve_maps") as PveMaps;
			var pveMap = map[_mapId];
			var currentBattle = pveMap.CurrentBattles["0"];
			// With no battle running there is no sale to offer, so the check fails.
			if (string.IsNullOrEmpty(currentBattle.CurrentBattleId))
			{
				return false;
			}
			var zone = pveMap.Zones[currentBattle.CurrentBattleZoneId];
			var battle = zone.Battles[currentBattle.CurrentBattleId];
			// Example: with Attempts 2, AvailableSales needs a key "2", and _saleId must appear
			// among the values under any key.
			return (!battle.BoughtSales.Contains(_saleId) && battle.AvailableSales.ContainsKey(battle.Attempts.ToString())
				&& battle.AvailableSales.ContainsValue(_saleId)) ? true : false;
		}
	}
}
