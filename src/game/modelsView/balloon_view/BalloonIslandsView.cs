/*
 * A keyed collection of BalloonIslandView entries built from a dictionary node with the user.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.balloon_view {
    public class BalloonIslandsView : ModelsViews<BalloonIslandView> {
        public BalloonIslandsView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user) {
        }
    }
}
