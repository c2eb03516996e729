/*
 * Damages every building or fence already below full health, using DamageBooster's activation. The
 * chosen cell is ignored, and the booster is available only while such a target exists.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.modelsView.pve_maps.zones;

namespace Assets.game.match3.model.boosters
{
	class DamageHurtBuildingBooster : DamageBooster
	{
		public DamageHurtBuildingBooster(Match3Map map, string id, RawNode descrNode, IUser user)
			: base(map, id, descrNode, user)
		{
		}

		protected override List<Match3Cell> GetCells(int cellId)
		{
			var result = new List<Match3Cell>();
			var buildings = Map.GetAllCells(cell => Map.IsBuilding(cell) || Map.IsCategoryOf(cell, "fence")).ToList();
			foreach (var b in buildings)
			{
				var building = b.Element as BuildingElementBase;

				// Elements that are not BuildingElementBase, or that are at MaxHp, are skipped.
				// Every cell of a hurt multi-cell building is listed, and DamageBooster hits it
				// once.
				if (building == null ||  building.Hp == building.MaxHp)
				{
                    continue;
				}
				result.Add(b);
			}
			return result;
		}

		public override bool CheckAvailable()
		{
			return GetCells(-1).Count > 0;
		}

		public override bool CheckActivate(List<int> cells)
		{
			return GetCells(-1).Count > 0;
		}

		public override List<Match3Cell> GetCellsForView(int cellId)
		{
			return AllCellsForHilight();
		}

	}
}
