/*
 * Reads daily bonus entries that depend on the user, each with an order value and a flag for the
 * PvE version. DailyBonusesView is the keyed collection.
 */
using UnityEngine;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace Assets.game.modelsView.dailyBonus
{
	public class DailyBonusView : ModelView
	{
		public int Order		{ get; private set; }
		public bool ForPveVersion	{ get; private set; } 
		#region =========== Init ====================
        /// <summary>
        /// Order defaults to 0 and ForPveVersion to false when their keys are missing.
        /// </summary>
        public DailyBonusView(RawNode node, IUser user) : base (node, user)
		{ 
			Order		 = node.GetInt("order", 0);
			ForPveVersion = node.GetBool("for_pve_version", false);
		}
		#endregion
	}

	public class DailyBonusesView : ModelsViews<DailyBonusView>
	{
		#region =========== Init ====================

        public DailyBonusesView(RawNode dictionaryRawNode, IUser user) : base(dictionaryRawNode, user)
        {
        }
		#endregion
	}
}
