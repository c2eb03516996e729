/*
 * Sets up and draws one match-3 board cell. Init must run first: it binds the model, map and field
 * view, picks the background and bottom-edge sprites, rolls or paints a decal, places a teleport
 * marker and loads the highlighter prefab. InitNeighbors then uses the ids of active cells to show
 * borders only where a neighbour is missing or at the field edge. It also picks a bottom-edge
 * variant and shifts sorting order by row. The highlighter is created on first use, and the
 * teleport marker is destroyed with the cell.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Assets.game.match3.model;
using Assets.game.stateManager;
using Assets.game.modelsView.content;
using Assets.game.logger;

namespace Assets.game.views.Field
{
	public class CellView : MonoBehaviour
	{
		public SpriteRenderer BackgroundSprite;
		public SpriteRenderer DecalSprite;
		public SpriteRenderer Overlay;
		public SpriteRenderer EffectSprite;

		//border sprites
		public SpriteRenderer EdgeTopSprite;
		public SpriteRenderer EdgeBottomSprite;
		public SpriteRenderer EdgeLeftSprite;
		public SpriteRenderer EdgeRightSprite;

		public Sprite EdgeBottomSingle;
		public Sprite EdgeBottomWithL;
		public Sprite EdgeBottomWithR;
		public Sprite EdgeBottomFull;

		public Sprite FieldBottomEdgeSprite;

		public GameObject DownSprite;
		public GameObject ReflSprite;

		public Sprite DarkSprite;
		public Sprite FixedBottomDarkSprite;
		public Sprite LightSprite;
		public Sprite FixedBottomLightSprite;
		public bool UseFixedBottomSpritesOnBottomRow;

		public Sprite CrossSprite;

		public List<Sprite> DecalSprites;
		public List<Sprite> NoTileDecalSprites;
		public GameObject ScorePlace;

		private int _sortingStep = 5;

		StateManager _stateManager;
		Match3Map _map;
		public Match3Cell Model;

		public float BlinkAmount;
		private bool _lightSprite;
		private GameObject _teleportGo;
		private GameObject _highlighterGo;

		private GameObject _highlighterPrefab;

		public bool IsActive { get; private set; }

		private double _tsLastDamage = 0.0;

		private FieldView _fieldView;

		void Awake()
		{
			Shader.PropertyToID("_Amount");
		}

		public void Init(StateManager stateManager, FieldView fieldView, Match3Map map, Match3Cell model)
		{
			Model = model;
			_stateManager = stateManager;
			_fieldView = fieldView;
			_map = map;
			// Builds a checkerboard from the id. For example, id 0 is dark and id 1 is light, and
			// because the id/8 parity flips the test, id 8 is light and id 9 is dark.
			_lightSprite = model.Id / 8 % 2 != 0 ? !(model.Id % 2 == 1) : !(model.Id % 2 == 0);
			if (_lightSprite)
			{
				BackgroundSprite.sprite = LightSprite;
				// Unity's implicit bool makes this true only for an assigned, non-destroyed
				// sprite.
				if (FixedBottomLightSprite)
					EdgeBottomSprite.sprite = FixedBottomLightSprite;
			}
			else
			{
				BackgroundSprite.sprite = DarkSprite;
				if (FixedBottomDarkSprite)
					EdgeBottomSprite.sprite = FixedBottomDarkSprite;
			}
			// On the last row the field-edge sprite replaces the fixed bottom sprite unless
			// UseFixedBottomSpritesOnBottomRow is set.
			if (model.Row == map.Rows.Count - 1 && FieldBottomEdgeSprite && !UseFixedBottomSpritesOnBottomRow)
			{
				EdgeBottomSprite.sprite = FieldBottomEdgeSprite;
			}
			if(_fieldView.BackgroundView.NoTiles)
			{
				SetActive( false );
			}

			// Gives a 20% chance of a random decal; a painted tile decal below can still overwrite
			// it.
			RandomizeDecalSprite(20, DecalSprites);

			if (Model.IsTeleport)
			{
				// A cell that is its own InCell is the entrance; any other teleport cell is the
				// exit.
				string teleportName = (Model.Id == Model.InCell.Id ? "teleport_in" : "teleport_out");
				// The marker is parented to the field's ElementsRoot, not this cell, so OnDestroy
				// has to remove it explicitly.
				_teleportGo = _stateManager.Display.AddChild(_fieldView.ElementsRoot, teleportName, false, false, null);
				_teleportGo.transform.localPosition = transform.localPosition;
			}

			if (map.BattleView.MapCells.Exist(model.Id.ToString()))
			{
				string tilePaint = map.BattleView.MapCells[model.Id.ToString()].TilePaint;
				// An empty TilePaint means no painted decal, and only decals known to builder map
				// "0" are applied.
				if (tilePaint != string.Empty && _stateManager.Views.BuilderMapsView["0"].CellDecalsView.Exist(tilePaint))
				{
					string decalSprite = _stateManager.Views.BuilderMapsView["0"].CellDecalsView[tilePaint].DecalSprite;
					ContentView decalView = _stateManager.Views.ContentsView[decalSprite];

					Sprite sprite = Assets.AssetLib.AssetManager.LoadAsset(
						decalView.Sprite,
						decalView.Path,
						decalView.Extension,
						decalView.Source,
						typeof(Sprite),
						obj => { },
						false) as Sprite;

					DecalSprite.sprite = sprite;
					DecalSprite.enabled = true;
				}
			}

			// Each cell loads the prefab here, but SetHighlighted instantiates it only when it is
			// first needed.
			ContentView highlighterView = _stateManager.Views.ContentsView["zone_highlighter"];
			_highlighterPrefab = Assets.AssetLib.AssetManager.LoadAsset(
				highlighterView.Prefab,
				highlighterView.Path,
				highlighterView.Extension,
				highlighterView.Source,
				typeof(GameObject),
				obj => { },
				false) as GameObject;
		}

		public void InitNeighbors(List<int> activeCells)
		{
			// Ids are treated as row-major, so the cell above is Id - Cols.Count. A border shows
			// at the first row or when that neighbour is inactive.
			EdgeTopSprite.enabled = (Model.Row == 0 || Model.Row != 0 && !activeCells.Contains(Model.Id - _map.Cols.Count)) && EdgeTopSprite != null;
			EdgeLeftSprite.enabled = (Model.Col == 0 || Model.Col != 0 && !activeCells.Contains(Model.Id - 1)) && EdgeLeftSprite != null;
			EdgeRightSprite.enabled = (Model.Col == _map.Cols.Count - 1 || Model.Col != _map.Cols.Count - 1 && !activeCells.Contains(Model.Id + 1)) && EdgeRightSprite != null;
			// On any row, the bottom edge stays enabled whenever FieldBottomEdgeSprite is assigned
			// or the fixed-bottom flag is set. Otherwise it shows only on a non-last row whose
			// lower neighbour is inactive.
			EdgeBottomSprite.enabled = (Model.Row != _map.Rows.Count - 1 && !activeCells.Contains(Model.Id + _map.Cols.Count)) || FieldBottomEdgeSprite != null || UseFixedBottomSpritesOnBottomRow;

			// Despite the names, this checks the right neighbour (Id + 1) and the next line checks
			// the left neighbour (Id - 1).
			bool almostLeftActive = Model.Col < _map.Cols.Count - 1 && activeCells.Contains(Model.Id + 1);
			bool almostRightActive = Model.Col > 0 && activeCells.Contains(Model.Id - 1);

			// With either fixed bottom sprite assigned, even non-bottom rows take the else branch.
			// There they get FieldBottomEdgeSprite unless UseFixedBottomSpritesOnBottomRow is set.
			if (Model.Row != _map.Rows.Count - 1 && !FixedBottomLightSprite && !FixedBottomDarkSprite)
			{
				if (almostLeftActive && almostRightActive)
				{
					EdgeBottomSprite.sprite = EdgeBottomFull;
				}
				else if (!almostLeftActive && !almostRightActive)
				{
					EdgeBottomSprite.sprite = EdgeBottomSingle;
				}
				else if (almostLeftActive && !almostRightActive)
				{
					EdgeBottomSprite.sprite = EdgeBottomWithR;
				}
				else
				{
					EdgeBottomSprite.sprite = EdgeBottomWithL;
				}
			}
			else
			{
				if (!UseFixedBottomSpritesOnBottomRow)
				{
					EdgeBottomSprite.sprite = FieldBottomEdgeSprite;
				}
			}

			// Must run after the sprite setup above, since it touches every child renderer.
			UpdateSortingOrder();
		}

		public void DisableAllSprites()
		{
			// Passing true includes inactive children, and every Renderer is switched off, not
			// just SpriteRenderers.
			Renderer[] sprites = GetComponentsInChildren<Renderer>(true);

			foreach (Renderer sprite in sprites)
			{
				sprite.enabled = false;
			}
		}

		public void EnableDecalSprites( bool enable )
		{
			DecalSprite.enabled = enable;
		}

		private void RandomizeDecalSprite(int appearPercent, List<Sprite> decalSprites)
		{
			// Clamps the chance into 0..100, so -5 becomes 0 and 150 becomes 100.
			appearPercent = appearPercent >= 0 ? appearPercent : 0;
			appearPercent = appearPercent <= 100 ? appearPercent : 100;

			if(DecalSprite == null)
			{
				GameLogger.LogWarning("Tile decal sprite renderer not found");
				return;
			}

			// Random.Range(0, 100) returns 0..99, so 20 gives a 20% chance, 100 always succeeds
			// and 0 never does. An empty list always hides the decal.
			if (UnityEngine.Random.Range( 0, 100 ) < appearPercent && decalSprites.Count > 0)
			{
				DecalSprite.enabled = true;
				DecalSprite.sprite = decalSprites[UnityEngine.Random.Range( 0, decalSprites.Count )];
			}
			else
			{
				DecalSprite.enabled = false;
			}
		}

		public void SetActive( bool isActive )
		{
			// Only flags and toggles the background, down and reflection visuals; the cell's own
			// GameObject stays active.
			IsActive = isActive;

			if (DownSprite != null)
				BackgroundSprite.enabled = isActive;
			if (DownSprite != null)
				DownSprite.SetActive( isActive );
			if (ReflSprite != null)
				ReflSprite.SetActive( isActive );
		}

		public void EnableNoTileDecals()
		{
			RandomizeDecalSprite(15, NoTileDecalSprites);
		}

		/// <summary>
		/// The first highlight instantiates the prefab under this cell, and later calls only toggle
		/// it. Unhighlighting before any highlight does nothing.
		/// </summary>
		public void SetHighlighted(bool isHighlighted)
		{
			if (isHighlighted)
			{
				if (_highlighterGo != null)
					_highlighterGo.SetActive(true);
				else
					_highlighterGo = NGUITools.AddChild(this.gameObject, _highlighterPrefab);
			}
			else
			{
				if (_highlighterGo != null)
					_highlighterGo.SetActive(false);
			}
		}

		private void UpdateSortingOrder()
		{
			Renderer[] spriteRenderers = GetComponentsInChildren<Renderer>(true);
			foreach (Renderer spriteRenderer in spriteRenderers)
			{
				// The offset is added to the current order, so each call shifts again. For
				// example, row 3 adds 3 * 5 = 15.
				spriteRenderer.sortingOrder += Model.Row * _sortingStep;
			}
		}

		private void OnDestroy()
		{
			_map = null;
			Model = null;

			if (_teleportGo != null)
				Destroy(_teleportGo);
		}
	}
}
