/*
 * Lazily built collection of a zone's battles. It hands the zone's BattleEvent and random source
 * to each PveBattle. The factory cast throws if the supplied event is not a BattleEvent.
 */
using assets.framework.core.collections;
using assets.framework.core.models;
using assets.framework.core.repositories;
using assets.framework.core.events;
using assets.framework.models.randoms;
using assets.framework.models.users;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class Battles : LazyModels<PveBattle>
	{
		public BattleEvent BattleEvent { get; private set; }
		private Random _random;

		public Battles(string key, RawNode descrNode, RawNode initNode, BattleEvent battleEvent, IUser user, Random random)
			: base(key, descrNode, initNode, battleEvent, user)
		{
			BattleEvent = battleEvent;
			_random = random;
		}

		public override PveBattle PublicFactory(string key, RawNode descrNode, RawNode initNode, IModelEvent modelEvent, IUser user)
		{
			return new PveBattle(key, descrNode, initNode, (BattleEvent)modelEvent, user, _random);
		}
	}
}
