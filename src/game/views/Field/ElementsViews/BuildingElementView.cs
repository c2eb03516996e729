using System;
using System.Collections.Generic;
using System.Linq;
using Assets.AssetLib;
using Assets.game.modelsView.content;
using Assets.game.views.Builder;
using Assets.game.views.Builder.Buildings.HUD;
using Assets.game.views.Field.AnimationViews;
#pragma warning disable 0618,0612
using Assets.game.stateManager;
#pragma warning restore 0618,0612
using Assets.game.views.Builder.Buildings;
using Assets.game.match3.model.elements.behaviours.building;
using Assets.game.match3.model.elements;
using Assets.game.match3.model;
using UnityEngine;
using System.IO;
using Assets.framework.models.pvp_maps;

namespace Assets.game.views.Field.ElementsViews{
	/// <summary>
	/// Base view for building elements; all other views in this group derive from it. Init copies
	/// max HP from the model, hides every sprite for invisible models, and otherwise tints the
	/// "Color" sprite by battle type. It also creates the HP HUD and the optional preparation
	/// effect, and hooks hover/press input to show the HUD. SetDamage lowers HP and adds damage
	/// visuals once HP drops to half. CreateSpecialEffect spawns pooled smoke and explosion
	/// effects. When the explosion ends, it is returned to the pool and DoDestroy runs. Subclasses
	/// customise through CreateFXDestroy, InstantiateDamagePrefab and SetDestroyState.
	/// </summary>
	public class BuildingElementView : ElementView
	{
        /// <summary>
        /// Added to the local position of the preparation effect when it is created.
        /// </summary>
        public Vector2 PrepareOffset = Vector2.zero;
		/// <summary>
		/// Created once in Init under a "hudRoot" child and reused on later Init calls.
		/// </summary>
		protected BuildingHpHud HpHud;

		public GameObject DamageGameObject;

		protected SpriteRenderer SpriteColor;

		public SpriteRenderer SpriteBuilder;
		public SpriteRenderer FakeIllusionSprite;
		public GameObject FakeIllusionImage;
		public GameObject IllusionImage;
        public Timer _pressTimer;

		/// <summary>
		/// Both start at the model's MaxHp. Only SetDamage lowers CurrHp, and HP is never restored
		/// here.
		/// </summary>
		protected int CurrHp;
		protected int MaxHp;

		/// <summary>
		/// Set once the damage visuals are made, so they appear at most once. Teleport and destroy
		/// handling only touch DamageGameObject while this is set.
		/// </summary>
		protected bool DamageInstantiated;
        private bool _isSilence;
		private AnimationView _fx;
		private AnimationView _fxPrepare;
		protected AnimationView _fxSmoke;
		protected AnimationView _fxExplosion;
		private UIEventListener _listener;

		public UiPvPTownhallAvatarView AvatarView { get; protected set; }

		private Vector3 _smokeScale;

