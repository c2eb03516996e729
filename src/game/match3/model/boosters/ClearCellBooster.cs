/*
 * Clears the element at the chosen cell, or at every cached cell, if it allows the Clear action,
 * and activates it otherwise. Empty cells get their trigger activated instead. Activation is
 * refused unless every target cell holds a clearable element, and the default target is the
 * clearable element nearest the board centre.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.events.modelParams;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
	class ClearCellBooster : BoosterMatch3
	{
		public ClearCellBooster(Match3Map map, string id, RawNode descrNode, IUser user)
			: base(map, id, descrNode, user)
		{
		}

		protected override void ActivateBooster(List<int> cells)
		{
			if (cells.Count == 0)
				return;

			foreach (var cell in GetCells(cells[0]))
			{
				if (Map.NotEmpty(cell))
				{
					var ele = cell.Element;
					var linkedCells = ele.LinkedCells;
					var currentId = ele.Cell.Id;
					if (ele.CanAction(ActionType.Clear))
					{
						ele.DestroyDuration = 0.6f;
						Map.SetElementScore(ele.Id, ele, ActionType.Destroy);
						// Defence buildings call IncTask twice, other elements once.
						Map.MapEvents.IncTask(ele);
						if (Map.IsDefenceBuilding(cell))
						{
							Map.MapEvents.IncTask(ele);
						}
						// All cells of a multi-cell element start clearing at the latest StartTime
						// among them, so 0.2 and 0.5 both become 0.5. The flag passed to each
						// clear is true only for the element's own cell.
						float startTime = 0;
						foreach (var cellId in linkedCells)
						{
							if (startTime < Map[cellId].StartTime)
							{
								startTime = Map[cellId].StartTime;
							}
						}
						foreach (var cellId in linkedCells)
						{
							Map[cellId].StartTime = startTime;
							Map[cellId].ClearElement(linkedCells, cellId == currentId);
							Map[cellId].ClearTaskElement(linkedCells, cellId == currentId);
						}
					}
					else
					{
						// Elements that refuse Clear are activated instead of removed.
						cell.ActivateElement();
					}
				}
				else
				{
					cell.ActivateTrigger();
				}
			}
			Map.GameMatch3NoStep();
		}

		public override List<int> GetTargetCells()
		{
			var cells = new List<Match3Cell>();
			var _cells = Map.GetAllCells(Map.NotEmpty);
			foreach (var _cell in _cells)
			{
				if (_cell.Element.CanAction(ActionType.Clear))
				{
					cells.Add(_cell);
				}
			}
			int targetCellId = -1;
			float minDistance = 9999;
			Vector2 currentPosition = new Vector2(Match3Map.Width / 2f, Match3Map.Height / 2f);
			foreach (var cell in cells)
			{
				var c1 = new Vector2(cell.Col, cell.Row);
				float distance = (currentPosition - c1).magnitude;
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

		public override bool CheckActivate(List<int> cells)
		{
			if (cells.Count == 0) 
				return false;
			foreach (var cell in cells)
			{
				foreach (var targetCell in GetCells(cell))
				{
					// A single empty or non-clearable target rejects the whole activation.
					if (!Map.NotEmpty(targetCell) || !targetCell.Element.CanAction(ActionType.Clear)) return false;
				}
			}

			return true;
		}

	}
}
