/*
 * A keyed collection of BalloonView entries built from a dictionary node with the user.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.balloon_view {
    public class BalloonsView : ModelsViews<BalloonView> {
        public BalloonsView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user) {
        }
    }
}
