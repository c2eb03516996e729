/*
 * Silences every defence building that has no effect yet, applying the "silence" effect from
 * repository node "effects/silence" and marking this booster as its creator. The chosen cell is
 * ignored, and the booster is available only while at least one such building exists.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.boosters
{
	class BuildingSilenceBooster : BoosterMatch3
	{
		public BuildingSilenceBooster(Match3Map map, string id, RawNode descrNode, IUser user)
			: base(map, id, descrNode, user)
		{
		}

		protected override void ActivateBooster(List<int> cells)
		{
			foreach (var cell in GetCells(cells[0]))
			{
				cell.Element.SetEffect("silence", Map.Match3Repository.GetNode("effects/silence"), null, true);
				cell.Element.CurrentEffect.CreaterBooster = this;
			}
			Map.GameMatch3NoStep();
		}

		protected override List<Match3Cell> GetCells(int cellId)
		{
			var buildings = Map.GetAllCells(Map.IsDefenceBuilding).ToList();
			var cells = new List<Match3Cell>();
			foreach (var building in buildings)
			{
				if (building.Element.CurrentEffect == null)
				{
					cells.Add(building);
				}
			}
			return cells;
		}

		public override bool CheckAvailable()
		{
			// GetCells ignores its argument, so any id, here -1, gives the same list.
			return GetCells(-1).Count > 0;
		}

		public override bool CheckActivate(List<int> cells)
		{
			return GetCells(-1).Count > 0;
		}

		public override List<Match3Cell> GetCellsForHilight(int cellId)
		{
			return AllCellsForHilight();
		}
	}
}
