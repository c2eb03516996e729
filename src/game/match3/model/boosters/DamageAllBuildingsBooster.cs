/*
 * Deals Damage to every building on the board, whichever cell was chosen. Its damage loop follows
 * DamageBooster's, but it first raises a boosterUse event with BoosterCreate and staggers each hit
 * by row. Activate writes no game-log entry for this type.
 */
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.boosters;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.modelsView.pve_maps.zones;
using System.Collections.Generic;
using Assets.game.match3.model.events.modelParams;

namespace Assets.game.match3.model.boosters
{
	class DamageAllBuildingsBooster : DamageBooster
	{
		public DamageAllBuildingsBooster(Match3Map map, string id, RawNode descrNode, IUser user)
			: base(map, id, descrNode, user)
		{
		}

		protected override List<Match3Cell> GetCells(int cellId)
		{
			return Map.GetAllCells(Map.IsAnyBuilding).ToList();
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

		protected override void ActivateBooster(List<int> cells)
		{
			Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterCreate, true, 0), null);

			var linkedCells = new List<Match3Cell>();

			foreach (var cell in GetCells(cells[0]))
			{
				if (cell.IsEmpty)
				{
					cell.ActivateTrigger();
				}
				else
				{
					// Each element is damaged once, however many of its cells are listed.
					if (linkedCells.Contains(cell.Element.Cell))
						continue;
					linkedCells.Add(cell.Element.Cell);
					// The delay grows by 0.3 s per row, so row 0 is hit at once and row 4 after
					// 1.2 s.
					BuildingElementBase.DamageBuilding(Map, cell.Id, Damage, 0.3f * cell.Row);

					if (!cell.IsDestroyable())
					{
						cell.ActivateElement();
						continue;
					}

					if (Map.IsAnyBuilding(cell))
					{
						cell.ActivateElement();
					}
					else
					{
						Map.SetElementScore(cell.Element.Id, cell.Element, ActionType.Destroy);
						cell.ClearElement(null, true);
					}
				}
			}
		}
	}
}
