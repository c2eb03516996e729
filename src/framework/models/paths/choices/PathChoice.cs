/*
 * An abstract base for ways of choosing a Path. The "random" value of its node names the Random
 * that subclasses draw from in GetPath.
 */
using System.Text;
using assets.framework.core.repositories;
using assets.framework.models.randoms;
using assets.framework.models.users;

namespace assets.framework.models.paths.choices {
    public abstract class PathChoice {
        protected readonly string _id;
        protected IUser _user;

        public abstract Path GetPath(Randoms randoms);

        protected PathChoice(RawNode rawNode, IUser user) {
            _user = user;
            _id = rawNode.GetString("random");
        }
    }
}
