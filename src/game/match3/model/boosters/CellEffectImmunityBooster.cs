/*
 * Marks the cells in a rectangle around the chosen cell as immune to effects, skipping buildings,
 * and removes the marks when the state turns off. The size comes from "width" and "height", each 3
 * by default.
 */
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.events.modelParams;

using System.Collections.Generic;

namespace Assets.game.match3.model.boosters
{
	class CellEffectImmunityBooster : StateOnCooldownBooster
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		public CellEffectImmunityBooster(Match3Map map, string id, RawNode descrNode, IUser user)
			: base(map, id, descrNode, user)
		{
			Height = descrNode.GetInt("height", 3);
			Width = descrNode.GetInt("width", 3);
		}

		/// <summary>
		/// Kept so that SetState(false) clears exactly the cells that were marked before the list
		/// is emptied.
		/// </summary>
		private List<Match3Cell> _targets = new List<Match3Cell>();

		protected override void ActivateBooster(List<int> cells)
		{
			_targets = GetCells(cells[0]);
			foreach (var target in _targets)
			{
				target.IsEffectImmunity = true;
			}

			base.ActivateBooster(cells);
		}

		protected override void SetState(bool state)
		{
			if (!state)
			{
				foreach (var target in _targets)
				{
					target.IsEffectImmunity = false;
				}
				_targets.Clear();
				Map.Event.Call(Map.Match3MapEvent.boosterUse, Map, new BoosterParams(this, ActionType.BoosterDestroy, true, -1), null);
			}
		}

		protected override List<Match3Cell> GetCells(int cellId)
		{
			var cell = Map[cellId];
			var cells = new List<Match3Cell>();

			// Even sizes shift the range by half a cell before truncation. Width 3 at row 5 spans
			// rows 4..6, and Width 4 spans (int)4.0..(int)7.0, so rows 4..7. The row range is
			// sized by Width and the column range by Height.
			float addY = 0;
			float addX = 0;
			if (Height % 2 == 0)
			{
				addY = 0.5f;
			}
			if (Width % 2 == 0)
			{
				addX = 0.5f;
			}

			for (var i = (int)(cell.Row - (Width - 1) / 2f + addX); i <= (int)(cell.Row + (Width - 1) / 2f + addX); i++)
			{
				for (var j = (int)(cell.Col - (Height - 1) / 2f + addY); j <= (int)(cell.Col + (Height - 1) / 2f + addY);
					j++)
				{
					// Indices off the board, such as -1 next to an edge, are dropped.
					if (i < Match3Map.Height && j < Match3Map.Width && i >= 0 && j >= 0)
					{
						var cl = Map[Map.KeysMassive[i, j]];
						if (!Map.IsAnyBuilding(cl))
						{
							cells.Add(cl);
						}
					}
				}
			}
			return cells;
		}
	}
}
