/*
 * A balloon island is a BattleView subclass with no extra data, so it is configured exactly like a
 * battle from its node and user.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.modelsView.pve_maps.zones.battles;

namespace Assets.game.modelsView.balloon_view {
    public class BalloonIslandView : BattleView {
        public BalloonIslandView(RawNode node, IUser user) : base(node, user) {
        }
    }
}
