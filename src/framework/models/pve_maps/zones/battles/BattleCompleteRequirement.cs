/*
 * Passes when the battle at this requirement's path has a best score above zero, meaning it has
 * been won at least once.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class BattleCompleteRequirement : Requirement
	{
		public BattleCompleteRequirement(RawNode rawNode, IUser user)
			: base(rawNode, user)
		{
		}

		public override bool Check()
		{
			var battle = Path.PathResult.GetResult<PveBattle>();
			return battle.Score > 0;
		}
	}
}
