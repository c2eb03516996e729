/*
 * Passes when the battle's best recorded score is at least "amount". With no "amount" given, any
 * score passes, including 0.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class BattleScoreRequirement : Requirement
	{
		private readonly int _amount;

		public BattleScoreRequirement(RawNode rawNode, IUser user)
			: base(rawNode, user)
		{
			_amount = rawNode.GetInt("amount", 0);
		}

		public override bool Check()
		{
			var battle = Path.PathResult.GetResult<PveBattle>();
			return battle.Score >= _amount;
		}
	}
}
