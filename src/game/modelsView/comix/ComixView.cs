/*
 * Reads comix entries that depend on the user, each with an active flag. The user is passed on to
 * the ModelView and ModelsViews bases.
 */
using UnityEngine;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.comix
{
	public class ComixView : ModelView
	{
		public bool IsActive 		{ get; private set; }

		#region =========== Init ====================
        public ComixView(RawNode node, IUser user) : base (node, user)
		{
			// Entries count as inactive unless "is_active" is true.
			IsActive = node.GetBool("is_active", false);
		}
		#endregion
	}

	public class ComixesView : ModelsViews<ComixView>
	{
		#region =========== Init ====================

        public ComixesView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
        {
        }
		#endregion
	}
}
