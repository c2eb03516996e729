/*
 * Drives the on-screen piece for one match-3 board element. Init binds a pooled view to a model,
 * map and field view, places it at its cell and starts idle animations. After that, Update keeps
 * its sorting order tied to its row, swaps between one batched sprite and the full renderer set,
 * and turns pointer presses into click or swipe events. Outside callers use the public animation
 * methods, which drive NGUI position, rotation and scale tweens plus Animator triggers and play
 * sounds. Destruction ends in DoDestroy, which detaches events, stops coroutines and timers and
 * returns the object to the field pool, so Init must run again before reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.game.match3.model;
using UnityEngine;
using assets.framework.models.time;
using assets.framework.core.events;
using Assets.game.match3.model.elements.effects;
using Assets.game.views.Field.AnimationViews;
using Assets.game.stateManager;
using Assets.game.match3.model.elements;
using Assets.game.Components;
using Assets.game.match3.model.boosters;
using assets.framework.core;
using Assets.game.match3.model.elements.behaviours.building;
using System.Collections;
using Assets.game.match3.model.elements.behaviours.bonus;
using Assets.game.modelsView.match3.elements;
using Assets.game.views.Field.AnimationViews.BoostersAnimation;
using Assets.game.views.Field.ElementsViews;

namespace Assets.game.views.Field
{
	public class ElementView : MonoBehaviour
    {
        private const bool IgnoreTimeScale = true;

        public int Hp;
        public float StartTime;
        public string Name;
        public bool IsMerge = false;
        /// <summary>
        /// Multiplier from fractional row to sorting order. Row 3 gives 600, so each row lower on
        /// the board draws 200 orders above the row over it.
        /// </summary>
        public static int SpriteOffset = 200;
        public Transform CenterPoint;
        public AnimationView FxEffect;

        private ElementViewState _CurentState;
        /// <summary>
        /// Last state passed to SetState. SetState compares against it so the selection sound plays
        /// only on entry, and the effect methods skip their work once it is Destroy.
        /// </summary>
        public ElementViewState CurentState;
        /// <summary>
        /// Maps each view state to the Animator trigger name that SetState and the effect methods
        /// fire. A state missing here makes the dictionary indexer throw.
        /// </summary>
        protected Dictionary<ElementViewState, string> States = new Dictionary<ElementViewState, string>
        {
            {ElementViewState.Idle, "Default"},
            {ElementViewState.IdleAlternate, "IdleAlternate"},
            {ElementViewState.Activated, "Activated"},
            {ElementViewState.Appeared, "Appeared"},
            {ElementViewState.EffectDefault, "Effect_Default"},
            {ElementViewState.EffectIn, "EffectIn"},
            {ElementViewState.EffectOut, "EffectOut"},
            {ElementViewState.ActivateHint, "ActivateHint"},
            {ElementViewState.Selected, "Selected"},
            {ElementViewState.Destroy, "Destroy"},
            {ElementViewState.SpecialDefault, "SpecialDefault"},
            {ElementViewState.FallWaterLeft, "Fall_Water_Left"},
            {ElementViewState.FallWaterRight, "Fall_Water_Right"},
            {ElementViewState.Victory, "Victory"},
            {ElementViewState.Sleep, "Sleep"},
            {ElementViewState.Stun, "Stun"},
            {ElementViewState.Bees, "Bees"},
            {ElementViewState.Burn, "Burn"},
            {ElementViewState.Frozen, "Frozen"},
            {ElementViewState.Hide, "Hide"},
            {ElementViewState.TeleportIn, "Teleport_In"},
            {ElementViewState.TeleportOut, "Teleport_Out"},
            {ElementViewState.LineDamage, "Line_Damage"},
            {ElementViewState.Immunity, "Immunity"},
            {ElementViewState.BuildingCollect, "Building_Collect"},
            {ElementViewState.BuildingPick, "Building_Pick"},
            {ElementViewState.BuildingFloating, "Building_Floating"},
            {ElementViewState.BuildingDrop, "Building_Drop"},
            {ElementViewState.Battle, "Battle"},
            {ElementViewState.Prepare, "Prepare"},
			{ElementViewState.Appear, "Appear"},
            {ElementViewState.Hidden, "Hidden"},
            {ElementViewState.Reset, "Reset"}
        };

        /// <summary>
        /// Copied onto FxEffect just before DoDestroy stops it.
        /// </summary>
        public bool IsPlaySound = true;
        public string DefaultLayer = string.Empty;
        /// <summary>
        /// When true, Update recomputes the sorting order every frame from the current row. Bonus
        /// spawns, special falls, damage and combine animations turn it off so the fixed order they
        /// set is not overwritten.
        /// </summary>
        public bool IsUpdateSortingOrder = true;
        /// <summary>
        /// Destination kept between TeleportInAnimation and TeleportOutAnimation; -1 means no
        /// teleport is pending.
        /// </summary>
        private int _teleportCellTo = -1;
        /// <summary>
        /// Delayed callbacks created during damage. DoDestroy disposes and clears them so none
        /// fires after the object returns to the pool.
        /// </summary>
        protected List<Timer> Timers = new List<Timer>();

        public ElementBase Model {
			get { return _model; }
		}
        public ElementMatch3View ModelView { get; private set; }

        public IncGetDamageBoosterAnimationView EffectBooster
        {
            get; 
            protected set;
        }
        /// <summary>
        /// Every sound from this view goes to the centre channel.
        /// </summary>
        private ChannelType GetChannelType()
        {
            return ChannelType.Center;
        }
        protected StateManager _stateManager;
        protected ElementBase _model;
        protected Match3Map _map;
        protected FieldView _fieldView;
        protected Animator _animator;
        protected GameObject ParticlePlace = null;
        /// <summary>
        /// Children named "Coal", hidden until a burn effect reaches its last turn.
        /// </summary>
        private List<Renderer> _coalRenderers = new List<Renderer>();
        /// <summary>
        /// Every child renderer, mapped to the sorting order it had in Awake. SetSortingOrder adds
        /// the row order on top of that base.
        /// </summary>
        protected Dictionary<Renderer, int> _renderers = new Dictionary<Renderer, int>();
        /// <summary>
        /// Enabled flag each renderer returns to when the batched sprite is swapped back out.
        /// </summary>
        protected Dictionary<Renderer, bool> _renderersDefaultActive = new Dictionary<Renderer, bool>();
        /// <summary>
        /// Child named "Sprite_Front_2". An effect with a creator raises it by 10 orders, and
        /// DestroyEffect lowers it by 10.
        /// </summary>
        protected SpriteRenderer _spriteFront2 = null;
        protected TweenPosition _tweenPosition;
        protected TweenRotation _tweenRotation;
        protected TweenScale _tweenScale;

        /// <summary>
        /// Starting at int.MinValue means the first SetSortingOrder call always writes the
        /// renderers.
        /// </summary>
        private int _prevOrder = int.MinValue;
        private float _prevY = float.MinValue;
        /// <summary>
        /// Set once the element is placed and sorted. Update, SafeDestroy and DoDestroy do nothing
        /// while it is false, and DoDestroy clears it, so a second call returns early.
        /// </summary>
        private bool _inited = false;
        /// <summary>
        /// True while a swap, fall, hint, damage or combine tween runs. SetActiveTween only touches
        /// the position tween in that case.
        /// </summary>
        private bool _isTween = false;
        /// <summary>
        /// Set on press and cleared on release, or once the pointer has moved more than 15 pixels.
        /// This decides between a click and a swipe.
        /// </summary>
        private bool _isDragging = false;
        private bool _isBuilding = false;
        private Vector3 _startPos;
        private GameObject _damageHitPrefab;

        protected GameObject TiltObject;
        /// <summary>
        /// Unix time of the press. A release within half a second of it counts as a click.
        /// </summary>
        private double _pressTime;
        /// <summary>
        /// Latched after a one-shot effect's default sound has played, so that sound plays once per
        /// effect entry.
        /// </summary>
        private bool _oneShot;
        /// <summary>
        /// Whether the Animator's layer-0 state was "Default" at the last check, so SwitchBatch
        /// acts only on changes.
        /// </summary>
        protected bool _prevDeafultState = false;
        protected SpriteRenderer _mainSprite;
        /// <summary>
        /// True once CreateBatchSprite found an atlas sprite. The batch switching methods do
        /// nothing without it.
        /// </summary>
        protected bool _batched = false;

        private Collider _colliderMain;

        /// <summary>
        /// Order matters here. The model and ModelView must be set before any sound plays, and the
        /// position must be set before the row-based sorting order is computed. For bonus elements
        /// Init does not set _inited; SpecElementInited does that later, and until then Update,
        /// SafeDestroy and DoDestroy ignore the view.
        /// </summary>
        public virtual void Init(StateManager stateManager, Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView)
		{
            _stateManager = stateManager;
			_model = model;
			ModelView = _stateManager.Views.Match3View.ElementsView[_model.Id];
			_map = map;
            _fieldView = fieldView;
            IsMerge = false;
            // Subscribes to the map's end-of-turn event; DetachEvents in DoDestroy removes the
            // subscription.
            AttachEvents();
			_isBuilding = _model is BuildingElementBase;
			SetActiveCoalRenderes(false);
			CurentState = ElementViewState.Idle;
			// A building view component on the prefab hands over its tilt object and particle
			// anchor, and its drag collider is disabled. The component is then destroyed, so the
			// object acts only as a board element.
			var buildingView = GetComponent<Assets.game.views.Builder.Buildings.UiBuildingView>();
            if (_colliderMain != null)
            {
                _colliderMain.enabled = true;
            }
			if (buildingView != null)
			{
				if (buildingView.tiltObject != null)
				{
                    TiltObject = buildingView.tiltObject.gameObject;
				}
                ParticlePlace = buildingView.ParticlePlace;
				if (buildingView.DragObject != null)
				{
					var drCol = buildingView.DragObject.GetComponent<Collider>();
					if (drCol != null) drCol.enabled = false;
					buildingView.DragObject.enabled = false;
				}
				Destroy(buildingView);
			}

		    // An init animation of "Hidden" starts the piece hidden with no creation sound. Any
		    // other init animation plays together with the creation sound, which also plays when
		    // there is no init animation.
		    if (!string.IsNullOrEmpty(_model.InitAnimationEffect))
		    {
		        if (_model.InitAnimationEffect == "Hidden")
		        {
		            _animator.Play("Hidden");
		        }
		        else
		        {
		            if (_animator != null)
		            {
		                _animator.Play(_model.InitAnimationEffect);
		            }

		            if (!string.IsNullOrEmpty(ModelView.CreateSoundFx))
		            {
		                _stateManager.SoundManager.PlayFxSound(ModelView.CreateSoundFx, GetChannelType());
		            }
		        }
		    }
		    else if (!string.IsNullOrEmpty(ModelView.CreateSoundFx))
			{
				_stateManager.SoundManager.PlayFxSound(ModelView.CreateSoundFx, GetChannelType());
			}

		    int cellId = initCell;
			// Elements from a creator start one row higher. Subtracting the width from a top-row
			// index gives a negative index, which TransformIndexToPosition places in row -1 above
			// the board.
			if (fromCreater) cellId -= Match3Map.Width;
			transform.localPosition = TransformIndexToPosition(cellId);
            _prevY = GetRowPosition(transform.localPosition);
			// StartDamageAnimation may have switched shadows off during an earlier use of this
			// pooled object, so they are turned back on.
			foreach (KeyValuePair<Renderer, int> rend in _renderers)
			{
				if (rend.Key.name == "Shadow")
				{
					rend.Key.enabled = true;
				}
			}
            // A new bonus is drawn at fixed order 1000 while its Transform animation plays. The
            // view of the element it replaces is destroyed at once.
            if(model is BonusElementBase)
            {
                SetSortingOrder(1000);
                IsUpdateSortingOrder = false;
                if (Model.OldElement != null && _fieldView.Elements.ContainsKey(Model.OldElement))
                {
                    _fieldView.Elements[Model.OldElement].DoDestroy();
                }
                if (_animator != null)
                {
					_animator.Play("Transform");
                }
            }
            else
            {
                IsUpdateSortingOrder = true;
                // SpriteOffset times the fractional row. Row 4 gives 800 before SetSortingOrder
                // adds each renderer's base and the fixed offset.
                SetSortingOrder((int)(SpriteOffset * _prevY));
				_inited = true;
            }
            // CreateBatchSprite runs before SwitchFromDefaultAnimation so that the renderer reset
            // sees the current _batched value.
            CreateBatchSprite(stateManager, model);
            SwitchFromDefaultAnimation();
            _prevDeafultState = false;
            // Buildings get no random idle loop.
            if(!(this is BuildingElementView))
                StartCoroutine(AnimateIdle());
		}

        /// <summary>
        /// For the simple and bonus categories, loads the piece's sprite from the "elements" atlas
        /// into the batch_sprite child. Simple or lined elements in a replay battle use the key
        /// with "_evil" appended. The sprite stays hidden; SwitchBatch shows it only while the
        /// Animator sits in the Default state. When no sprite is found, _batched keeps its earlier
        /// value.
        /// </summary>
        protected virtual void CreateBatchSprite(StateManager stateManager, ElementBase model)
        {
            if(model.Category == "simple" || model.Category == "bonus")
            {
                string subfix = string.Empty;
                if (model.Category == "simple" || model.Type == "lined")
                {
                    if (model.Map.BattleType == GameTypes.ReplayBattle)
                    {
                        subfix += "_evil";
                    }
                }
                var elementAtlas = stateManager.Display.BatchController.GetSprite("elements", model.SpriteKey + subfix);
                if (elementAtlas != null && _mainSprite != null)
                {
                    _mainSprite.sprite = elementAtlas;
					_mainSprite.enabled = false;
					_mainSprite.sortingLayerName = "Element";
                    var contentView = _stateManager.Views.ContentsView[model.SpriteKey + subfix];
					_mainSprite.transform.localPosition = Vector3.zero;
                    _batched = true;
                }
            }
        }

        /// <summary>
        /// Hides every sprite renderer, then turns the batch sprite back on. The batch sprite is
        /// itself in _renderers, so it must be re-enabled after the loop. Renderers of other types,
        /// such as particles, stay as they are.
        /// </summary>
        protected void SwitchToDefaultAnimation()
        {
            if (!_batched)
                return;
            foreach (KeyValuePair<Renderer, int> rend in _renderers)
            {
                if (rend.Key is SpriteRenderer)
                {
                    rend.Key.enabled = false;
                }
            }
            _mainSprite.enabled = true;
        }

        /// <summary>
        /// Turns the batch sprite off and returns each renderer to its remembered default. The
        /// batch sprite's own default is false, so it stays off.
        /// </summary>
        protected void SwitchFromDefaultAnimation()
        {
            if (!_batched)
                return;

            _mainSprite.enabled = false;
            foreach (KeyValuePair<Renderer, int> rend in _renderers)
            {
                rend.Key.enabled = _renderersDefaultActive[rend.Key];
            }
        }

		/// <summary>
		/// "building_drop" plays on every call, and the model's own appear sound plays as well when
		/// it is set.
		/// </summary>
		public void PlayAppear()
		{
			SoundManagerCustom.Instance.PlayFxSound("building_drop", GetChannelType());
			if (!string.IsNullOrEmpty(ModelView.AppearSoundFx))
			{
				_stateManager.SoundManager.PlayFxSound(ModelView.AppearSoundFx, GetChannelType());
			}
            SetState(ElementViewState.Appear);
		}

        public void AddEffect(IncGetDamageBoosterAnimationView incGetDamageBoosterAnimationView)
        {
            EffectBooster = incGetDamageBoosterAnimationView;
        }

        private void StopAnimationElementView()
        {
            StopAllCoroutines();
            
        }

        /// <summary>
        /// Finishes setup for elements that Init left uninitialised, such as bonuses. It recomputes
        /// the row, turns automatic sorting back on and sets _inited. Views that are already
        /// initialised, and merged ones, are left alone.
        /// </summary>
        public void SpecElementInited()
        {
            if (_inited || IsMerge)
                return;
            _prevY = GetRowPosition(transform.localPosition);
            IsUpdateSortingOrder = true;
            SetSortingOrder((int)(SpriteOffset * _prevY));
            _inited = true;
        }

        /// <summary>
        /// Pauses or resumes the position tween, but only while one of this view's own tweens is
        /// marked as running.
        /// </summary>
        public void SetActiveTween(bool enable)
        {
            if (_isTween)
            {
                _tweenPosition.enabled = enable;
            }
        }

		public virtual void TeleportStartInAnimation()
		{
			if (_animator != null)
			{
				_animator.Play("Teleport_In");
			}
		}

        public virtual void TeleportCancelInAnimation()
        {
            if (_animator != null)
            {
                _animator.Play("Teleport_Out");
            }
        }

		/// <summary>
		/// After arrival, the current effect's animation plays if the model has one; otherwise the
		/// piece returns to Default.
		/// </summary>
		public virtual void TeleportEndInAnimation()
		{
            if (Model.CurrentEffect != null)
            {
                SetEffect(Model.CurrentEffect);
            }
            else
            {
                PlayAnyState("Default", false);
            }
		}

		/// <summary>
		/// Stores the destination and fires the in trigger. Without an Animator, the jump happens
		/// at once through TeleportOutAnimation.
		/// </summary>
		public virtual void TeleportInAnimation(int cellTo)
		{
			_teleportCellTo = cellTo;
			if (_animator != null)
			{
				_animator.SetTrigger("Teleport_In");
			}
			else
			{
				TeleportOutAnimation();
			}
		}

		/// <summary>
		/// Moves the piece to the stored cell and fires the out trigger. The target is reset
		/// afterwards, so a repeat call with no new target moves nothing.
		/// </summary>
		public virtual void TeleportOutAnimation()
		{
			if (_teleportCellTo != -1)
			{
				transform.localPosition = TransformIndexToPosition(_teleportCellTo);
				if (_animator != null)
				{
					_animator.SetTrigger("Teleport_Out");
				}
			}
			_teleportCellTo = -1;
		}

		public virtual void TeleportOutEndAnimation()
		{
		}

        /// <summary>
        /// isTrigger chooses between setting an Animator trigger and jumping straight to the named
        /// state. Both do nothing when there is no Animator.
        /// </summary>
        public void PlayAnyState(string state, bool isTrigger = false)
        {
            if (_animator == null)
            {
                return;
            }
            if (isTrigger)
            {
                _animator.SetTrigger(state);
            }
            else
            {
                _animator.Play(state);
            }
        }

        public virtual void PlayDefaultState()
        {
            PlayAnyState("Default", false);
        }

        public void ResetTrigger(string state)
        {
            if (_animator == null)
            {
                return;
            }
            // The trigger is reset only when GetBool reports it as set.
            if (_animator.GetBool(state))
			{
				_animator.ResetTrigger(state);
			}
		}

		/// <summary>
		/// Enters the Destroy state, plays a random destroy sound and any unique sound, then
		/// schedules the pooled cleanup through SafeDestroy.
		/// </summary>
		public void DestroyElement()
		{
			SetDestroyState();
			if (ModelView != null && ModelView.DestroySoundsFx.Count > 0)
			{
				_stateManager.SoundManager.PlayFxSound(GetRandomSound(ModelView.DestroySoundsFx), GetChannelType());
			}

			if (ModelView != null && !string.IsNullOrEmpty(ModelView.UniqueSoundFx))
			{
				_stateManager.SoundManager.PlayFxSound(ModelView.UniqueSoundFx, GetChannelType());
			}
            SafeDestroy();
        }

        /// <summary>
        /// Does nothing for a view that was never initialised or is already cleaned up. Otherwise
        /// DoDestroy runs 5 seconds of scaled time later.
        /// </summary>
        public void SafeDestroy()
        {
            if (!_inited)
                return;
			StartCoroutine(DestroyLate());
		}

		private IEnumerator DestroyLate()
		{
			yield return new WaitForSeconds(5.0f);
			DoDestroy();
		}

        public void SetState(ElementViewState state)
        {
            // The selection sound plays only on entry into Selected, so repeated calls with
            // Selected stay silent.
            if (state == ElementViewState.Selected && CurentState != state)
            {
                _stateManager.SoundManager.PlayFxSound(GetRandomSound(ModelView.SelectedSounds), GetChannelType());
            }
            CurentState = state;
            if (_animator != null)
            {
                _animator.SetTrigger(States[state]);
            }
        }
        public void PlayVictory()
        {
            // Stopping all coroutines ends the idle loop and any pending delayed destroy before
            // Victory fires.
            StopAnimationElementView();
            if (_animator != null)
            {
                _animator.SetTrigger("Victory");
            }
        }
        public void EndPlayVictory()
        {
            if (_animator != null)
            {
                _animator.Play("Default");
            }
        }

		public void SpecialDamage()
		{
            // The fireball effect spawns only when the model has damage cells and is not merged.
            // DamageOnFinished returns it to the pool.
            if (Model == null || Model.AnimationTarget == null || Model.AnimationTarget.DamageCells.Count == 0 || IsMerge)
				return;
			GameObject goAnim = _fieldView.Pool.AddChild(transform.parent.gameObject, "fx_fireballs");
			var FireballsAnim = goAnim.GetComponent<AnimationView>();
			FireballsAnim.Init(_stateManager, new Dictionary<string, object>
			{
				{"field_view", _fieldView},
                {"element_view", this}
			});
			FireballsAnim.OnCallDestroy += DamageOnFinished;
			FireballsAnim.Play();
		}

		public void DamageAnimation()
		{
			StartCoroutine(AnimateDamage());
		}

        /// <summary>
        /// Each renderer gets its base order from Awake plus the given order plus 2500, with 50
        /// more for buildings. A base of 10 at row 3 gives 10 + 600 + 2500 = 3110. An unchanged
        /// order is skipped, so Update can call this every frame.
        /// </summary>
        public void SetSortingOrder(int order)
        {
            if (order != _prevOrder)
            {
                int zOffset = 2500 + (_isBuilding ? 50 : 0);
                foreach (KeyValuePair<Renderer, int> rend in _renderers)
                {
                    rend.Key.sortingOrder = rend.Value + order + zOffset;
                }
                _prevOrder = order;
            }
        }

        /// <summary>
        /// Same formula as SetSortingOrder without a renderer base, for callers that only have a
        /// position. Row 2 of a building gives 400 + 2550 = 2950.
        /// </summary>
        public static int GetSortingOrder(Vector3 pos, bool isBuilding)
        {
            int zOffset = 2500 + (isBuilding ? 50 : 0);
            var position = GetRowPosition(pos);
            return (int)(position * SpriteOffset) + zOffset;
        }

        public void SetSortingLayer(string layer)
        {
            foreach(KeyValuePair<Renderer, int> rend in _renderers)
            {
                rend.Key.sortingLayerName = layer;
            }
        }

        /// <summary>
        /// Puts a tween back to disabled, no delay, 1 second and an ease-in-out curve, and removes
        /// its finish callbacks. Without the clear, a callback from an earlier animation would fire
        /// at the end of the next one.
        /// </summary>
        public void ResetTween(UITweener tweener)
        {
            tweener.enabled = false;
            tweener.delay = 0.0f;
            tweener.duration = 1.0f;
            tweener.onFinished.Clear();
            tweener.ignoreTimeScale = true;
            tweener.animationCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f, 0.0f, 1.0f), new Keyframe(1.0f, 1.0f, 1.0f, 0.0f));

        }

        public void ResetTweens()
        {
            ResetTween(_tweenScale);
            ResetTween(_tweenPosition);
            ResetTween(_tweenRotation);
        }

		/// <summary>
		/// Merged elements get no special effect.
		/// </summary>
		public void DoAnimationEffect()
		{
            if(!IsMerge)
            CreateSpecialEffect();
		}

        /// <summary>
        /// Toggles every renderer without changing the remembered defaults.
        /// </summary>
        public void SetActiveRenderes(bool enabled)
        {
            foreach(var r in _renderers)
            {
                r.Key.enabled = enabled;
            }
        }

        /// <summary>
        /// Also records the new flag as each coal renderer's default, so a later
        /// SwitchFromDefaultAnimation keeps the coal in that state.
        /// </summary>
        public void SetActiveCoalRenderes(bool enabled)
        {
            foreach (var r in _coalRenderers)
            {
                r.enabled = enabled;
                _renderersDefaultActive[r] = enabled;
            }
        }

        public void RemoveModel()
        {
            _model = null;
            ModelView = null;
        }

		/// <summary>
		/// Runs once per use: the _inited guard makes a second call return. The collider, events,
		/// coroutines and timers are stopped before the object goes back to the pool. While a model
		/// is attached, its tasks are credited to the field and it is removed from the field's
		/// Elements map.
		/// </summary>
		public void DoDestroy()
		{
		    if (!_inited)
		        return;
		    _inited = false;
            if (_colliderMain != null)
            {
                _colliderMain.enabled = false;
            }
		    DetachEvents();
		    StopAllCoroutines();
            if(Timers != null)
            {
                foreach (var t in Timers)
                {
                    if (t != null)
                        t.Dispose();
                }
                Timers.Clear();
            }
		    if (_model != null)
		    {
		        _fieldView.IncTasks(Model.Tasks);
		        _fieldView.Elements.Remove(Model);
		    }

		    if (FxEffect != null)
		    {
		        FxEffect.IsPlaySound = IsPlaySound;
		        FxEffect.Stop();
		        FxEffect = null;
		    }
		    if (_fieldView.Pool != null)
		    {
		        _fieldView.Pool.MoveToPool(gameObject);
		    }
		}
	    public void SpecialDestroy()
	    {	        
	        // Destroys only this component and leaves the GameObject and its other components in
	        // place.
	        GameObject.Destroy(this);
	    }

	    /// <summary>
	    /// Entry of an effect applied by an element or booster. It plays the creator-specific entry
	    /// sound, then fires the trigger of the animation entry named after the creator id plus
	    /// "_effect_in". A building creator is keyed by its BaseElement. Clearing _oneShot lets the
	    /// effect's default sound play again. It is skipped while destroying, or when there is no
	    /// animation or no creator.
	    /// </summary>
	    private void SetAnimationEffect(EffectBase currentEffect)
        {
			if (CurentState == ElementViewState.Destroy)
				return;
            if (string.IsNullOrEmpty(currentEffect.AnimationEffect))
            {
                return;
            }

            if (currentEffect.Creater == null && currentEffect.CreaterBooster == null)
            {
                return;
            }
            var createrId = currentEffect.Creater != null 
				? (currentEffect.Creater is BuildingElementBase ? currentEffect.Creater.BaseElement : currentEffect.Creater.Id) 
				: currentEffect.CreaterBooster.Id;
			var effect = _stateManager.Views.Match3View.EffectsView[currentEffect.Id];
            if (effect.EffectInSoundFx.ContainsKey(createrId))
            {
                var sound = effect.EffectInSoundFx[createrId].ToString();
                if (!string.IsNullOrEmpty(sound))
                {
                    _stateManager.SoundManager.PlayFxSound(sound, GetChannelType());
                }
            }
            createrId += "_effect_in";
            _oneShot = false;
            if (_animator != null && _stateManager.Views.AnimationView.Exist(createrId))
            {
                // A queued IdleAlternate trigger is cleared so it cannot take over from the effect
                // animation.
                _animator.ResetTrigger(States[ElementViewState.IdleAlternate]);
                var animationView = _stateManager.Views.AnimationView[createrId];
				string trigger = animationView.Trigger;
                if (!string.IsNullOrEmpty(trigger))
                {
                    _animator.SetTrigger(trigger);
                }
            }
        }

        /// <summary>
        /// At each turn end, a burning element whose effect has one life left fades in its coal
        /// children. Views without coal or without a model ignore the event.
        /// </summary>
        void OnEndTurn(CoreParams cp, IModelParams param)
        {
            if (_coalRenderers.Count == 0 || _model == null)
                return;
            var burnEffect = _model.CurrentEffect as BurnEffect;
            if (burnEffect != null && burnEffect.Life == 1)
            {
                StartCoroutine(AnimateCoal());
            }
        }

        private void AttachEvents()
        {
            if (_map != null)
            {
                _map.Event.Attach(_map.Match3MapEvent.endTurn, OnEndTurn, "*ElementView -> Init");
            }
        }

        /// <summary>
        /// Clears the click and drag subscribers, every tween callback and the end-turn handler, so
        /// a pooled view keeps no link to the old board.
        /// </summary>
        private void DetachEvents()
        {
            OnDragged = null;
            OnClicked = null;
            _tweenScale.onFinished.Clear();
            _tweenPosition.onFinished.Clear();
            _tweenRotation.onFinished.Clear();
            if (_map != null)
            {
                _map.Event.Detach(_map.Match3MapEvent.endTurn, OnEndTurn);
            }
        }

        /// <summary>
        /// Spawns the effect's fx prefab under the field's element root when that content exists,
        /// and tells it whether to appear at once. The fx returns to the pool when it signals
        /// destroy. Only the latest fx is kept in FxEffect.
        /// </summary>
        protected void SetFxEffect(EffectBase currentEffect, bool isImmediately)
        {
            string fxEffect = currentEffect.FxEffect;
            if (string.IsNullOrEmpty(currentEffect.FxEffect))
            {
                return;
            }

            if (_stateManager.Views.ContentsView.Exist(fxEffect))
            {
                GameObject goAnim = _fieldView.Pool.AddChild(_fieldView.ElementsRoot, fxEffect);
                FxEffect = goAnim.GetComponent<AnimationView>();
                FxEffect.Init(_stateManager, new Dictionary<string, object>
			    {
				    {"field_view", _fieldView},
                    {"element_view", this},
					{"effect", currentEffect },
					{"immediately", isImmediately}
			    });

                FxEffect.OnCallDestroy += DamageOnFinished;
                FxEffect.Play();
            }
        }

        /// <summary>
        /// Jumps the Animator straight to the effect's animation state, with no entry trigger.
        /// </summary>
        protected void SetEffect(EffectBase currentEffect)
        {
			if (CurentState == ElementViewState.Destroy)
				return;
			if (string.IsNullOrEmpty(currentEffect.AnimationEffect))
            {
                return;
            }
            var effectAnimation = currentEffect.AnimationEffect;
            _animator.Play(effectAnimation);
        }

		/// <summary>
		/// Only bonus elements spawn the burst.
		/// </summary>
		public virtual void CreateSpecialEffect()
        {
            if(Model is BonusElementBase)
            {
                var goAnim = _fieldView.Pool.AddChild(gameObject, "fx_element_burst", true, false, false);
                var bEffect = goAnim.GetComponent<AnimationView>();
                // Для анимации при взрыве бомбы
                bEffect.Init(_stateManager, new Dictionary<string, object>
			    {
				    {"field_view", _fieldView},
                    {"element_view", this}
                });
                bEffect.OnCallDestroy += DamageOnFinished;
				bEffect.Play();
            }
        }

        /// <summary>
        /// Removes an effect's visuals. A burn removed with no action hides the coal and goes
        /// straight to Default. Any other removal fires EffectOut and plays the effect's exit
        /// sound. Sprite_Front_2 drops 10 orders to undo the raise from CreateEffect, and any
        /// running fx is stopped.
        /// </summary>
        public virtual void DestroyEffect(EffectBase currentEffect, ActionType actionEffect = ActionType.None)
        {
            if (_animator != null && !string.IsNullOrEmpty(currentEffect.AnimationEffect))
            {
                if (currentEffect.Id == "burn" && actionEffect == ActionType.None)
                {
                    SetActiveCoalRenderes(false);
                    _animator.Play("Default");
                }
                else
                {
                    _animator.SetTrigger(States[ElementViewState.EffectOut]);
                    var effect = _stateManager.Views.Match3View.EffectsView[currentEffect.Id];
                    if (!string.IsNullOrEmpty(effect.EffectOutSoundFx))
                    {
                        _stateManager.SoundManager.PlayFxSound(effect.EffectOutSoundFx, GetChannelType());
                    }
                }
            }
            if (_spriteFront2 != null)
            {
                _spriteFront2.sortingOrder -= 10;
            }

            if (!string.IsNullOrEmpty(currentEffect.FxEffect) && FxEffect != null)
            {
                FxEffect.Stop();
                FxEffect = null;
            }
        }

        /// <summary>
        /// An effect with no creator element or booster appears at once: its state plays directly
        /// and its fx starts in immediate mode. With a creator, Sprite_Front_2 rises 10 orders and
        /// the effect enters through the creator-specific trigger.
        /// </summary>
        public virtual void CreateEffect(EffectBase currentEffect)
		{
            if (currentEffect.Creater == null && currentEffect.CreaterBooster == null)
            {
                SetEffect(currentEffect);
                SetFxEffect(currentEffect, true);
                return;
            }
            if (_spriteFront2 != null)
            {
                _spriteFront2.sortingOrder += 10;
            }
	    	SetAnimationEffect(currentEffect);
	    	SetFxEffect(currentEffect, false);
		}

        /// <summary>
        /// Fires the action as a trigger, except "Damage" on buildings. For "Activated" without
        /// hideFx it also plays the activate sound and spawns "fx_" plus the model id, or the
        /// building's BaseElement, beside the element. An element with id "lined" spawns
        /// "fx_lined", the one case that passes true as AddChild's third argument.
        /// </summary>
        public virtual void Activate(FieldView fieldView, string action, bool hideFx = false)
        {
            if (_animator != null)
            {
                if (!(Model is BuildingElementBase) || action != "Damage")
                {
                    _animator.SetTrigger(action);
                }
            }
            if (action == "Activated" && !hideFx)
            {
                string modelId = "fx_" + (Model is BuildingElementBase ? Model.BaseElement : Model.Id);
                if (!string.IsNullOrEmpty(ModelView.ActivateSoundFx))
                {
                    _stateManager.SoundManager.PlayFxSound(ModelView.ActivateSoundFx, GetChannelType());
                }
                if (_stateManager.Views.ContentsView.Exist(modelId))
                {
                    GameObject goAnim = _fieldView.Pool.AddChild(transform.parent.gameObject, modelId, modelId == "fx_lined");
                    var animation = goAnim.GetComponent<AnimationView>();
                    animation.Init(_stateManager, new Dictionary<string, object>
			        {
				        {"field_view", _fieldView},
                        {"element_view", this}
                    });
                    animation.Play();
                }
            }
        }
        /// <summary>
        /// Field listeners are told first. If the batched sprite is showing, the full renderer set
        /// comes back so the Destroy animation is visible, and then the Destroy trigger fires.
        /// </summary>
        protected virtual void SetDestroyState()
        {
			if (Model != null && _fieldView != null && _fieldView.OnElementsDestroy != null)
			{
				_fieldView.OnElementsDestroy(Model);
			}
			
			if(_prevDeafultState)
            {
                SwitchFromDefaultAnimation();
            }
            SetState(ElementViewState.Destroy);
        }

        /// <summary>
        /// Slides the piece to cellIdTo over time seconds. With spring, the curve overshoots to
        /// 115% at 70% of the time and then settles at 100%. isCombinationsShow starts from the
        /// current position instead of from cellIdFrom.
        /// </summary>
        public void ExchangeWith(int cellIdTo, int cellIdFrom, float time, bool isCombinationsShow, bool spring = false)
        {
            var c = new AnimationCurve();
            c.AddKey(new Keyframe(0.0f, 0.0f, 0.0f, 0.0f));
            if (spring)
            {
                c.AddKey(new Keyframe(0.7f, 1.15f, 0.0f, 0.0f));
                c.AddKey(new Keyframe(1.0f, 1.0f, -1.5f, -1.5f));
            }
            else
            {
                c.AddKey(new Keyframe(1.0f, 1.0f, 2.0f, 0.0f));
            }
            ResetTween(_tweenPosition);
            if (isCombinationsShow)
            {
                _tweenPosition.from = transform.localPosition;
                _tweenPosition.duration = time;
            }
            else
            {
                _tweenPosition.from = TransformIndexToPosition(cellIdFrom);
            }
            _tweenPosition.to = TransformIndexToPosition(cellIdTo);
            _tweenPosition.animationCurve = c;
            _tweenPosition.duration = time;
            _tweenPosition.ignoreTimeScale = true;

    	    _isTween = true;
			_tweenPosition.AddOnFinished(() =>
			{
				_isTween = false;
			});
	      
            _tweenPosition.ResetToBeginning();
            _tweenPosition.PlayForward();
        }

        public bool Clickable
        {
            get { return _model.CanAction(ActionType.Switch); }
        }

        /// <summary>
        /// Press handler, ignored while field control is disabled. A press records the start point
        /// and time. A release counts as a click only if the drag flag is still set and less than
        /// half a second has passed; Dragging clears the flag after 15 pixels of movement.
        /// </summary>
        private void OnPress(bool press)
        {
            if (_fieldView == null || !_fieldView.ControlEnabled)
            {
                return;
            }
            if (press)
            {
                _startPos = Input.mousePosition;
                _pressTime = TimeValue.GetUnixTimeDouble();
            }
            else if (_isDragging && OnClicked != null && TimeValue.GetUnixTimeDouble() - _pressTime < 0.5)
            {
                OnClicked(this);
            }

            _isDragging = press;
        }

        /// <summary>
        /// While held, once the pointer has moved more than 15 pixels the gesture becomes one
        /// swipe. The larger axis wins, and ties go vertical. From (100,100) to (120,108) the
        /// pointer moves about 21.5 pixels with dx 20 and dy 8, which is a swipe right.
        /// </summary>
        private void Dragging()
        {
            if (_isDragging)
            {
                var mpos = Input.mousePosition;
                if (Vector2.Distance(_startPos, mpos) > 15.0f)
                {
                    _isDragging = false;
                    float deltax = mpos.x - _startPos.x;
                    float deltay = mpos.y - _startPos.y;
                    if (_startPos.x < mpos.x)
                    {
                        if (Math.Abs(deltay) < Math.Abs(deltax))
                        {
                            CallOnDragged(LinkDirection.Right);
                        }
                        else
                        {
                            CheckVertical(mpos);
                        }
                    }
                    else
                    {
                        if (Math.Abs(deltay) < Math.Abs(deltax))
                        {
                            CallOnDragged(LinkDirection.Left);
                        }
                        else
                        {
                            CheckVertical(mpos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// OnDragged receives this view and the index of the neighbouring cell to swap with.
        /// </summary>
        public event Action<ElementView, int> OnDragged;
        public event Action<ElementView> OnClicked;

        /// <summary>
        /// Looks up the neighbour in the swipe direction. A swap is requested only when a
        /// subscriber exists, both the element and field links exist, the neighbour cell is not
        /// empty and both cells share a dome id. An element that cannot switch shakes in place. A
        /// blocked swipe nudges toward the swipe direction and flashes the dome walls when the dome
        /// ids differ.
        /// </summary>
        private void CallOnDragged(LinkDirection ld)
        {
            var nextIndex = _model.Cell.ElementsLinks[(int)ld];
            if (OnDragged != null && nextIndex != -1 && _model.Cell.FieldLinks[(int)ld] != -1)
            {
                if (_map.NotEmpty(_map[nextIndex]) && _map[nextIndex].UnderTheDomeId == _model.Cell.UnderTheDomeId)
                {
                    if (Clickable)
                    {
                        OnDragged(this, nextIndex);
                    }
                    else
                    {
                        TrySwitchAnimation(null);
                    }
                }
                else 
                {
                    if (_map[nextIndex].UnderTheDomeId != _model.Cell.UnderTheDomeId)
                    {
                        FlashingDome();
                    }
                    TrySwitchAnimation(ld);
                }
            }
            else
            {
                TrySwitchAnimation(ld);
            }
        }

        /// <summary>
        /// Flashes the walls of the first dome booster whose ParentDomeId matches this cell's dome
        /// id. The search stops at that booster even when its view is of another type.
        /// </summary>
        private void FlashingDome()
        {
            foreach (var boo in _fieldView.Boosters)
            {
                var def = boo.Key as DomeBooster;
                if (def != null)
                {
                    if (def.ParentDomeId == Model.Cell.UnderTheDomeId)
                    {
                        var boosterView = boo.Value as DomeBoosterAnimationView;
                        if (boosterView != null)
                        {
                            boosterView.FlashingWalls();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Screen y grows upward, so a pointer above the start point means Up.
        /// </summary>
        private void CheckVertical(Vector3 mpos)
        {
            CallOnDragged(_startPos.y < mpos.y ? LinkDirection.Up : LinkDirection.Down);
        }
        
		/// <summary>
		/// Moves the piece from its source cell to its destination over the record's duration. It
		/// returns 0 in every case.
		/// </summary>
		public float SetAnimationFalling(ActionRecord point)
		{
            if(point.SpecialMove)
            {
                IsUpdateSortingOrder = false;
                SetSortingOrder(300);
            }

			Vector3 fromVector;
			int i;

			if (point.FromCreater)
			{
				i = (point.MoveFromId - Match3Map.Width);
				fromVector = TransformIndexToPosition(i);
				// Pieces from a creator start in row -1 and then 280 units, two cell heights,
				// higher still.
				fromVector += new Vector3(0, 280, 0);
			}
			else
			{
				fromVector = TransformIndexToPosition(point.MoveFromId);
			}

			Vector3 toVector = TransformIndexToPosition(point.MoveToId);
			transform.localPosition = fromVector;

			ResetTween(_tweenPosition);

			AnimationCurve c;

			// The Up curve starts flat and ends steep, so the piece speeds up. Every other
			// direction starts steep and ends flat, so the piece settles into its cell.
			if (point.LinkDirection == LinkDirection.Up)
			{
                c = new AnimationCurve();
                c.AddKey(new Keyframe(0.0f, 0.0f, 0.0f, 0.0f));
                c.AddKey(new Keyframe(1f, 1f, 2.0f, 0.0f));
            }
            else
            {
                c = new AnimationCurve(new Keyframe(0.0f, 0.0f, 2.0f, 2.0f), new Keyframe(1.0f, 1.0f, 0.0f, 0.0f));
            }

			_tweenPosition.from = fromVector;
			_tweenPosition.to = toVector;
			_tweenPosition.animationCurve = c;
			_tweenPosition.duration = point.Duration;
			_tweenPosition.ignoreTimeScale = true;
		    _isTween = true;
			_tweenPosition.AddOnFinished(() =>
			{
				// After a special move, the sorting order is tied to the row again.
				if (point.SpecialMove)
				{
					IsUpdateSortingOrder = true;
                    _prevY = GetRowPosition(transform.localPosition);
                    SetSortingOrder((int)(SpriteOffset * _prevY));
				}
				_isTween = false;
				// On the last move a short bounce plays. The offset in units equals the distance
				// fallen in cells, so 3 cells give an amplitude of 3 over 0.6 of the move's
				// duration. The curve swings below and above the cell and ends at 0, so the piece
				// rests at toVector.
				if (point.LastMove)
				{
					_tweenPosition.from = toVector;
					var maxSize = ((new Vector2(_map[point.MoveToId].Col, _map[point.MoveToId].Row) - new Vector2(_map[point.MoveFromId].Col, _map[point.MoveFromId].Row)).magnitude);
					var diff = maxSize;
					_tweenPosition.duration = point.Duration * 0.6f;
					_tweenPosition.to = toVector + new Vector3(0, -diff);
					_tweenPosition.animationCurve = new AnimationCurve(
						new Keyframe(0, 0, 6.252f, 6.252f),
						new Keyframe(0.14f, 0.864f, 0.03f, 0.03f),
						new Keyframe(0.5f, -0.799f, -0.019f, -0.019f),
						new Keyframe(0.677f, -0.107f, 2.315f, 2.315f),
						new Keyframe(1, 0, -0.562f, -0.562f));

					_tweenPosition.ResetToBeginning();
					_tweenPosition.PlayForward();
					// The sound variant grows with fall distance and stops at 3. 1 cell gives
					// basic_fall_1, 2 or 3 cells give basic_fall_2, and 4 or more give
					// basic_fall_3.
					var fall = Mathf.Min((int)(maxSize) / 2, 2) + 1;
                    _stateManager.SoundManager.PlayFxSound("basic_fall_" + fall, GetChannelType());
				}
			}, true);

			_tweenPosition.ResetToBeginning();
			// For Up moves the tween is lengthened by time = StartSpeed / Acelerate, its start is
			// pushed 140·Acelerate·time²/2 units up, and playback begins at factor time /
			// (Duration + time). With StartSpeed 2 and Acelerate 4, time is 0.5, the shift is 70
			// units and the start factor is 0.5 / (Duration + 0.5).
			if (point.LinkDirection == LinkDirection.Up)
			{
				float time = Model.StartSpeed / Model.Acelerate;
				float pr = Model.Acelerate * time * time/2;
				_tweenPosition.duration = point.Duration + time;
				_tweenPosition.from += new Vector3(0, 140f, 0) * pr;
				_tweenPosition.tweenFactor = time / (point.Duration + time);
			}
			_tweenPosition.PlayForward();
			return 0;
        }
        /// <summary>
        /// First step of AnimateDamage. The piece hops 53.9 units up in 0.1 s with TweenDown
        /// chained, and tilts by half of ±15 degrees. Shadows hide 0.1 s later through a timer.
        /// </summary>
        public void StartDamageAnimation()
        {
            ResetTween(_tweenPosition);
            ResetTween(_tweenRotation);
            IsUpdateSortingOrder = false;
            foreach (KeyValuePair<Renderer, int> rend in _renderers)
            {
                if (rend.Key.name == "Shadow")
                {
                    var shadRend = rend.Key;
                    Timers.Add(Timer.Create(0.1f, () => {
                        if (shadRend != null)
                            shadRend.enabled = false;
                    }));
                }
            }

            _isTween = true;
         
            var vec = TransformIndexToPosition(Model.AnimationTarget.TargetCell.Id) - TransformIndexToPosition(Model.Cell.Id);
            var distance = vec.magnitude;

            int piecesTowardTarget = 0;

            foreach (var cell in Model.Chain)
            {
                var curVec = TransformIndexToPosition(Model.AnimationTarget.TargetCell.Id) - TransformIndexToPosition(cell);
                var curDist = curVec.magnitude;

                if (distance > curDist)
                    piecesTowardTarget++;
            }

            // Counts the chain cells that are not closer to the target than this element. In a
            // straight chain of three, the nearest piece gets 3 and a delay of 0.1 + 0.198 s, and
            // the farthest gets 1 and 0.166 s, so farther pieces start sooner.
            var distanceDelay = Model.Chain.Count - piecesTowardTarget;

            _tweenPosition.animationCurve = new AnimationCurve(new Keyframe(0, 0, 1.0f, 1.0f), new Keyframe(1.0f, 1.0f, 1.0f, 1.0f));
            _tweenPosition.from = TransformIndexToPosition(Model.Cell.Id);
            _tweenPosition.to = _tweenPosition.from + new Vector3(0f, 53.9f, 0);
            _tweenPosition.delay = 0.1f + 0.066f * distanceDelay;
            _tweenPosition.duration = 0.1f;
            _tweenPosition.AddOnFinished(TweenDown);
            _tweenPosition.ResetToBeginning();

            // The target element's Center is in cells; multiplying by 140 turns it into an offset
            // in units.
            var targetPositionCenter = new Vector3(140 * Model.AnimationTarget.TargetElement.Center[0], 140 * Model.AnimationTarget.TargetElement.Center[1]);
            Vector2 dir = (TransformIndexToPosition(Model.Cell.Id) + new Vector3(0f, 62.3f, 0)
                        - (TransformIndexToPosition(Model.AnimationTarget.TargetCell.Id) + targetPositionCenter)).normalized;
            var angleDeg = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

            int randomDir = 0;
            // Only diagonal directions tilt, that is, when the rounded angle is not a multiple of
            // 90. Angles in (0,90] or [-90,0) give 15 and the rest give -15. At 45 degrees this is
            // 15, and the rotation target becomes -7.5.
            if (Mathf.RoundToInt(angleDeg) % 90 != 0)
            {
                if (angleDeg > 0)
                {
                    randomDir = angleDeg <= 90 ? 15 : -15;
                }
                else
                {
                    randomDir = angleDeg >= -90 ? 15 : -15;
                }
            }

            _tweenRotation.animationCurve = new AnimationCurve(new Keyframe(0, 0, 0.0f, 1.0f), new Keyframe(1, 1, 1.0f, 0.0f));
            _tweenRotation.from = Vector3.zero;
            _tweenRotation.to = new Vector3(0, 0, -randomDir * 0.5f);
            _tweenRotation.delay = 0.17f + 0.066f * distanceDelay;
            _tweenRotation.duration = 0.2f;
            _tweenRotation.ResetToBeginning();

            _tweenPosition.PlayForward();
            _tweenRotation.PlayForward();
        }

        /// <summary>
        /// Continues from where the last position tween ended and rises another 8.4 units (140 ×
        /// 0.06) in 0.066 s.
        /// </summary>
        private void TweenDown()
        {
            ResetTween(_tweenPosition);
            _tweenPosition.from = _tweenPosition.to;
            _tweenPosition.to = _tweenPosition.from + new Vector3(0f, 140f * 0.06f, 0);
            _tweenPosition.animationCurve = new AnimationCurve(new Keyframe(0, 0, 0.0f, 1.0f), new Keyframe(1, 1, 1.0f, 0.0f));
            _tweenPosition.duration = 0.066f;
            _tweenPosition.ResetToBeginning();
            _tweenPosition.PlayForward();
        }

        /// <summary>
        /// Wind-up: the piece pulls back 28 units (140 × 0.2) directly away from the target point
        /// in 0.1 s. When the hit will fail, the target's fx plays "Effect_Activate" with the
        /// shield deflect sound.
        /// </summary>
        private void PrepareDamage()
        {
            ResetTween(_tweenPosition);

            var targetPositionCenter = new Vector3(140 * Model.AnimationTarget.TargetElement.Center[0], 140 * Model.AnimationTarget.TargetElement.Center[1]);
            var damageDirection = (TransformIndexToPosition(Model.Cell.Id) + new Vector3(0f, 62.3f, 0)
                                   - (TransformIndexToPosition(Model.AnimationTarget.TargetCell.Id) + targetPositionCenter)).normalized;
            _tweenPosition.from = _tweenPosition.to;
            _tweenPosition.to = _tweenPosition.from + damageDirection * 140 * 0.2f;
            _tweenPosition.animationCurve = new AnimationCurve(new Keyframe(0, 0, 3.0f, 3.0f), new Keyframe(1, 1, 0.0f, 0.0f));
            _tweenPosition.delay = 0;
            _tweenPosition.duration = 0.1f;
            _tweenPosition.ResetToBeginning();
            _tweenPosition.PlayForward();

            if(Model.AnimationTarget.isFail)
            {
                AnimationView shieldSparkle = _fieldView.Elements[Model.AnimationTarget.TargetElement].FxEffect;
                if(shieldSparkle != null)
                {
                    shieldSparkle.PlayAnyState("Effect_Activate");
                    _stateManager.SoundManager.PlayFxSound("effect_shield_deflect", GetChannelType());
                }
            }
        }
        /// <summary>
        /// Order 3000 draws the projectile above the board; automatic sorting is already off. The
        /// piece tilts ±15 degrees by the same quadrant rule, then flies to the target's centre in
        /// 0.13 s on an accelerating curve.
        /// </summary>
        private void DamageHit()
        {
            ResetTween(_tweenPosition);
            ResetTween(_tweenRotation);
			SetSortingOrder(3000);

            var targetPositionCenter = new Vector3(140 * Model.AnimationTarget.TargetElement.Center[0], 140 * Model.AnimationTarget.TargetElement.Center[1]);
            var damageDirection = (_tweenPosition.to
                                        - (TransformIndexToPosition(Model.AnimationTarget.TargetCell.Id) + targetPositionCenter)).normalized;
            var angleDeg = Mathf.Atan2(damageDirection.y, damageDirection.x) * Mathf.Rad2Deg;

            int randomDir = 0;
            if (Mathf.RoundToInt(angleDeg) % 90 != 0)
            {
                if (angleDeg > 0)
                {
                    randomDir = angleDeg <= 90 ? 15 : -15;
                }
                else
                {
                    randomDir = angleDeg >= -90 ? 15 : -15;
                }
            }
            angleDeg = randomDir;
			
			_tweenRotation.animationCurve = new AnimationCurve(new Keyframe(0, 0, 1.0f, 1.0f), new Keyframe(1.0f, 1.0f, 1.0f, 0.0f));
            _tweenRotation.from = _tweenRotation.to;
            _tweenRotation.to = new Vector3(0, 0, angleDeg);
            _tweenRotation.duration = 0.13f;
            _tweenRotation.ResetToBeginning();

            _tweenPosition.from = _tweenPosition.to;
            _tweenPosition.to = TransformIndexToPosition(Model.AnimationTarget.TargetCell.Id) + targetPositionCenter;
            _tweenPosition.animationCurve = new AnimationCurve(new Keyframe(0, 0, 0.0f, 0.0f), new Keyframe(1, 1, 3.23f, 3.23f));
            _tweenPosition.duration = 0.13f;
            _tweenPosition.ResetToBeginning();

            _tweenRotation.PlayForward();
            _tweenPosition.PlayForward();
        }
        /// <summary>
        /// Last step of the damage run. It clears the callbacks, restores the scale, plays the
        /// destroy and unique sounds, then calls DestroyElement for the Destroy state and the
        /// delayed cleanup.
        /// </summary>
        private void FinishTweenDamage()
        {
            _tweenPosition.onFinished.Clear();
            transform.localScale = Vector3.one;
            if (ModelView.DestroySoundsFx.Count > 0)
            {
                _stateManager.SoundManager.PlayFxSound(GetRandomSound(ModelView.DestroySoundsFx), GetChannelType());
            }

            if (!string.IsNullOrEmpty(ModelView.UniqueSoundFx))
            {
                _stateManager.SoundManager.PlayFxSound(ModelView.UniqueSoundFx, GetChannelType());
            }
            _isTween = false;
            DestroyElement();
        }

        /// <summary>
        /// Rebound for a failed hit. The piece reverses its last flight direction and travels 80%
        /// of that length in 0.2 s while spinning 50 degrees further.
        /// </summary>
        private void FinishTweenFailDamage()
        {
            ResetTween(_tweenPosition);
            ResetTween(_tweenRotation);

            var damageDirection = _tweenPosition.to - _tweenPosition.from;
            Vector2 dir = damageDirection.normalized;
            float deltaLength = (_tweenPosition.to - _tweenPosition.from).magnitude;

            var angleDeg = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            angleDeg += 180f;   // заворачиваем другую сторону
            // After adding 180 degrees the angle lies in (0,360], so the test reduces to 80 <
            // angle < 100. Near-vertical rebounds turn 20 to 49 degrees away from vertical, since
            // the integer Range excludes its maximum; 85 becomes 36 to 65. At exactly 90 a random
            // side is chosen.
            if (angleDeg > 0 && angleDeg > 80f && angleDeg < 100f && angleDeg < 180f)   // проверяем, не хотим ли мы такой тупой отскок
            {
                if (angleDeg > 90f)
                {
                    angleDeg += UnityEngine.Random.Range(20, 50);
                }
                else if (angleDeg < 90f)
                {
                    angleDeg -= UnityEngine.Random.Range(20, 50);
                }
                else
                {
                    int randomDir = UnityEngine.Random.Range(0, 2);
                    if (randomDir == 0)
                    {
                        angleDeg += UnityEngine.Random.Range(20, 50);
                    }
                    else
                    {
                        angleDeg -= UnityEngine.Random.Range(20, 50);
                    }
                }
            }

            var animatDir = new Vector3(Mathf.Cos(angleDeg * Mathf.Deg2Rad), Mathf.Sin(angleDeg * Mathf.Deg2Rad), 0) * deltaLength * 0.8f;

            _tweenRotation.animationCurve = new AnimationCurve(new Keyframe(0, 0, 1.0f, 1.0f), new Keyframe(1.0f, 1.0f, 1.0f, 1.0f));
            _tweenRotation.from = _tweenRotation.to;            // continue projectile rotation by pos
            // Angles above 90 spin 50 degrees one way; all others spin 50 degrees the other way.
            _tweenRotation.to = _tweenRotation.from + new Vector3(0, 0, angleDeg > 90f ? 50 : -50);
            _tweenRotation.duration = 0.15f;
            _tweenRotation.ResetToBeginning();

            _tweenPosition.from = _tweenPosition.to;
            _tweenPosition.to = _tweenPosition.from + animatDir;
            _tweenPosition.animationCurve = new AnimationCurve(new Keyframe(0, 0, 2.0f, 2.0f), new Keyframe(1.0f, 1.0f, 0.0f, 0.0f));
            _tweenPosition.duration = 0.2f;
            _tweenPosition.ResetToBeginning();

            _tweenRotation.PlayForward();
            _tweenPosition.PlayForward();
        }

        public void PlayDefaultEffectSound()
        {
            // A one-shot effect sets the latch, so later calls stay silent until
            // SetAnimationEffect clears it.
            if (Model != null && Model.CurrentEffect != null && !_oneShot)
            {
                var effect = _stateManager.Views.Match3View.EffectsView[Model.CurrentEffect.Id];
                if (!string.IsNullOrEmpty(effect.EffectDefaultSoundFx))
                {
                    if (effect.OneShot)
                    {
                        _oneShot = true;
                    }

                    _stateManager.SoundManager.PlayFxSound(effect.EffectDefaultSoundFx, GetChannelType());
                }
            }
        }

        public void PlayDefaultSound()
        {
            if (ModelView == null)
            {

                return;
            }
            if (!string.IsNullOrEmpty(ModelView.DefaultSoundFx))
            {
                _stateManager.SoundManager.PlayFxSound(ModelView.DefaultSoundFx, GetChannelType());
            }
        }

        /// <summary>
        /// Shared finish handler for spawned fx views. It unsubscribes itself and returns the
        /// view's object to the field pool.
        /// </summary>
        private void DamageOnFinished(AnimationView sender)
        {
            sender.OnCallDestroy -= DamageOnFinished;
            if (_fieldView != null && _fieldView.Pool != null)
            {
                _fieldView.Pool.MoveToPool(sender.gameObject);
            }
        }

        /// <summary>
        /// Spawns hit particles under the element root and plays the building hit sound.
        /// </summary>
        public void ParticlesHit()
        {
            GameObject goAnim = _fieldView.Pool.AddChild(_fieldView.ElementsRoot, "fx_damage_hit");
            var hitView = goAnim.GetComponent<AnimationView>();
            hitView.Init(_stateManager, new Dictionary<string, object>
			{
				{"field_view", _fieldView},
                {"element_view", this}
			});
            hitView.OnCallDestroy += DamageOnFinished;
            hitView.Play();
            _stateManager.SoundManager.PlayFxSound("building_hit", GetChannelType());
        }

        /// <summary>
        /// Shakes the piece to show a refused move. It is skipped on building, crater or geomancer
        /// cells, or while the position tween runs. The curve alternates sign with shrinking peaks
        /// of 1, 0.85, 0.65 and 0.5 and ends at 0, so the piece returns to its start.
        /// </summary>
        public void TrySwitchAnimation(LinkDirection? linkDirection = null)
        {
            if (_map.IsAnyBuilding(Model.Cell) || _map.IsTypeOf(_model.Cell, "m_crater") || _map.IsTypeOf(_model.Cell, "geomancer_effect") || _tweenPosition.enabled)
            {
                return;
            }

            var fromPosition = transform.localPosition;
            ResetTween(_tweenPosition);
            _tweenPosition.animationCurve = new AnimationCurve(
                    new Keyframe(0, 0, 11f, 11f),
                    new Keyframe(0.125f, 1, 0, 0),
                    new Keyframe(0.25f, -1, 0, 0),
                    new Keyframe(0.375f, 0.85f, 0, 0),
                    new Keyframe(0.5f, -0.85f, 0, 0),
                    new Keyframe(0.625f, 0.65f, 0, 0),
                    new Keyframe(0.75f, -0.65f, 0, 0),
                    new Keyframe(0.875f, 0.5f, 0, 0),
                    new Keyframe(1, 0f, -4, -4));

            _tweenPosition.from = fromPosition;
            _tweenPosition.ignoreTimeScale = true;
            _tweenPosition.duration = 0.5775f;

            var isShifted = false;
            // With a direction, the shake runs 12 units along the swipe axis.
            if (linkDirection != null)
            {
                switch (linkDirection.Value)
                {
                    case LinkDirection.Up:
                        _tweenPosition.to = fromPosition + new Vector3(0, 12f, 0);
                        isShifted = true;
                        break;
                    case LinkDirection.Down:
                        _tweenPosition.to = fromPosition + new Vector3(0, -12f, 0);
                        isShifted = true;
                        break;
                    case LinkDirection.Left:
                        _tweenPosition.to = fromPosition + new Vector3(-12f, 0f, 0);
                        isShifted = true;
                        break;
                    case LinkDirection.Right:
                        _tweenPosition.to = fromPosition + new Vector3(12f, 0f, 0);
                        isShifted = true;
                        break;
                }
            }
            // Without a direction, the shake is 15 units horizontal, plus a rotation wiggle that
            // stops when the tween ends.
            if (!isShifted)
            {
                _tweenPosition.to = fromPosition + new Vector3(-15, 0, 0);
                var wiggle = GetComponent<Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom.WiggleAnimation>() ??
                             gameObject.AddComponent<Assets.game.views.Field.AnimationViews.EffectsAnimation.Custom.WiggleAnimation>();
                wiggle.Init(new Vector3(0, 0, 5), transform.localPosition, 15);
                _tweenPosition.AddOnFinished(wiggle.Stop);
            }

            _tweenPosition.ResetToBeginning();
            _tweenPosition.PlayForward();
            _stateManager.SoundManager.PlayFxSound(GetRandomSound(_stateManager.Views.Match3View.GlobalBan), GetChannelType());
        }

        /// <summary>
        /// Returns an empty string for a null or empty list. Otherwise Range(0, n × 100) / 100
        /// picks each index from 0 to n - 1 with equal odds: for 3 sounds, the values 0 to 299 map
        /// to indices 0, 1 and 2.
        /// </summary>
        private string GetRandomSound(List<string> sounds)
        {
            if (sounds == null || sounds.Count == 0)
            {
                return string.Empty;
            }
            return sounds[UnityEngine.Random.Range(0, sounds.Count * 100) / 100];
        }

        /// <summary>
        /// Nudges the piece 30% of the way toward the other cell, back, half as far again and back,
        /// over 0.5 s, ending at the start cell.
        /// </summary>
        public void HintAnimation(int cellIdFrom, int cellIdTo)
        {
            ResetTween(_tweenPosition);
            _tweenPosition.animationCurve = new AnimationCurve(
                    new Keyframe(0.0f, 0.0f, 2.0f, 2.0f),
                    new Keyframe(0.25f, 1.0f, 0, 0),
                    new Keyframe(0.5f, 0.0f, 0, 0),
                    new Keyframe(0.75f, 0.5f, 0, 0),
                    new Keyframe(1, 0f, -2.0f, -2.0f));

            _tweenPosition.from = TransformIndexToPosition(cellIdFrom);
            _tweenPosition.to = Vector3.Lerp(_tweenPosition.from, TransformIndexToPosition(cellIdTo), 0.3f);
            _tweenPosition.duration = 0.5f;
			
			_isTween = true;
			_tweenPosition.AddOnFinished(() =>
			{
				_isTween = false;
			});
			
			_tweenPosition.ResetToBeginning();
            _tweenPosition.PlayForward();
        }

        /// <summary>
        /// Flies the piece into its combine target cell and destroys it on arrival, after notifying
        /// destroy listeners. The sorting order is fixed at 500 for the flight.
        /// </summary>
        public void CombineAnimation()
        {
			if (Model != null && _fieldView != null && _fieldView.OnElementsDestroy != null) 
			{
				_fieldView.OnElementsDestroy(Model);
			}

            IsUpdateSortingOrder = false;
            SetSortingOrder(500);

            _isTween = true;

            ResetTween(_tweenPosition);

            // The curve dips to -0.05 at 85%, a small pull back, before snapping onto the target.
            _tweenPosition.animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(0.85f, -0.05f, 2f, 2f), new Keyframe(1, 1, 2.0f, 0.0f));

            float deltaLength = 0f;

            if(Model.CombineElement != null && Model.CombineElement.TargetCell != null)
            {
                deltaLength = ((new Vector2(Model.Cell.Col, Model.Cell.Row) - new Vector2(Model.CombineElement.TargetCell.Col, Model.CombineElement.TargetCell.Row)).magnitude);
                _tweenPosition.to = TransformIndexToPosition(Model.CombineElement.TargetCell.Id);
            }
            else
            {
                _tweenPosition.to = TransformIndexToPosition(Model.Cell.Id);
            }
            _tweenPosition.from = TransformIndexToPosition(Model.Cell.Id);
            
            // Duration is sqrt(60·d)/30 and delay is (3 − d)·0.1 − 0.1 for a distance d in cells.
            // d = 1 gives about 0.26 s after 0.1 s, and d = 2 gives about 0.37 s with no delay.
            // With no target, d is 0, giving no travel after a 0.2 s delay.
            _tweenPosition.duration = Mathf.Sqrt(60 * deltaLength) / 30f;

            _tweenPosition.ignoreTimeScale = true;
            _tweenPosition.delay = (3.0f - deltaLength) * 0.1f - 0.1f;
			_tweenPosition.AddOnFinished(() =>
			{
				_isTween = false;
                DoDestroy();
            });

			var deltaTween = (_tweenPosition.to - _tweenPosition.from).normalized;
			var dirAngle = Mathf.Atan2(deltaTween.y, deltaTween.x) * Mathf.Rad2Deg;
			
			float randomDir = 0f;
			// Only exactly horizontal moves swing 30 degrees out and back; every other direction
			// gets no rotation.
			if (dirAngle == 0f)
			{
				randomDir = 30.0f;
			}
			else if (dirAngle == 180f)
			{
				randomDir = -30.0f;
			}

            ResetTween(_tweenRotation);
			_tweenRotation.animationCurve = new AnimationCurve(
				new Keyframe(0, 0, 0.0f, 1.0f),
				new Keyframe(0.5f, 1.0f, 0.0f, 0.0f),
				new Keyframe(1.0f, 0.0f, -1.0f, -1.0f));
			_tweenRotation.from = Vector3.zero;
			_tweenRotation.to = new Vector3(0, 0, randomDir);
			_tweenRotation.delay = _tweenPosition.delay;
			_tweenRotation.duration = 0.3f;
			_tweenRotation.ignoreTimeScale = true;
			_tweenRotation.ResetToBeginning();
			_tweenRotation.PlayForward();

            _tweenPosition.ResetToBeginning();
            _tweenPosition.PlayForward();
        }

		/// <summary>
		/// After a random 2 to 25 s wait, loops every 5 to 15 s with a 10% chance per pass of
		/// firing IdleAlternate. The idle sound plays only with the alternate idle and only when
		/// the counter is a multiple of 8. Because it resets on play, two idle sounds are at least
		/// 8 passes apart. The loop ends only through StopAllCoroutines.
		/// </summary>
		private IEnumerator AnimateIdle()
		{
		    yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 25f));
            int count = 0;
			while (true)
			{
				int alternateIdle = UnityEngine.Random.Range(0, 100) < 10 ? 1 : 0;
				if (alternateIdle == 1 && _animator != null)
				{
					_animator.SetTrigger(States[ElementViewState.IdleAlternate]);
				    if (ModelView != null && !string.IsNullOrEmpty(ModelView.IdleSoundFx))
				    {
				        if (count % 8 == 0)
				        {
				            count = 0;
				            _stateManager.SoundManager.PlayFxSound(ModelView.IdleSoundFx, GetChannelType());
				        }
				    }
				}
                count++;
				var time = UnityEngine.Random.Range(5f, 15f);
				yield return new WaitForSeconds(time);
			}
		}

		/// <summary>
		/// Each coal renderer starts transparent and enabled. Its alpha then follows elapsed / 2
		/// each frame, so it is 0.5 after 1 s of scaled time. The original alpha is not put back,
		/// and the loop stops once 2 s have passed.
		/// </summary>
		private IEnumerator AnimateCoal()
		{
			var coalColors = new Dictionary<SpriteRenderer, Color>();
			foreach (var rend in _coalRenderers)
			{
				var sprRenderer = rend as SpriteRenderer;
				coalColors[sprRenderer] = sprRenderer.color;
				Color sprColor = sprRenderer.color;
				sprColor.a = 0.0f;
				sprRenderer.color = sprColor;
				rend.enabled = true;
			}
			
			var coalAnimationTime = 2f;
			var currentAnimTime = 0f;
			while (currentAnimTime < coalAnimationTime) {
				foreach (var pair in coalColors) {
				    var itemColor = pair.Value;
					itemColor.a = currentAnimTime / coalAnimationTime;
					pair.Key.color = itemColor;
				}
				currentAnimTime += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
		}

        /// <summary>
        /// Runs the steps in order, waiting after each until the position tween is disabled: hop,
        /// rise, wind-up, hit, the rebound only on a failed hit, and finish.
        /// </summary>
        private IEnumerator AnimateDamage()
        {
            List<System.Action> animState = new List<System.Action>();
            animState.Add(StartDamageAnimation);
            animState.Add(TweenDown);
            animState.Add(PrepareDamage);
            animState.Add(DamageHit);

            if (Model.AnimationTarget.isFail)
            {
                animState.Add(FinishTweenFailDamage);
            }

            animState.Add(FinishTweenDamage);

            foreach (var action in animState)
            {
                action(); // Change pos

				while (_tweenPosition.enabled)
				{
					yield return new WaitForEndOfFrame();
				}
            }
        }

		/// <summary>
		/// Runs once per object, so the results survive pooling. It gathers every child renderer,
		/// including inactive ones, with its base order and enabled flag, and finds the named
		/// children. It makes sure a batch_sprite child exists 75 units below centre with base
		/// order 10, and adds any missing tween components, disabled.
		/// </summary>
		private void Awake ()
		{
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            _colliderMain = GetComponent<Collider>();
            foreach (Renderer rend in renderers)
            {
                ParticleSystemLayer psl = rend.gameObject.GetComponent<ParticleSystemLayer>();
                if (psl != null)
                {
                    psl.Init();
                }
                _renderers[rend] = rend.sortingOrder;
                if (rend.gameObject.name == "Sprite_Front_2")
                {
                    _spriteFront2 = rend as SpriteRenderer;
                }
                if (rend.gameObject.name == "Coal")
                {
                    _coalRenderers.Add(rend);
                }
                _renderersDefaultActive[rend] = rend.enabled;
            }

            var batchSpriteName = "batch_sprite";
            {
                var spriteChild = transform.FindChild(batchSpriteName);
                GameObject sprite = null;
                if (spriteChild == null)
                {
                    sprite = NGUITools.AddChild(gameObject);
                    sprite.name = batchSpriteName;
                    _mainSprite = sprite.AddComponent<SpriteRenderer>();
                    _mainSprite.enabled = false;
                }
                else
                {
                    sprite = spriteChild.gameObject;
                    _mainSprite = sprite.GetComponent<SpriteRenderer>();
                    _mainSprite.enabled = false;
                }
                sprite.transform.localPosition = new Vector3(0f, -75f, 0f);
                _mainSprite.sortingOrder = 10;
                _renderers[_mainSprite] = _mainSprite.sortingOrder;
                _renderersDefaultActive[_mainSprite] = false;

                _animator = GetComponent<Animator>();
                _tweenPosition = GetComponent<TweenPosition>() ?? gameObject.AddComponent<TweenPosition>();
                _tweenPosition.ignoreTimeScale = true;
                _tweenPosition.enabled = false;
                _tweenRotation = GetComponent<TweenRotation>() ?? gameObject.AddComponent<TweenRotation>();
                _tweenRotation.ignoreTimeScale = true;
                _tweenRotation.enabled = false;

                _tweenScale = GetComponent<TweenScale>() ?? gameObject.AddComponent<TweenScale>();
                _tweenScale.ignoreTimeScale = true;
                _tweenScale.enabled = false;
            }
		}

		void Update()
        {
			// Uninitialised views skip sorting, batch switching and drag handling.
			if (!_inited)
					return;
            OnUpdate();
			if (IsUpdateSortingOrder)
            {
                _prevY = GetRowPosition(transform.localPosition);
                SetSortingOrder((int)(SpriteOffset * _prevY));
            }
            Dragging();
        }

        private void OnDestroy()
        {
            _model = null;
            ModelView = null;
        }
        
        protected void SwitchBatch(string name)
        {
            if (!_batched || _animator == null)
                return;
            var curDefault = _animator.GetCurrentAnimatorStateInfo(0).IsName(name);

            if (curDefault != _prevDeafultState)
            {
                _prevDeafultState = curDefault;
                if (curDefault)
                {
                    SwitchToDefaultAnimation();
                }
                else
                {
                    SwitchFromDefaultAnimation();
                }
            }
        }

        /// <summary>
        /// Subclasses override this to watch other Animator state names.
        /// </summary>
        protected virtual void OnUpdate()
        {
            SwitchBatch("Default");
        }
        /// <summary>
        /// Converts a cell index to its local centre on a grid of 140-unit cells centred on the
        /// origin. Column 0 has x = 70 − 70·Width, and row 0 has y = 70·Height − 70. Negative
        /// indices land in row -1 above the board with the column wrapped: −Width maps to column 0
        /// and −1 maps to the last column.
        /// </summary>
        public static Vector3 TransformIndexToPosition(int cellId)
		{
            int mod = Math.Abs(cellId) % Match3Map.Width;
            if (cellId < 0) mod = (Match3Map.Width - mod) % Match3Map.Width;
            int div = (cellId >= 0 ? cellId / Match3Map.Width : -1);
			float width = 140f * Match3Map.Width / 2.0f;
			float height = 140f * Match3Map.Height / 2.0f;
			float x = mod * 140f - width + 70;
			float y = -div * 140f + height - 70;
			Vector3 pos = new Vector3(x, y, 0);
			return pos;
		}
		/// <summary>
		/// Same mapping, taking a fractional column and row directly.
		/// </summary>
		public static Vector3 TransformColRowToPosition(Vector2 colRow)
		{
			var width = 140f * Match3Map.Width / 2.0f;
			var height = 140f * Match3Map.Height / 2.0f;
			var x = colRow.x * 140f - width + 70;
			var y = -colRow.y * 140f + height - 70;
			var pos = new Vector3(x, y, 0);
			return pos;
		}

	    /// <summary>
	    /// Inverse of TransformIndexToPosition. It rounds to the nearest column and row and returns
	    /// -1 for points outside the board.
	    /// </summary>
	    public static int TransformPositionToIndex(Vector3 pos)
	    {
	        var x1 = pos.x;
	        var y2 = pos.y;
	        var width = 140f * Match3Map.Width / 2.0f;
			var height = 140f * Match3Map.Height / 2.0f;
			var mod = Mathf.RoundToInt((x1 + width - 70) / 140f);
			if (mod > Match3Map.Width - 1 || mod < 0) return -1;
			var div = Mathf.RoundToInt((-y2 + height - 70) / 140f);
			if (div > Match3Map.Height - 1 || div < 0) return -1;
			var index = div * Match3Map.Width + mod;
	        return index;
	    }

		/// <summary>
		/// Fractional row of a position. The centre of row 0 gives 0, and a point 70 units lower
		/// gives 0.5.
		/// </summary>
		public static float GetRowPosition(Vector3 pos)
		{
			var y2 = pos.y;
			var height = 140f * Match3Map.Height / 2.0f;
			var div = (-y2 + height - 70) / 140f;
			return div;
		}

		/// <summary>
		/// Returns the four edges of the cell's square, clockwise from the top-left corner, each
		/// Vector4 holding (x1, y1, x2, y2).
		/// </summary>
		public static List<Vector4> GetSquareVectors(int cellId)
        {
            Vector3 Center = TransformIndexToPosition(cellId);
            List<Vector4> sqs = new List<Vector4>();
            Vector3 v1 = Center + new Vector3(-70f, 70f);
            Vector3 v2 = Center + new Vector3(70f, 70f);
            Vector3 v3 = Center + new Vector3(70f, -70f);
            Vector3 v4 = Center + new Vector3(-70f, -70f);
            sqs.Add(new Vector4(v1.x, v1.y, v2.x, v2.y));
            sqs.Add(new Vector4(v2.x, v2.y, v3.x, v3.y));
            sqs.Add(new Vector4(v3.x, v3.y, v4.x, v4.y));
            sqs.Add(new Vector4(v4.x, v4.y, v1.x, v1.y));
            return sqs;
        }
    }
}
