/*
 * PvP battle variant whose Start only raises Started with the opponent id and current hero. It
 * does not call the base Start. Its Complete is empty, so finishing it changes no state and raises
 * no event.
 */
using Assets.framework.models.pvp_maps.modelEvent.modelParams;
using assets.framework.core.repositories;
using Assets.framework.models.pvp_maps.modelEvent;
using assets.framework.models.users;
using assets.framework.models.randoms;
using assets.framework.models.resources.staticResources;
using Assets.framework.models.divisions;

namespace Assets.framework.models.pvp_maps
{
	public class FakePvpBattle : PvpBattle
	{
		public FakePvpBattle(string id, RawNode descrNode, RawNode initNode, PvpBattleEvent battleEvent, IUser user, Random random, StaticResource playerPvp, CurrentDivision currentDivision)
			: base(id, descrNode, initNode, battleEvent, user, random, playerPvp, currentDivision)
		{
		}

		public override void Start()
		{
			Event.Call(PvpBattleEvent.Started, this, new PvpBattleStartParams(OpponentId, CurrentHero), _user);
		}

		public override void Complete(int score, Assets.game.views.Widgets.UiPvpResourceView.CrushedBuildings crushedBuildings, string replay, bool result, int fuuuFactor)
		{
		}
	}
}