		public override void Init(StateManager stateManager, Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView)
		{
			base.Init(stateManager, map, model, initCell, fromCreater, fieldView);
			// Models up to 2 wide get normal-size smoke, wider ones 1.5×.
			_smokeScale = Model.Width <= 2 ? Vector3.one : Vector3.one * 1.5f;

			var buildingElement = model as BuildingElementBase;

			if (buildingElement != null)
			{
				CurrHp = buildingElement.MaxHp;
				MaxHp = buildingElement.MaxHp;
			}

			var spriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
			// For an invisible model every sprite is disabled and Init returns early. No HUD,
			// input listener, preparation effect or CreateFXDestroy is set up, so later HpHud use
			// assumes a visible model.
			if (!model.IsVisible)
			{
				foreach (var sprite in spriteRenderers)
				{
					sprite.enabled = false;
				}
				return;
			}
			foreach (var sprite in spriteRenderers)
			{
				if (sprite.gameObject.name == "Color")
				{
					SpriteColor = sprite;
				}
			}

			if (HpHud == null)
			{
			    var hudRoot = NGUITools.AddChild(gameObject);
			    hudRoot.layer = LayerMask.NameToLayer("Match3UI");
				hudRoot.name = "hudRoot";
				HpHud = _fieldView.Pool.AddChild(hudRoot, "building_hp_view").GetComponent<BuildingHpHud>();
				// The HUD x offset scales with the model's first center coordinate: Center[0] = 1
				// puts it at 140, 2 at 280. The height is fixed at 92.
				HpHud.transform.localPosition = new Vector3(140 * _model.Center[0], 92);
			}
			HpHud.Init((Model as BuildingElementBase));
			if (ParticlePlace == null)
			{
				var particlePlace = transform.FindChild("CenterPoint");
				if (particlePlace != null)
				{
					ParticlePlace = particlePlace.gameObject;
				}
			}
            
			_listener = UIEventListener.Get(gameObject);
			_listener.onHover += ShowHpHud;
		    _listener.onPress += OnBuildingPress;


            if (SpriteColor != null)
            {
                Color color = Color.white;
                // PvP uses one tint, other non-PvE types another, and PvE keeps white.
                if (_map.BattleType == GameTypes.PvpBattle)
                {
                    color = new Color(1, 0.24313726f, 0.24313726f);
                }
                else if (_map.BattleType != GameTypes.PvEBattle)
                {
                    color = new Color(0.29411766f, 0.7921569f, 1f);
                }
                SpriteColor.color = color;
            }
            
			
			// The preparation effect is created only if its content entry exists and it was not
			// made by an earlier Init.
			if (_stateManager.Views.ContentsView.Exist("fx_prepare") && _fxPrepare == null)
			{
				_fxPrepare = _fieldView.Pool.AddChild(gameObject, "fx_prepare").GetComponent<AnimationView>();
				_fxPrepare.transform.localPosition += new Vector3(PrepareOffset.x, PrepareOffset.y);
                _fxPrepare.Init(_stateManager, new Dictionary<string, object>{{"field_view", _fieldView}, {"element_view", this}});
			}

			
			
			// Subclass hook, called last so overrides see the fully set up view.
			CreateFXDestroy();
		}

		private void DamageOnFinished(AnimationView sender)
		{
            sender.OnCallDestroy -= DamageOnFinished;
            _fieldView.Pool.MoveToPool(sender.gameObject);
		}

		/// <summary>
		/// Fires when the explosion effect ends. It returns the effect to the pool and then
		/// destroys this building.
		/// </summary>
		private void DamageDestroyOnFinished(AnimationView sender)
		{
            sender.OnCallDestroy -= DamageDestroyOnFinished;
            _fieldView.Pool.MoveToPool(sender.gameObject);
			DoDestroy();

		}

		protected virtual void CreateFXDestroy()
		{
		}

		public void InitAvatarView(PvpBattle battle)
		{
			// Cells whose id modulo 8 is above 3 use the left avatar, e.g. id 13 → 5 → left and id
			// 10 → 2 → right.
			var avatarViewKey = this.Model.Cell.Id % 8 > 3 ? "townhall_pvp_avatar_view_left" : "townhall_pvp_avatar_view_right";
			var avatarViewModel = _stateManager.Views.ContentsView[avatarViewKey];
			var prefab = AssetManager.LoadAsset(avatarViewModel.Prefab, avatarViewModel.Path, avatarViewModel.Extension, avatarViewModel.Source, typeof(GameObject), obj => {
			}) as GameObject;
			AvatarView = NGUITools.AddChild(CenterPoint.gameObject, prefab).GetComponent<UiPvPTownhallAvatarView>();
			AvatarView.Init(_stateManager, battle);
		}

		public void ActivateAvatarView(bool activate)
		{
			if (AvatarView == null) return;
			if (activate)
			{
				AvatarView.Show();
			}
			else
			{
				AvatarView.Hide();
			}
		}

		public void SetDamage(int damage)
		{
			CurrHp -= damage;
			// Damage visuals appear only while still alive and at or below half HP. With MaxHp
			// 100, a 60 hit leaves 40 and triggers them, while a 100 hit leaves 0 and does not.
			// The float half means MaxHp 101 needs CurrHp ≤ 50.
			if (CurrHp > 0 && CurrHp <= MaxHp/2f && !DamageInstantiated)
			{
				InstantiateDamagePrefab();
				DamageInstantiated = true;
			}

			// The HUD receives the raw damage amount, not the remaining HP.
			HpHud.SetDamage(damage);

            
		}

