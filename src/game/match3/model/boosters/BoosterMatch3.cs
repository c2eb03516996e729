/*
 * Base for match-3 boosters: Activate runs the shared sequence (game log entry, CheckActivate,
 * then either ActivateBooster or an end-of-turn event, then the "boosters" complexity with
 * HinderSteps), and subclasses override the virtual hooks to choose target cells and apply
 * effects. CachedCells lets a subclass keep a computed target set between highlighting and
 * activation. GetCells returns that cache when it is not empty, and Activate clears it after a
 * successful use. GetTargetCells picks one default target near the board centre.
 */
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using assets.framework.models.users;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.events.modelParams;
using Assets.game.modelsView.pve_maps.zones.battles.complexity;
using UnityEngine;

namespace Assets.game.match3.model.boosters
{
	public abstract class BoosterMatch3
	{
		protected BoosterMatch3(Match3Map map, string id, RawNode descrNode, IUser user)
		{
			Id = id;
			Map = map;
			User = (Player) user;
			// Hindrance steps come from "h_steps" and default to 0. Every Activate passes them to
			// SetComplexityOnSteps.
			HinderSteps = descrNode.GetInt("h_steps", 0);

			IgnoreSpecialCycle = false;
		}

		internal string Id { get; private set; }
		internal Player User { get; private set; }
		internal Match3Map Map { get; private set; }

		protected int HinderSteps { get; set; }

		internal int Count { get; set; }

		public bool IsUsed { get; protected set; }
		public bool IgnoreSpecialCycle { get; protected set; }

		protected bool IsInited;
		protected List<Match3Cell> CachedCells = new List<Match3Cell>();

		public void Activate(List<int> cells)
		{
			// These three booster types write no game-log action here.
			if (!(this is BoardingGameBooster) && !(this is DomeBooster) && !(this is DamageAllBuildingsBooster))
			{
				Map.AddActionInGameLog(Id, cells.ToArray());
			}

			if (CheckActivate(cells))
			{
				ActivateBooster(cells);
				CachedCells.Clear();
			}
			else
			{
				// A failed check applies nothing but still ends the turn through the endTurn
				// event.
				Map.Event.Call(Map.Match3MapEvent.endTurn, Map, null, Map.User);
			}

			// This runs whether or not the booster fired, so rejected activations also apply the
			// complexity.
			var complexity = Map.StateManager.Views.BattleComplexitiesView["boosters"];
			Map.SetComplexityOnSteps(complexity, HinderSteps);
		}

		protected virtual List<Match3Cell> GetCells(int cellId)
		{
			// A non-empty cache wins over cellId, so leftover cells would be used instead of the
			// given cell. ClearCachedCells or a successful Activate resets it.
			if (CachedCells.Count > 0)
			{
				return CachedCells;
			}
			if (Map != null)
			{
				var result = new List<Match3Cell> {Map[cellId]};
				return result;
			}
			return new List<Match3Cell>();
		}

		public virtual List<Match3Cell> GetCellsForView(int cellId)
		{
			var result = new List<Match3Cell>();
			foreach (var cell in GetCells(cellId))
			{
				if (!Map.IsCategoryOf(cell, "empty"))
				{
					result.Add(cell);
				}
			}
			return result;
		}

		public virtual List<Match3Cell> GetCellsForHilight(int cellId)
		{
			return GetCellsForView(cellId);
		}

		public virtual List<Match3Cell> GetTargetCellsForHilight(List<int> cells = null)
		{
			return new List<Match3Cell>();
		}

		public List<Match3Cell> AllCellsForHilight()
		{
			return Map.GetAllCells(cell => !Map.IsCategoryOf(cell, "empty")).ToList();
		}

		public void ClearCachedCells()
		{
			CachedCells.Clear();
		}

		protected virtual void ActivateBooster(List<int> cells)
		{
		}

		public virtual bool CheckAvailable()
		{
			return true;
		}

		public virtual bool CheckActivate(List<int> cells)
		{
			return true;
		}

		public virtual void ProcessStep()
		{
		}

		public virtual void ProcessIteration()
		{
		}

		public virtual bool ProcessAllStep()
		{
			return false;
		}

		public virtual int GetArrowTargetCell(int cellId)
		{
			return cellId;
		}

		public virtual string GetColorBackground(int cellId)
		{
			return string.Empty;
		}

		public virtual List<int> GetTargetCells()
		{
			var cells = new List<Match3Cell>();
			var _cells = Map.GetAllCells();
			foreach (var _cell in _cells)
			{
				cells.Add(_cell);
			}
			// Picks the cell nearest the board centre, measured on (Col, Row). On an 8x8 board the
			// centre is (4, 4), so the cell at column 4, row 4 scores 0. Strict < keeps the first
			// cell found on ties, and an empty board returns an empty list.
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
