/*
 * Quest counter that adds one each time the current PvP battle completes with any stars. It binds
 * to the user's current_pvp child once at construction, so Attach and Detach always act on that
 * same battle object.
 */
using assets.framework.core.events;
using assets.framework.core.repositories;
using Assets.framework.models.pvp_maps.modelEvent.modelParams;
using Assets.framework.models.quests.triggers.counters;
using assets.framework.models.users;
using assets.framework.core.models;

namespace Assets.framework.models.pvp_maps.association
{
    public class PvpWinCounter : Counter
    {
        private readonly PvpBattle _pvpBattle;

        public PvpWinCounter(RawNode descrNode, CounterEvent counterEvent, IUser user) : base(counterEvent, user)
        {
            _pvpBattle = (PvpBattle) ((IModel) user).GetChild("current_pvp");
        }

        public override void Attach()
        {
            _pvpBattle.Event.Attach(_pvpBattle.PvpBattleEvent.Completed, OnPvpBattleCompleted, "*PvpWinCounter -> Attach");
        }

        public override void Detach()
        {
            _pvpBattle.Event.Detach(_pvpBattle.PvpBattleEvent.Completed, OnPvpBattleCompleted);
        }

        private void OnPvpBattleCompleted(CoreParams cp, IModelParams param)
        {
            var pvpBattleParam = param as PvpBattleCompleteParams;

            // StarsAmount is the star percentage, so one star (33) or more counts.
            if (pvpBattleParam.StarsAmount > 0)
            {
                Inc(1);
            }
        }
    }
}
