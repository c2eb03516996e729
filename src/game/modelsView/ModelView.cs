/*
 * Serves as the base for a single view entry. Id comes from the node's key and is returned by
 * ToString. The user is kept in a protected field for subclasses, and it stays null when the
 * one-argument constructor is used.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView {
    public class ModelView : ViewsContainer, IHasId {
        public string Id { get; private set; }

        protected IUser User;
        
        public ModelView(RawNode node) {
            this.Id = node.Key;
        }
        
        public ModelView(RawNode node, IUser user) {
            this.Id = node.Key;
            User = user;
        }

        public override string ToString() {
            return this.Id;
        }
    }
}
