/*
 * Shared damage step for boosters. Each target from GetCells takes Damage, read from "damage" with
 * 1 as default, and is then activated, left in place or cleared; finally the game advances without
 * a step. Subclasses mostly just choose the targets.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;

using System.Collections.Generic;

namespace Assets.game.match3.model.boosters
{
	public abstract class DamageBooster : BoosterMatch3
	{
		public int Damage { get; protected set; }

		protected DamageBooster(Match3Map map, string id, RawNode descrNode, IUser user)
			: base(map, id, descrNode, user)
		{
			Damage = descrNode.GetInt("damage", 1);
		}

		protected override void ActivateBooster(List<int> cells)
		{
			var linkedCells = new List<Match3Cell>();
			
			foreach (var cell in GetCells(cells[0]))
			{
				if (cell.IsEmpty)
				{
					cell.ActivateTrigger();
				}
				else
				{
					// Deduplicates by the element's own cell, so a multi-cell element is hit once.
					if (linkedCells.Contains(cell.Element.Cell))
						continue;
					linkedCells.Add(cell.Element.Cell);
					BuildingElementBase.DamageBuilding(Map, cell.Id, Damage, cell.StartTime);

					// Indestructible elements and buildings stay and are activated; other elements
					// are scored and cleared.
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
			Map.GameMatch3NoStep();
		}

		public override bool CheckActivate(List<int> cells)
		{
			return cells.Count > 0 && GetCells(cells[0]).Count > 0;
		}
	}
}
