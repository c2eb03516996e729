/*
 * Payload of the battle Failed event, holding the two values passed to Fail.
 */
using assets.framework.core.events;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class FailBattleParams : IModelParams
	{
		public FailBattleParams(int fuuuFactor, int seed)
		{
			FuuuFactor = fuuuFactor;
			Seed = seed;
		}

		public int FuuuFactor { get; private set; }
		public int Seed { get; private set; }
	}
}
