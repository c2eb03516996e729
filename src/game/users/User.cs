/*
 * A user model that implements IUser and is built from an id passed to ModelBase.
 */
using assets.framework.core.repositories;
using Assets.game.bundles.repositories;
using UnityEngine;

namespace Assets.game.users {
	public class User : assets.framework.core.models.ModelBase, assets.framework.models.users.IUser {
		public User(string id, Repositories repositories, RawNode initNode) : base(id) {}
	}

}
