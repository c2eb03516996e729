/*
 * Payload of the battle Started event, holding the complexity id that Start chose.
 */
using assets.framework.core.events;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class StartBattleParams : IModelParams
	{
		public StartBattleParams(string complexityId)
		{
			ComplexityId = complexityId;
		}

		public string ComplexityId
		{
			get;
			set;
		}
	}
}
