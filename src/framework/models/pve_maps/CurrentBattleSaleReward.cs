/*
 * Marks sale _saleId as bought on the running battle of map _mapId. It reaches the battle by the
 * same route as CurrentBattleSaleRequirement. Every path returns a result of this reward's Type,
 * even when nothing was recorded.
 */
using System;
using assets.framework.core.repositories;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.users;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.paths;

namespace Assets.framework.models.pve_maps
{
	public class CurrentBattleSaleReward : Reward
	{
		private readonly string _mapId;
		private readonly string _saleId;

		public CurrentBattleSaleReward(RawNode rawNode, IUser user)
			: base(rawNode, user)
		{
			_mapId = rawNode.GetString("map", string.Empty);
			_saleId = rawNode.GetString("sale", string.Empty);
		}

		protected override IRewardResult OnAward()
		{
			var map = _user.GetChild("pve_maps") as PveMaps;
			var pveMap = map[_mapId];
			var currentBattle = pveMap.CurrentBattles["0"];
			if (string.IsNullOrEmpty(currentBattle.CurrentBattleId))
			{
				return new RewardResult(Type);
			}
			var zone = pveMap.Zones[currentBattle.CurrentBattleZoneId];
			var battle = zone.Battles[currentBattle.CurrentBattleId];
			// List.Add does not check for duplicates, so awarding the same sale twice stores it
			// twice.
			battle.BoughtSales.Add(_saleId);
			return new RewardResult(Type);
		}
	}
}
