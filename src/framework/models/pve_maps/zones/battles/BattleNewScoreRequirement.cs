/*
 * Passes when the score of the battle's last completion is at least "amount". That score need not
 * be the best. With no "amount" given, the threshold is 0.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class BattleNewScoreRequirement : Requirement
	{
		private readonly int _amount;

		public BattleNewScoreRequirement(RawNode rawNode, IUser user)
			: base(rawNode, user)
		{
			_amount = rawNode.GetInt("amount", 0);
		}

		public override bool Check()
		{
			var battle = Path.PathResult.GetResult<PveBattle>();
			return battle.NewScore >= _amount;
		}
	}
}
