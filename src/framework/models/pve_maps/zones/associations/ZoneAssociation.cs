/*
 * Quest association bound to the zone that its "path" node resolves to. On Attach it completes at
 * once if Check passes. Otherwise it listens for battle completions in that zone and rechecks
 * after each one. Detach removes the same handler.
 */
using assets.framework.core.repositories;
using assets.framework.models.paths;
using Assets.framework.models.quests.triggers.associations;
using assets.framework.models.randoms;
using assets.framework.models.users;
using assets.framework.core.models;
using assets.framework.core.events;
using Assets.framework.models.pve_maps.zones.battles;

namespace Assets.framework.models.pve_maps.zones.associations
{
	public class ZoneAssociation : NumberedAssociation
	{
		private readonly Zone _zone;

		public ZoneAssociation(RawNode descrNode, AssociationEvent associationEvent, IUser user)
			: base(descrNode, associationEvent, user)
		{
			var path = Path.Create(user, descrNode.GetNode("path"), user.GetChild("randoms") as Randoms);
			_zone = path.PathResult.GetResult<Zone>();
		}

		public override void Attach()
		{
			if (Check())
			{
				Complete();
			}
			else
			{
				_zone.Event.Attach(_zone.ZoneEvent.BattleEvent.Completed, OnBattleComplete, "*ZoneAssociation -> Attach");
			}
		}

		public override void Detach()
		{
			_zone.Event.Detach(_zone.ZoneEvent.BattleEvent.Completed, OnBattleComplete);
		}

		private void OnBattleComplete(CoreParams cp, IModelParams param)
		{
			if (Check())
			{
				Complete();
			}
		}

		/// <summary>
		/// Walks the battles in id order and keeps id+1 of the last battle with a positive score.
		/// Example: scores 5, 0, 3 for ids 0, 1, 2 give 3, and no scored battles give 0.
		/// </summary>
		public override int CurrentValue()
		{
			int result = 0;
			var battles = _zone.SortingBattles();
			foreach (var battle in battles)
			{
				int id;
				if (battle.Score > 0 && int.TryParse(battle.Id, out id))
				result = id + 1;
			}
			return result;
		}
	}
}
