/*
 * One complexity level of a battle. It reads a complexity id and an int range from the
 * description. PveBattle.GetComplexity treats Range[0] and Range[1] as inclusive bounds on the
 * attempt count, so the range needs at least two elements.
 */
using System.Collections.Generic;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class BattleComplexityOption : LazyModel
	{
		public BattleComplexityOption(string id, RawNode descrNode, RawNode initNode,
			BattleEvent actionEvent, IUser user)
			: base(id, descrNode, initNode, actionEvent, user)
		{
			ComplexityId = descrNode.GetString("complexity_id", string.Empty);
			Range = descrNode.GetIntArray("range");
		}

		public string ComplexityId { get; private set; }
		public IList<int> Range { get; private set; }

		public override void Initialization()
		{
		}
	}
}
