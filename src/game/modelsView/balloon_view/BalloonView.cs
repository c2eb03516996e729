/*
 * One balloon entry whose "islands" sub-node, found with '/' as the path separator, becomes a
 * BalloonIslandsView. The user is passed down to every island.
 */
using assets.framework.core.repositories;
using assets.framework.models.requirement;
using assets.framework.models.users;

namespace Assets.game.modelsView.balloon_view {
    public class BalloonView : ModelView {
        public BalloonIslandsView BalloonIslandsView { get; private set; }

        public BalloonView(RawNode node, IUser user) : base(node, user) {
            BalloonIslandsView=new BalloonIslandsView(node.GetNode("islands",'/'),user);
        }

        
    }
}