		protected virtual void InstantiateDamagePrefab()
		{
			// With no damage prefabs configured, the fallback enables existing child renderers
			// whose name contains "Damage".
			if (ModelView.DamagePrefabs == null || ModelView.DamagePrefabs.Count == 0)
			{
				foreach (var renderer in _renderers)
				{
					if (renderer.Key.gameObject.name.Contains("Damage"))
					{
						renderer.Key.gameObject.SetActive(true);
					}
				}
				return;
			}

			// randomly create a damage gameObject
			var prefabName = ModelView.DamagePrefabs[UnityEngine.Random.Range(0, ModelView.DamagePrefabs.Count)];
			// Parented to TiltObject when present, so the damage follows the building's tilt.
			DamageGameObject = _stateManager.Display.AddChild(this.TiltObject == null ? this.gameObject : this.TiltObject, prefabName);
			// set sorting layer based on row position
			var rowPosition = ElementView.GetRowPosition(transform.localPosition);

			var damageView = DamageGameObject.GetComponent<UiBuildingViewRecoverDamage>();
			damageView.Init(_stateManager);
			damageView.Sort((int) rowPosition, false);
			// fix prefab's position to its parent position
			DamageGameObject.transform.position = transform.position;
		}

		public void ShowHpHud(GameObject go, bool state)
		{
            // A show request is skipped when the HUD is already visible. Hide requests always pass
            // through.
            if(state && HpHud.IsShow)
                return;
			HpHud.ActiveHud(state);
		}

	    private void OnBuildingPress(GameObject go, bool state)
	    {
	        // Pressing starts a 0.15 s timer that shows the HUD. Releasing before it fires only
	        // cancels the timer, so a quick tap neither shows nor hides it. Releasing after it
	        // fired hides the HUD.
	        if (state)
	        {
	            _pressTimer = Timer.Create(0.15f, () =>
	            {
                    ShowHpHud(go, true);
	                if (_pressTimer != null)
	                {
	                    _pressTimer.Dispose();
	                }
	                _pressTimer = null;

	            }, true);
	       
	        }
	        else
	        {
	            if (_pressTimer != null)
	            {
	                _pressTimer.Dispose();
	                _pressTimer = null;
	            }
	            else
	            {
                    ShowHpHud(go, false);
	               
	            }
	        }
	    }

	    public override void TeleportInAnimation(int cellTo)
		{
			base.TeleportInAnimation(cellTo);

			// Damage particles stop while teleporting in and restart in TeleportOutEndAnimation,
			// re-sorted for the new row.
			if (DamageInstantiated && DamageGameObject != null)
			{
				var damageView = DamageGameObject.GetComponent<UiBuildingViewRecoverDamage>();
				damageView.StopParticlesAnimation();
			}
		}

		public override void TeleportOutAnimation()
		{
			base.TeleportOutAnimation();

			if (DamageInstantiated && DamageGameObject != null)
			{
				var rowPosition = ElementView.GetRowPosition(transform.localPosition);
				var damageView = DamageGameObject.GetComponent<UiBuildingViewRecoverDamage>();
				damageView.Sort((int) rowPosition, false);
			}
		}

		public override void TeleportOutEndAnimation()
		{
			base.TeleportOutEndAnimation();

			if (DamageInstantiated && DamageGameObject != null)
			{
				var rowPosition = ElementView.GetRowPosition(transform.localPosition);
				var damageView = DamageGameObject.GetComponent<UiBuildingViewRecoverDamage>();
				damageView.Sort((int) rowPosition, false);
				damageView.StartParticlesAnimation();
			}
		}
		#region Effects

		public override void CreateSpecialEffect()
		{
            // Without a "CenterPoint" child, the building itself becomes the particle place.
            if (ParticlePlace == null)
			{
				ParticlePlace = gameObject;
			}

            
			// Smoke and explosion go under ElementsRoot rather than the building, so they can
			// outlive its view. Smoke is placed at the model's cell and returned to the pool when
			// finished. The explosion finishing calls DamageDestroyOnFinished, which destroys the
			// building.
			_fxSmoke = _fieldView.Pool.AddChild(_fieldView.ElementsRoot, "fx_drop_smoke").GetComponent<AnimationView>();
            _fxSmoke.Init(_stateManager);
            _fxSmoke.OnCallDestroy += DamageOnFinished;
            _fxSmoke.transform.localScale = _smokeScale;

			_fxExplosion = _fieldView.Pool.AddChild(_fieldView.ElementsRoot, "fx_explosion").GetComponent<AnimationView>();
            _fxExplosion.OnCallDestroy += DamageDestroyOnFinished;
            _fxExplosion.Init(_stateManager, new Dictionary<string, object> { { "field_view", _fieldView }, { "element_view", this } });

			_fxSmoke.transform.localPosition = ElementView.TransformIndexToPosition(_model.Cell.Id);

            _fxSmoke.Play();
            _fxExplosion.Play();
		}

