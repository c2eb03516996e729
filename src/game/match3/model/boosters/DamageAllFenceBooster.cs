/*
 * Damages every cell in the "fence" category through DamageBooster's activation, whichever cell
 * was chosen. It can be used only while a fence exists, and the highlight covers every non-empty
 * cell.
 */
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3;
using Assets.game.match3.model.boosters;
using Assets.game.modelsView.pve_maps.zones;
using UnityEngine;
using Assets.game.match3.model.elements.behaviours.building;
using System.Collections.Generic;

namespace Assets.game.match3.model.boosters
{
	class DamageAllFenceBooster : DamageBooster
	{
		public DamageAllFenceBooster(Match3Map map, string id, RawNode descrNode, IUser user)
			: base(map, id, descrNode, user)
		{
		}

		protected override List<Match3Cell> GetCells(int cellId)
		{
			// cellId is ignored, so CheckAvailable can pass -1.
			return Map.GetAllCells(cell => Map.IsCategoryOf(cell, "fence")).ToList();
		}

		public override bool CheckAvailable()
		{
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
