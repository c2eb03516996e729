/*
 * A base price that is also used on its own: its check always passes and paying does nothing, so
 * it acts as free. It stores the "type" value. When the node has an initialized "path" entry, it
 * resolves that path for the user at construction.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using assets.framework.models.users;

namespace assets.framework.models.prices {
    public class Price : IPrice {
        protected RawNode _rawNode;
        protected IUser _user;

        public Price(RawNode rawNode) : this(rawNode, null) {
        }

        public Price(RawNode rawNode, IUser user) {
            _user = user;
            Type = rawNode.GetString("type");
            if (rawNode.GetNode("path").IsInit()) {
                Path = Path.Create(_user, rawNode.GetNode("path"), null);
            }
            _rawNode = rawNode;
        }

        public string Type { get; private set; }

        public virtual bool IsInfinity {
            get { return false; }
        }

        public Path Path { get; protected set; }

        public virtual bool Check() {
            return true;
        }

        public virtual void Pay() {
        }
    }
}
