/*
 * In a rectangle around the chosen cell, removes debuff effects and destroys "m_crater" elements,
 * then advances the game without a step. Width and Height come from the base class, and unlike the
 * immunity area, buildings stay in the area. The default target is the cell nearest the board
 * centre among all cells.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.elements.effects;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
	class ClearEffectBooster : AreaDamageBooster
	{
		protected string EffectType;

		public ClearEffectBooster(Match3Map map, string id, RawNode descrNode, IUser user)
			: base(map, id, descrNode, user)
		{
		}

		protected override void ActivateBooster(List<int> cells)
		{
			foreach (var cell in GetCells(cells[0]))
			{
				// Only effects in the "debuff" category are removed; other effects stay.
				if (Map.IsHasEffect(cell) && cell.Element.CurrentEffect.Category == "debuff")
				{
					cell.Element.SetEffect(null);
				}
				if (Map.IsTypeOf(cell, "m_crater"))
				{
					// The Destroy event is raised on the element's own category before its cell is
					// cleared.
					cell.Element.Event.Call(cell.Element.CurrentCategory, cell.Element, new ElementTargetParams(cell.Element, ActionType.Destroy, ActionType.Destroy), null);
					cell.Element.Cell.ClearElement(null, true);
				}
			}
			Map.GameMatch3NoStep();
		}

		protected override List<Match3Cell> GetCells(int cellId)
		{
			var cell = Map[cellId];
			var cells = new List<Match3Cell>();

			float addY = 0;
			float addX = 0;
			if (Height % 2 == 0)
				addY = 0.5f;
			if (Width % 2 == 0)
				addX = 0.5f;

			// Even sizes shift by half a cell before truncation. Height 2 at column 3 spans
			// columns (int)3.0..(int)4.0, that is 3..4. Cells off the board are skipped.
			for (var i = (int)(cell.Row - (Width - 1) / 2f + addX); i <= (int)(cell.Row + (Width - 1) / 2f + addX); i++)
			{
				for (var j = (int)(cell.Col - (Height - 1) / 2f + addY); j <= (int)(cell.Col + (Height - 1) / 2f + addY); j++)
				{
					if (i < Match3Map.Height && j < Match3Map.Width && i >= 0 && j >= 0)
					{
						cells.Add(Map[Map.KeysMassive[i, j]]);
					}
				}
			}
			return cells;
		}

		public override List<int> GetTargetCells()
		{
			var cells = new List<Match3Cell>();
			var _cells = Map.GetAllCells();
			foreach (var _cell in _cells)
			{
				cells.Add(_cell);
			}
			int targetCellId = -1;
			float minDistance = 9999;
			Vector2 c0 = new Vector2(Match3Map.Width / 2f, Match3Map.Height / 2f);
			foreach (var cell in cells)
			{
				var c1 = new Vector2(cell.Col, cell.Row);
				float distance = (c0 - c1).magnitude;
				if (distance < minDistance)
				{
					minDistance = distance;
					targetCellId = cell.Id;
				}
			}

			if (targetCellId != -1)
			{
				var targetCells = new List<int>();
				targetCells.Add(targetCellId);
				return targetCells;
			}
			return new List<int>();
		}
	}
}
