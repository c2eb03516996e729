/*
 * Strikes a building, then chains to neighbouring buildings, choosing each next hop at random
 * among adjacent buildings not yet hit. GetCells builds the chain once per start cell and caches
 * it, so highlighting and activation see the same random path. ActivateBooster then walks that
 * path with growing damage and a growing delay. The default target is the building nearest the
 * board centre.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements.behaviours.building;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
	public class ChainLightningBooster : DamageBooster
	{
		public int LifeCount { get; private set; }
		public int DamageModifer { get; private set; }

		public ChainLightningBooster(Match3Map map, string id, RawNode descrNode, IUser user)
			: base(map, id, descrNode, user)
		{
			DamageModifer = descrNode.GetInt("damage_modifer", 1);
			LifeCount = descrNode.GetInt("life_count", 3);
		}

		protected override void ActivateBooster(List<int> cells)
		{
			// Each hop adds DamageModifer damage and a 0.1 s delay. With damage 2 and modifier 1,
			// a four-cell chain deals 2, 3, 4, 5 at StartTime +0, +0.1, +0.2 and +0.3.
			int cachedDamage = Damage;
			float addTime = 0;

			var currentCells = GetCells(cells[0]);
			foreach (var targetCell in currentCells)
			{
				BuildingElementBase.DamageBuilding(Map, targetCell.Id, cachedDamage, targetCell.StartTime + addTime);
				targetCell.ActivateElement();
				cachedDamage += DamageModifer;
				addTime += 0.1f;
			}

			Map.GameMatch3NoStep();
		}

		private int _cachedCellId = -1;
		protected override List<Match3Cell> GetCells(int cellId)
		{
			// Reusing the cache keeps the random chain the same across calls for the same cell.
			if (_cachedCellId == cellId && CachedCells.Count > 0)
			{
				return CachedCells;
			}
			_cachedCellId = cellId;

			var startCell = Map[cellId];
			if (!Map.IsAnyBuilding(startCell))
			{
				CachedCells = new List<Match3Cell>();
				return CachedCells;
			}

			// The loop adds a cell before checking lifeCount, so up to LifeCount + 1 cells are
			// hit. With 3, that is the start plus three hops.
			int lifeCount = LifeCount;

			var result = new List<Match3Cell>();
			var ignorList = new List<int>();

			var currentCell = startCell;
			while (currentCell != null)
			{
				result.Add(currentCell);
				currentCell = lifeCount <= 0 ? null : GetTargetBuyDirection(currentCell, result, ref ignorList);
				lifeCount--;
			}

			CachedCells = result;
			return result;
		}

		private Match3Cell GetTargetBuyDirection(Match3Cell cell, List<Match3Cell> result, ref List<int> ignorList)
		{
			var freeLinks = new List<int>();
			var links = cell.Element.LinkedCells;
			// Every cell of the current element goes on the shared ignore list. The list grows
			// across hops, so earlier buildings are never picked again through their other cells.
			ignorList.AddRange(links);
			foreach (var linkedCellId in links)
			{
				var linkedCell = Map[linkedCellId];
				var crossLinks = linkedCell.GetCrossLinks();
				foreach (var crossLinkId in crossLinks)
				{
					if (crossLinkId == -1)
						continue;
					if (freeLinks.Contains(crossLinkId))
						continue;
					if (ignorList.Contains(crossLinkId))
						continue;
					if (Map.IsAnyBuilding(Map[crossLinkId]))
						freeLinks.Add(crossLinkId);
				}
			}
			if (freeLinks.Count == 0)
			{
				return null;
			}
			//оно для того чтобы два раза не выбирало один и тот же кандидат
			var targets = new List<Match3Cell>();
			// Candidates are reduced to their element's own cell, so a multi-cell building counts
			// once and cells already in the chain are skipped.
			foreach (var crossLinkId in freeLinks)
			{
				var crossCell = Map[crossLinkId];
				if (targets.Contains(crossCell.Element.Cell))
					continue;
				if (result.Contains(crossCell.Element.Cell))
					continue;
				targets.Add(crossCell.Element.Cell);
			}
			// The map's FrameworkRandom makes the choice. An empty candidate list ends the chain.
			return targets.Count == 0 ? null : targets[Map.FrameworkRandom.FromRange(targets.Count)];
		}

		public override bool CheckActivate(List<int> cells)
		{
			return cells.Count > 0 && Map.IsAnyBuilding(Map[cells[0]]);
		}

		public override List<int> GetTargetCells()
		{
			var cells = Map.GetAllCells(Map.IsAnyBuilding).ToList();
			int targetCellId = -1;
			float minDistance = 9999;
			Vector2 actualPosition = new Vector2(Match3Map.Width / 2f, Match3Map.Height / 2f);
			foreach (var cell in cells)
			{
				var c1 = new Vector2(cell.Col, cell.Row);
				float distance = (actualPosition - c1).magnitude;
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

		public override List<Match3Cell> GetCellsForHilight(int cellId)
		{
			var cells = new List<Match3Cell>();
			cells.Add(Map[cellId]);
			return cells;
		}

		public override List<Match3Cell> GetTargetCellsForHilight(List<int> cells = null)
		{
			return Map.GetAllCells(cell => Map.IsAnyBuilding(cell)).ToList();
		}


	}
}
