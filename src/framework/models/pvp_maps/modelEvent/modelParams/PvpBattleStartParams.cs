/*
 * Payload of the started event: the opponent id and the hero leading the battle, which may be
 * null.
 */
using assets.framework.core.events;
using Assets.framework.models.heroes;

namespace Assets.framework.models.pvp_maps.modelEvent.modelParams
{
	public class PvpBattleStartParams : IModelParams
	{
		public PvpBattleStartParams(string opponentId, Hero hero)
		{
			Hero = hero;
			OpponentId = opponentId;
		}

		public string OpponentId { get; private set; }

		public Hero Hero { get; private set; }
	}
}
