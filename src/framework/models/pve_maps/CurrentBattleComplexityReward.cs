/*
 * Awards the complexity reward of the battle that is currently running. The map and its
 * CurrentBattle come from the pinned path. With no path, or no active zone, nothing is awarded.
 * Every branch returns an empty RewardResult.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.rewards;
using assets.framework.models.rewards.results;
using assets.framework.models.paths;

namespace Assets.framework.models.pve_maps
{
	public class CurrentBattleComplexityReward : Reward
	{
		public CurrentBattleComplexityReward(RawNode rawNode, IUser user)
			: base(rawNode, user)
		{
		}

		protected override IRewardResult OnAward()
		{
			var path = PinReward();
			if (path == null)
			{
				return new RewardResult(null);
			}
			var currentBattle = path.PathResult.GetResult<CurrentBattle>();
			// Only the zone id is tested, because CurrentBattle sets and clears both ids at the
			// same time.
			if (currentBattle.CurrentBattleZoneId != string.Empty)
			{
				var pveMap = path.PathResult.GetObject<PveMap>();
				var zone = pveMap.Zones[currentBattle.CurrentBattleZoneId];
				var battle = zone.Battles[currentBattle.CurrentBattleId];
				battle.ComplexityReward.Award();
			}
			return new RewardResult(null);
		}
	}
}
