/*
 * Shows a fence building whose sprite joins its fence neighbours. From the cell's link 1 and link
 * 4 neighbours it enables one of four corner renderers and hides the default one. The choice is
 * rebuilt after every field animation and whenever one of the two remembered neighbours is
 * destroyed. Both field subscriptions are removed in SetDestroyState. Damage is shown only by
 * enabling child sprites named "Damage".
 */
using System;
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using Assets.game.match3.model.elements.behaviours.building;
#pragma warning disable 0618,0612
using Assets.game.stateManager;
#pragma warning restore 0618,0612
using Assets.game.views;
using Assets.game.views.Builder.Buildings.HUD;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Field.ElementsViews;
using UnityEngine;

namespace Assets.game.views.Field.ElementsViews{
	public class FenceView : BuildingElementView
	{
		public Renderer FenceCtr;
		public Renderer FenceCt;
		public Renderer FenceCr;
		public Renderer FenceC;
		public Renderer FenceDefault;
		
		/// <summary>
		/// Neighbours remembered so that only their destruction triggers a rebuild.
		/// </summary>
		private ElementBase _elementRight;
		private ElementBase _elementTop;
		
		
		public override void Init(StateManager sm, Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView)
		{
			base.Init(sm, map, model, initCell, fromCreater, fieldView);
			InitSpites();
			// Unsubscribed in SetDestroyState. Without that, destroyed fences would keep receiving
			// field events.
			_fieldView.OnElementsDestroy += OnDestroyElement;
			_fieldView.OnFinishAnimation += OnFinishAnimation;
		}
		


		private void OnDestroyElement(ElementBase Element)
		{
			if (_elementRight != null && Element == _elementRight
				|| _elementTop != null && Element == _elementTop)
			{
				InitSpites();
			}
			
		}
		
		private void OnFinishAnimation()
		{
			InitSpites();
		}

		protected override void CreateFXDestroy()
		{
			base.CreateFXDestroy();

			if (_fxExplosion != null)
			{
				// Lifts the explosion 30 units, but only if it already exists when this runs.
				_fxExplosion.transform.localPosition += new Vector3(0, 30);
			}
		}


		private void InitSpites()
		{
			// A neighbour counts only if its link is not -1, its cell holds an element and that
			// element's category is "fence". Link 4 feeds _elementRight, link 1 _elementTop.
			var isFence4 = _model.Cell.ElementsLinks[4] != -1 && _map[_model.Cell.ElementsLinks[4]].Element != null && _map[_model.Cell.ElementsLinks[4]].Element.Category == "fence";
			var isFence1 = _model.Cell.ElementsLinks[1] != -1 && _map[_model.Cell.ElementsLinks[1]].Element != null && _map[_model.Cell.ElementsLinks[1]].Element.Category == "fence";
			_elementRight = isFence4 ? _map[_model.Cell.ElementsLinks[4]].Element : null;
			_elementTop = isFence1 ? _map[_model.Cell.ElementsLinks[1]].Element : null;

			// Without assigned renderers only the neighbour references are refreshed.
			if (FenceCtr == null) return;
			
			// Both neighbours use Ctr, only link 1 uses Ct, only link 4 uses Cr, and neither uses
			// C. Exactly one of these is on, and the default renderer is always turned off.
			if (isFence4 && isFence1)
			{
				FenceCtr.enabled = true;
				FenceCt.enabled = false;
				FenceCr.enabled = false;
				FenceC.enabled = false;
			}
			else if (isFence1)
			{
				FenceCtr.enabled = false;
				FenceCt.enabled = true;
				FenceCr.enabled = false;
				FenceC.enabled = false;
			}
			else if (isFence4)
			{
				FenceCtr.enabled = false;
				FenceCt.enabled = false;
				FenceCr.enabled = true;
				FenceC.enabled = false;
			}
			else
			{
				FenceCtr.enabled = false;
				FenceCt.enabled = false;
				FenceCr.enabled = false;
				FenceC.enabled = true;
			}

			FenceDefault.enabled = false;
		}
		
		protected override void SetDestroyState()
		{
			base.SetDestroyState();
			if (_fieldView != null)
			{
				_fieldView.OnElementsDestroy -= OnDestroyElement;
				_fieldView.OnFinishAnimation -= OnFinishAnimation;
			}
		}

		protected override void InstantiateDamagePrefab()
		{
			// Unlike the base version, this never spawns a damage prefab, so DamageGameObject
			// stays unset and the teleport re-sorting skips it.
			var sprites = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
			foreach (var sprite in sprites)
			{
				if (sprite.gameObject.name.Contains("Damage"))
				{
					sprite.gameObject.SetActive(true);
				}
			}
		}

		
		

	}
}
