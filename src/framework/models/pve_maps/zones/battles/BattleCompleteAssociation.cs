/*
 * Quest association bound to one battle that its "path" node resolves to. It completes as soon as
 * that battle has a positive score, either right away on Attach or on a later Completed event.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.models.randoms;
using assets.framework.models.users;
using assets.framework.core.models;
using assets.framework.core.events;

namespace Assets.framework.models.pve_maps.zones.battles
{
	public class BattleCompleteAssociation : Association
	{
		private readonly PveBattle _pveBattle;

		public BattleCompleteAssociation(RawNode descrNode, AssociationEvent associationEvent, IUser user)
			: base(descrNode, associationEvent, user)
		{
			var path = Path.Create(user, descrNode.GetNode("path"), user.GetChild("randoms") as Randoms);
			_pveBattle = path.PathResult.GetResult<PveBattle>();
		}

		public override void Attach()
		{
			if (Check())
			{
				Complete();
			}
			else
			{
				// This handler completes on a completion event once the battle has a score above zero.
				_pveBattle.Event.Attach(_pveBattle.BattleEvent.Completed, OnBattleCompleted, "*BattleCompleteAssociation -> Attach");
			}
		}

		public override void Detach()
		{
			// Detaching needs the same handler method that Attach registered.
			_pveBattle.Event.Detach(_pveBattle.BattleEvent.Completed, OnBattleCompleted);
		}

		private void OnBattleCompleted(CoreParams cp, IModelParams param)
		{
			if (CurrentValue() > 0)
			{
				Complete();
			}
		}

		/// <summary>
		/// Gives 1 once the battle has any positive best score, and 0 otherwise.
		/// </summary>
		public override int CurrentValue()
		{
			return _pveBattle.Score > 0 ? 1 : 0;
		}
	}
}
