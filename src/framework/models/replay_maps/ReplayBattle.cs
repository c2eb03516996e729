/*
 * PvE battle variant for replays that keeps PveBattle's construction and start event. Fail and
 * Complete are overridden with empty bodies, so the base handling for those outcomes does not run.
 */
using assets.framework.core.events;
using assets.framework.core.models;
using assets.framework.core.repositories;
using Assets.framework.models.map;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.randoms;
using assets.framework.models.users;
using Assets.game.modelsView.resources;
using Assets.game.views.Widgets;

namespace Assets.framework.models.replay_maps
{
    public class ReplayBattle : PveBattle
    {
        public ReplayBattle(string id, RawNode descrNode, RawNode initNode, BattleEvent battleEvent, IUser user, Random random)
            : base(id, descrNode, initNode, battleEvent, user, random)
        {
        }

        public BuilderMap BuilderMap { get; private set; }
        public int PercentCrushed;
        public int AmountStars;

        /// <summary>
        /// Reads only the builder map under key 0 and resets the crush percentage and star count;
        /// the other arguments are not read.
        /// </summary>
        public void Set(string opponentId, BuilderMaps builderMaps, RawNode descrNode, RawNode initNode, ResourcesView resourcesView)
        {
            BuilderMap = builderMaps["0"];

            PercentCrushed = 0;
            AmountStars = 0;
        }

        public override void Start()
        {
            // Raises Started with the battle's complexity id.
            Event.Call(BattleEvent.Started, this, new StartBattleParams(_complexityId), _user);
        }

        public override void Fail(int fuuuFactor, int seed)
        {

        }
        public override void Complete(int score, Assets.game.views.Widgets.UiPvpResourceView.CrushedBuildings crushedBuildings, string replay, bool result)
        {
        }
    }
}
