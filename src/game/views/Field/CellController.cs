/*
 * Drives the per-cell visual overlays on the match-3 field: zone highlighters with edge arrows,
 * floating damage, critical-hit and score effects, and selection and drag effects. In PvP battles
 * outside the tutorial it also drives a road layer between buildings. Init must run first: it
 * builds a hidden highlighter for each of the 72 cells and, when roads apply, creates the road
 * tiles, hooks the map's startTurn event and calls UpdateRoad; it then starts the arrow coroutine
 * on the FieldView. UpdateRoad labels cells with a layered breadth-first fill from main buildings,
 * then traces from each other building back to a main one and joins consecutive path cells.
 * Destroy stops the coroutine and detaches the handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using assets.framework.core.events;
using assets.framework.models.time;
using Assets.framework.models.buildings;
using Assets.framework.models.map;
using Assets.game.match3.model;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.map;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom;
using Assets.game.views.Field.AnimationViews.ElementsAnimation;
using UnityEngine;

namespace Assets.game.views.Field
{
	public class CellController
	{
		/// <summary>
		/// Init and UpdateRoad create and index exactly this many cells, ids 0 to 71.
		/// </summary>
		private const int CellCount = 72;

		public UiHUDText ScoreText;
		public Match3Cell Model;
		public float BlinkAmount;

		private StateManager _stateManager;
		private Match3Map _map;
		private GameObject _highlighterPrefab;
		private FieldView _fieldView;
		private GameObject _parent;
		/// <summary>
		/// Per-cell road distance: -5 means not reached yet, -1 marks a main building cell where
		/// the fill starts, and 0 upwards is the layer at which the fill reached the cell.
		/// </summary>
		private Dictionary<int, int> _mapPath;
		/// <summary>
		/// Layer number that the next SetColorPath call assigns; UpdateRoad resets it to 0.
		/// </summary>
		private int maxPath;
		/// <summary>
		/// Makes OnStartTurn act only on the first startTurn event.
		/// </summary>
		private bool _start;
		/// <summary>
		/// Set by SetHighlighted and cleared by the UpdateArrows coroutine, so several highlight
		/// calls within one frame lead to a single arrow pass.
		/// </summary>
		private bool _updateArrows;
		private Coroutine _updateCoroutine;
		private AnimationView _cellSelect;

		private Dictionary<int, ZoneHighlighterController> _highlighters = new Dictionary<int, ZoneHighlighterController>();
		/// <summary>
		/// For each cell, the time at which its most recent score text is scheduled to appear;
		/// ShowScore uses it to space texts apart.
		/// </summary>
		private Dictionary<int, double> _lastTimeAction = new Dictionary<int, double>();
		/// <summary>
		/// Damage view currently playing for each cell; DamageView_OnFinished removes the entry.
		/// </summary>
		private Dictionary<int, GetDamageAnimationView> _damageViews = new Dictionary<int, GetDamageAnimationView>();
		private Dictionary<int, AnimationView> _critViews = new Dictionary<int, AnimationView>();
		private Dictionary<int, UiBuilderRoadView> _roads = new Dictionary<int, UiBuilderRoadView>();
		private Dictionary<int, bool> _roadsActive = new Dictionary<int, bool>();

		public bool IsActive { get; private set; }

		public void Init(StateManager stateManager, FieldView fieldView)
		{
			_stateManager = stateManager;
			_fieldView = fieldView;
			_map = _fieldView.Model;

			ScoreText = new UiHUDText(stateManager, fieldView.HUDPlacer);
			ScoreText.SetSpeed(1.6f);
			ScoreText.ChangeEffectColor(true);

			_highlighterPrefab = _stateManager.Display.LoadPrefab("zone_highlighter", false, null);
			_parent = NGUITools.AddChild(_fieldView.ElementsRoot);
			_parent.name = "HighlightPlace";

			// Every cell gets a hidden highlighter up front, so later lookups by cell id find one.
			for (int cellId = 0; cellId < CellCount; cellId++)
			{
				ZoneHighlighterController highlighter = NGUITools.AddChild(_parent, _highlighterPrefab).GetComponent<ZoneHighlighterController>();
				highlighter.transform.localPosition = ElementView.TransformIndexToPosition(cellId);
				highlighter.HideImmediately();
				_highlighters[cellId] = highlighter;
			}

			// Road tiles exist only in PvP battles outside the tutorial; UpdateRoad and
			// OnStartTurn work on these tiles.
			if (_map.BattleType == GameTypes.PvpBattle && !stateManager.TutorialDirector.IsEnabled)
			{
				for (int cellId = 0; cellId < CellCount; cellId++)
				{
					UiBuilderRoadView road = _stateManager.Display.AddChild(_parent, "road_tile", false, false, null).GetComponent<UiBuilderRoadView>();
					road.transform.localPosition = ElementView.TransformIndexToPosition(cellId);
					road.Init(_stateManager, cellId, Match3Map.Width);
					_roads[cellId] = road;
				}

				_map.Event.Attach(_map.Match3MapEvent.startTurn, new Action<CoreParams, IModelParams>(OnStartTurn), "*CellController -> Init");
				UpdateRoad();
			}

			// CellController is a plain class, so the arrow loop runs as a coroutine owned by the
			// FieldView.
			_updateCoroutine = _fieldView.StartCoroutine(UpdateArrows());
		}

		/// <summary>
		/// On the first startTurn only, clears the building flag and hides every road tile; later
		/// turns leave the roads unchanged.
		/// </summary>
		private void OnStartTurn(CoreParams arg1, IModelParams arg2)
		{
			if (_start)
			{
				return;
			}

			_start = true;
			foreach (KeyValuePair<int, UiBuilderRoadView> pair in _roads)
			{
				UiBuilderRoadView road = pair.Value;
				road.IsBuilding = false;
				road.SetRoadActive(false, true);
			}
		}

		/// <summary>
		/// Rebuilds the road layer from the current PvP builder map. It indexes _roads for every
		/// cell, so it needs the tiles created in the PvP branch of Init.
		/// </summary>
		public void UpdateRoad()
		{
			_mapPath = new Dictionary<int, int>();
			for (int cellId = 0; cellId < CellCount; cellId++)
			{
				_mapPath[cellId] = -5;
				_roadsActive[cellId] = false;
				_roads[cellId].IsBuilding = false;
				_roads[cellId].IsBuildingEmptyBackground = false;
			}

			List<int> startCells = new List<int>();
			List<int> endCells = new List<int>();

			BuilderMap builderMap = _stateManager.Player.CurrentPvP.BuilderMap;
			BuilderMapView builderMapView = _stateManager.Views.BuilderMapsView["0"];

			foreach (KeyValuePair<string, BuildingTemplate> templatePair in builderMap.Buildings)
			{
				BuildingView buildingView = builderMapView.BuildingsView[templatePair.Value.Id];
				BuildingTemplate template = templatePair.Value;

				foreach (KeyValuePair<string, object> item in template.GetCollection())
				{
					Building building = (Building)item.Value;
					for (int i = 0; i < building.Cells.Count; i++)
					{
						int cellId = building.Cells[i];
						// RoadExcludeCells holds positions within the building's own cell list
						// (i), not field cell ids.
						if (buildingView.RoadExcludeCells != null && buildingView.RoadExcludeCells.Contains(i))
						{
							_roads[cellId].IsBuildingEmptyBackground = true;
						}

						_roads[cellId].IsBuilding = true;

						// Every cell of a main building seeds the fill; for other buildings, only
						// the first listed cell becomes a path end.
						if (buildingView.MainInRoad)
						{
							_mapPath[cellId] = -1;
							startCells.Add(cellId);
						}
						else if (buildingView.OtherInRoad)
						{
							if (i == 0)
							{
								endCells.Add(cellId);
							}
						}
					}
				}
			}

			// Layered breadth-first fill: each SetColorPath call labels the unreached neighbours
			// of the current layer and returns them, until a layer adds nothing.
			maxPath = 0;
			while (startCells.Count > 0)
			{
				startCells = SetColorPath(startCells);
			}

			Dictionary<int, List<int>> linkedCells = new Dictionary<int, List<int>>();
			// Each end traces back to a start, and neighbouring cells on a path record each other,
			// so tiles join only where a path actually runs.
			foreach (int endCell in endCells)
			{
				List<int> path = FindPath(endCell);
				int count = path.Count;
				for (int i = 0; i < count; i++)
				{
					int cellId = path[i];
					if (!linkedCells.ContainsKey(cellId))
					{
						linkedCells[cellId] = new List<int>();
					}
					if (i + 1 < count)
					{
						linkedCells[cellId].Add(path[i + 1]);
					}
					if (i - 1 >= 0)
					{
						linkedCells[cellId].Add(path[i - 1]);
					}
					_roadsActive[cellId] = true;
				}
			}

			for (int cellId = 0; cellId < CellCount; cellId++)
			{
				UiBuilderRoadView road = _roads[cellId];
				road.SetRoadActive(_roadsActive[cellId], false);

				int col = GetCol(cellId);
				int row = GetRow(cellId);

				Dictionary<LinkDirection, int> neighbours = new Dictionary<LinkDirection, int>();
				neighbours[LinkDirection.Up] = GetCell(col, row + 1);
				neighbours[LinkDirection.Down] = GetCell(col, row - 1);
				neighbours[LinkDirection.Left] = GetCell(col - 1, row);
				neighbours[LinkDirection.Right] = GetCell(col + 1, row);

				List<LinkDirection> directions = new List<LinkDirection>();
				// Connects only to neighbours that are active and linked along a path, so two
				// active tiles side by side on different paths show no join.
				List<int> links = linkedCells.ContainsKey(cellId) ? linkedCells[cellId] : new List<int>();

				foreach (KeyValuePair<LinkDirection, int> neighbour in neighbours)
				{
					if (neighbour.Value != -1 && _roadsActive[neighbour.Value] && links.Contains(neighbour.Value))
					{
						directions.Add(neighbour.Key);
					}
				}

				road.UpdateView(directions);
			}
		}

		/// <summary>
		/// Cells are numbered row by row: index = col + row * Match3Map.Width.
		/// </summary>
		public int GetCol(int index)
		{
			return index % Match3Map.Width;
		}

		public int GetRow(int index)
		{
			return index / Match3Map.Width;
		}

		/// <summary>
		/// Walks downhill from an end cell: from step s it moves to the first neighbour whose
		/// distance is s - 1, and it stops at a start cell (-1), since no neighbour holds -2.
		/// Example: an end with distance 2 yields [end, cell at 1, cell at 0, start at -1]. An end
		/// the fill never reached keeps -5, so the loop does not run and the path is that cell
		/// alone.
		/// </summary>
		private List<int> FindPath(int idCell)
		{
			int step = _mapPath[idCell];
			List<int> path = new List<int>();
			path.Add(idCell);

			bool found = true;
			while (step >= -1 && found)
			{
				found = false;
				int col = GetCol(idCell);
				int row = GetRow(idCell);

				Dictionary<LinkDirection, int> neighbours = new Dictionary<LinkDirection, int>();
				neighbours[LinkDirection.Left] = GetCell(col - 1, row);
				neighbours[LinkDirection.Right] = GetCell(col + 1, row);
				neighbours[LinkDirection.Up] = GetCell(col, row + 1);
				neighbours[LinkDirection.Down] = GetCell(col, row - 1);

				foreach (KeyValuePair<LinkDirection, int> neighbour in neighbours)
				{
					if (neighbour.Value != -1 && _mapPath[neighbour.Value] == step - 1)
					{
						step--;
						idCell = neighbour.Value;
						path.Add(neighbour.Value);
						found = true;
						break;
					}
				}
			}

			return path;
		}

		/// <summary>
		/// Labels each unreached (-5) grid neighbour of the given cells with maxPath and returns
		/// those cells as the next layer. On the first layer (maxPath 0) only left and right
		/// neighbours are taken; later layers spread in all four directions. Start cells hold -1
		/// and are never relabelled.
		/// </summary>
		private List<int> SetColorPath(List<int> newCells)
		{
			List<int> nextCells = new List<int>();

			foreach (int cellId in newCells)
			{
				int col = GetCol(cellId);
				int row = GetRow(cellId);

				Dictionary<LinkDirection, int> neighbours = new Dictionary<LinkDirection, int>();
				if (maxPath > 0)
				{
					neighbours[LinkDirection.Up] = GetCell(col, row + 1);
					neighbours[LinkDirection.Down] = GetCell(col, row - 1);
				}
				neighbours[LinkDirection.Left] = GetCell(col - 1, row);
				neighbours[LinkDirection.Right] = GetCell(col + 1, row);

				foreach (KeyValuePair<LinkDirection, int> neighbour in neighbours)
				{
					if (neighbour.Value != -1 && _mapPath[neighbour.Value] == -5)
					{
						_mapPath[neighbour.Value] = maxPath;
						nextCells.Add(neighbour.Value);
					}
				}
			}

			maxPath++;
			return nextCells;
		}

		/// <summary>
		/// Returns -1 for coordinates off the grid, so col + 1 at the last column does not wrap
		/// into the next row; callers treat -1 as no neighbour.
		/// </summary>
		public int GetCell(int col, int row)
		{
			if (col < 0 || col >= Match3Map.Width || row < 0 || row >= Match3Map.Height)
			{
				return -1;
			}

			return col + row * Match3Map.Width;
		}

		/// <summary>
		/// Shows or hides one cell's highlighter with the given colour, either instantly or over
		/// 0.5. Showing with arrows defers arrow updates to the coroutine, while showing without
		/// arrows turns this cell's arrows off. Hiding a cell that has no highlighter does nothing.
		/// </summary>
		public void SetHighlighted(int cellId, bool isHighlighted, Color colorBooster, bool Immediately, bool showArrows)
		{
			if (isHighlighted)
			{
				// Init already made one for ids 0 to 71, so this branch only adds highlighters for
				// other ids.
				if (!_highlighters.ContainsKey(cellId))
				{
					_highlighters[cellId] = NGUITools.AddChild(_parent, _highlighterPrefab).GetComponent<ZoneHighlighterController>();
					_highlighters[cellId].transform.localPosition = ElementView.TransformIndexToPosition(cellId);
				}

				_highlighters[cellId].SetColor(colorBooster, false);

				if (Immediately)
				{
					_highlighters[cellId].ShowImmediately();
				}
				else
				{
					_highlighters[cellId].Show(0.5f);
				}

				if (showArrows)
				{
					_updateArrows = true;
				}
				else
				{
					_highlighters[cellId].TurnOffArrows();
				}
			}
			else if (_highlighters.ContainsKey(cellId))
			{
				if (Immediately)
				{
					_highlighters[cellId].HideImmediately();
				}
				else
				{
					_highlighters[cellId].Hide(0.5f);
				}
			}
		}

		/// <summary>
		/// Checks at the end of every frame whether arrows need recomputing. For each shown
		/// highlighter, an arrow is on only where the neighbour in that FieldLinks slot exists and
		/// is not highlighted, so the arrows outline the edge of the highlighted zone.
		/// </summary>
		private IEnumerator UpdateArrows()
		{
			while (true)
			{
				if (_updateArrows)
				{
					_updateArrows = false;

					foreach (KeyValuePair<string, IEventSource> kv in _fieldView.Model)
					{
						Match3Cell cell = kv.Value as Match3Cell;
						ZoneHighlighterController highlighter = _highlighters[cell.Id];
						if (!highlighter.IsShow)
						{
							continue;
						}

						int id = cell.FieldLinks[1];
						if (highlighter.TopArrow != null)
						{
							highlighter.TopArrow.SetActive(CheckHighlighter(id));
						}

						id = cell.FieldLinks[6];
						if (highlighter.BottomArrow != null)
						{
							highlighter.BottomArrow.SetActive(CheckHighlighter(id));
						}

						id = cell.FieldLinks[3];
						if (highlighter.LeftArrow != null)
						{
							highlighter.LeftArrow.SetActive(CheckHighlighter(id));
						}

						id = cell.FieldLinks[4];
						if (highlighter.RightArrow != null)
						{
							highlighter.RightArrow.SetActive(CheckHighlighter(id));
						}
					}
				}

				yield return new WaitForEndOfFrame();
			}
		}

		private bool CheckHighlighter(int id)
		{
			// A FieldLinks value of -1 means there is no neighbour, so no arrow appears at the
			// field edge.
			return id != -1 && !_highlighters[id].IsShow;
		}

		/// <summary>
		/// Keeps one damage number per cell: while one is still playing, new damage updates it
		/// instead of spawning another. Shift is scaled by 140; for example, shift {0.5, -1} gives
		/// an offset of (70, -140).
		/// </summary>
		public void ShowDamage(int damage, int crit, int cellId, float[] shift)
		{
			Vector3 offset = new Vector3(140f * shift[0], 140f * shift[1]);

			if (_damageViews.ContainsKey(cellId) && _damageViews[cellId].IsPlaying)
			{
				_damageViews[cellId].SetDamage(damage, crit);
			}
			else
			{
				GetDamageAnimationView damageView = _fieldView.Pool.AddChild(_fieldView.HUDPlacer, "get_damage_fx", true, true, false).GetComponent<GetDamageAnimationView>();
				_damageViews.Add(cellId, damageView);
				damageView.OnFinished += DamageView_OnFinished;

				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters.Add("cell_id", cellId);
				parameters.Add("field_view", _fieldView);
				damageView.Init(_stateManager, parameters);

				damageView.SetDamage(damage, crit);
				damageView.transform.localPosition = ElementView.TransformIndexToPosition(cellId) + offset;
				damageView.Play();
			}

			// A critical-hit effect is spawned only when none is playing for the cell, and its
			// entry is removed when it finishes.
			if (crit > 0)
			{
				if (!_critViews.ContainsKey(cellId) || !_critViews[cellId].IsPlaying)
				{
					AnimationView critView = _stateManager.Display.AddChild(_fieldView.HUDPlacer, "fx_critical_hit", true, false, null).GetComponent<AnimationView>();
					_critViews.Add(cellId, critView);
					critView.OnFinished += sender => { _critViews.Remove(cellId); };
					critView.Init(_stateManager, null);
					critView.transform.localPosition = ElementView.TransformIndexToPosition(cellId) + offset;
					critView.Play();
				}
			}
		}

		/// <summary>
		/// Unsubscribes before returning the view to the pool so a reused view does not call this
		/// twice, then frees the cell for a new damage view.
		/// </summary>
		private void DamageView_OnFinished(AnimationView sender)
		{
			GetDamageAnimationView damageView = sender as GetDamageAnimationView;
			damageView.OnFinished -= DamageView_OnFinished;
			_damageViews.Remove(damageView.CellId);
			_fieldView.Pool.MoveToPool(sender.gameObject, true);
		}

		/// <summary>
		/// Spaces score texts for the same cell at least 0.3 apart. Example: the last text is at
		/// t=10.0 and a call at 10.1 gives delay 0.2, storing 10.3; a further call at 10.15 sees
		/// elapsed -0.15, gets delay 0.45 and stores 10.6.
		/// </summary>
		public void ShowScore(int cellId, int scorePoints, int[] color, float[] shift, string type = "")
		{
			Vector3 position = new Vector3(140f * shift[0], 140f * shift[1]) + ElementView.TransformIndexToPosition(cellId);
			float delay = 0f;
			double now = TimeValue.GetUnixTimeDouble(0d);

			if (_lastTimeAction.ContainsKey(cellId))
			{
				double lastTime = _lastTimeAction[cellId];
				double elapsed = now - lastTime;
				if (elapsed < 0.3f)
				{
					delay = (float)Math.Round(0.3f - elapsed, 2);
				}
			}

			// Stores the scheduled time rather than the call time, so queued texts line up behind
			// each other.
			_lastTimeAction[cellId] = now + delay;

			Color32 textColor = new Color32((byte)color[0], (byte)color[1], (byte)color[2], 1);
			ScoreText.ShowHUDText(scorePoints.ToString(CultureInfo.InvariantCulture), (Color)textColor, position, type, delay, 38, FontType.Srn);
		}

		/// <summary>
		/// Keeps only one selection effect; the previous one is stopped before a new one is
		/// created.
		/// </summary>
		public void ShowSelectCell(int cellId)
		{
			if (_cellSelect != null)
			{
				_cellSelect.Stop();
			}

			_cellSelect = _stateManager.Display.AddChild(_fieldView.ElementsRoot, "cell_select", true, false, null).GetComponent<AnimationView>();

			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("cellId", cellId);
			_cellSelect.Init(_stateManager, parameters);
			_cellSelect.Play();
		}

		public void HideSelectCell()
		{
			if (_cellSelect != null)
			{
				_cellSelect.Stop();
			}

			_cellSelect = null;
		}

		/// <summary>
		/// Plays a pooled move effect on both cells; each effect goes back to the pool when it
		/// raises OnCallDestroy.
		/// </summary>
		internal void ShowDragEffect(int cellIdFrom, int cellIdTo)
		{
			AnimationView toEffect = _fieldView.Pool.AddChild(_fieldView.ElementsRoot, "fx_move_element", true, false, false).GetComponent<AnimationView>();
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("cellId", cellIdTo);
			toEffect.Init(_stateManager, parameters);
			toEffect.OnCallDestroy += DamageOnFinished;
			toEffect.Play();

			AnimationView fromEffect = _fieldView.Pool.AddChild(_fieldView.ElementsRoot, "fx_move_element", true, false, false).GetComponent<AnimationView>();
			parameters = new Dictionary<string, object>();
			parameters.Add("cellId", cellIdFrom);
			fromEffect.Init(_stateManager, parameters);
			fromEffect.OnCallDestroy += DamageOnFinished;
			fromEffect.Play();
		}

		/// <summary>
		/// Unsubscribes before pooling so a reused effect is not returned twice.
		/// </summary>
		private void DamageOnFinished(AnimationView sender)
		{
			sender.OnCallDestroy -= DamageOnFinished;
			_fieldView.Pool.MoveToPool(sender.gameObject, false);
		}

		public void Destroy()
		{
			if (_fieldView != null)
			{
				_fieldView.StopCoroutine(_updateCoroutine);
			}

			if (ScoreText != null)
			{
				ScoreText.Destroy();
			}

			ScoreText = null;
			_highlighterPrefab = null;

			if (_map != null)
			{
				_map.Event.Detach(_map.Match3MapEvent.startTurn, new Action<CoreParams, IModelParams>(OnStartTurn));
			}
		}
	}
}