		public override void Activate(FieldView fieldView, string action, bool hideFx = false)
		{
			base.Activate(fieldView, action, false);
			// "Prepare" plays the preparation effect and its sound. "Activated" stops the effect.
			if (action == "Prepare")
			{
				if (_fxPrepare != null)
				{
					_fxPrepare.Play();
				}
				if (!string.IsNullOrEmpty(ModelView.PreparationSoundFx))
				{
					_stateManager.SoundManager.PlayFxSound(ModelView.PreparationSoundFx);					
				}
			}
			else if (action == "Activated" && _fxPrepare != null)
			{
				_fxPrepare.Stop();
			}

		}

        public override void CreateEffect(EffectBase currentEffect)
        {
            // Effects with neither a creating element nor a booster go to SetFxEffect with true
            // and skip the rest.
            if (currentEffect.Creater == null && currentEffect.CreaterBooster == null)
            {
                SetFxEffect(currentEffect, true);
                return;
            }
            if (_spriteFront2 != null)
            {
                // Each such effect raises the second front sprite's sorting order by another 20.
                _spriteFront2.sortingOrder = _spriteFront2.sortingOrder + 20;
            }
            SetFxEffect(currentEffect, false);

            // Silence forces the "Battle" state and stops the preparation effect, both when it is
            // applied and when it is removed.
            if (currentEffect.Id == "silence")
            {
                PlayAnyState("Battle", false);
                if (_fxPrepare != null)
                    _fxPrepare.Stop();
            }
        }

        public override void DestroyEffect(EffectBase currentEffect, ActionType actionEffect)
        {
            base.DestroyEffect(currentEffect, actionEffect);
            if (currentEffect.Id == "silence")
            {
                PlayAnyState("Battle", false);
            }
        }

		#endregion

		public List<int> TargetsForView()
		{
			var buildingElementBase = Model as BuildingElementBase;
			// Returns null when the model is not a BuildingElementBase.
			return buildingElementBase != null ? buildingElementBase.GetTargetsForView() : null;
		}

		protected override void SetDestroyState()
		{
            // Input handlers are removed first so a destroyed building no longer reacts to hover
            // or press.
            if (_listener != null)
            {
                _listener.onHover -= ShowHpHud;
                _listener.onPress -= OnBuildingPress;
            }
            
			if (Model != null && _fieldView != null && _fieldView.OnBuildingDestroy != null)
			{
                _fieldView.OnBuildingDestroy(Model.BaseElement);
			}
			base.SetDestroyState();

			// A building with a damage object calls DoDestroy here as well, besides the base
			// destroy handling.
			if (DamageInstantiated && DamageGameObject != null)
			{
				DoDestroy();
			}
		}

        protected override void CreateBatchSprite(StateManager stateManager, ElementBase model)
        {
            // If the "buildings" batch holds the model's sprite, the main sprite takes it but
            // stays disabled, and _batched is set.
            var sprite = stateManager.Display.BatchController.GetSprite("buildings", model.SpriteKey);
            if (sprite != null && _mainSprite != null)
            {
                _mainSprite.sprite = sprite;
                _mainSprite.enabled = false;
                _mainSprite.sortingLayerName = "Building";
                var contentView = _stateManager.Views.ContentsView[model.SpriteKey];
                _mainSprite.transform.localPosition = Vector3.zero;
                _batched = true;
            }
        }


#region Update

	    protected override void OnUpdate()
	    {
            // Each update switches batching using the "Battle" state.
            SwitchBatch("Battle");
	    }

	    private void OnDestroy()
	    {
	        // Disposes of a pending press timer so it cannot fire after the view is gone.
	        if (_pressTimer != null)
	        {
	            _pressTimer.Dispose();
	        }
	        _pressTimer = null;
	    }
	    
#endregion


	}
}
