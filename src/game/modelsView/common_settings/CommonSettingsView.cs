/*
 * Reads common setting entries that depend on the user, each only carrying an active flag.
 * CommonSettings is the keyed collection, and the user goes to the base classes.
 */
using UnityEngine;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.common_settings
{
	public class CommonSetting : ModelView
	{

		public bool IsActive 		{ get; private set; }

		#region =========== Init ====================

        public CommonSetting(RawNode node, IUser user) : base (node, user)
		{
			// Defaults to false, so a setting with no "is_active" key stays off.
			IsActive = node.GetBool("is_active", false);
		}
		#endregion
	}

	public class CommonSettings : ModelsViews<CommonSetting>
	{
		#region =========== Init ====================

        public CommonSettings(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
        {
        }
		#endregion
	}
}
