/*
 * Shows how full a storage building is, and when it is destroyed in a non-replay battle, sends the
 * stored resources flying to the UI. Init first copies the fullness renderers and sprite lists
 * from a UiStorageBuildingView on the same object. It then computes a sprite index from the
 * battle's resource amounts, applies the matching fill and outline sprites, and adds the matching
 * particle effect. SetDestroyState spawns a pooled collected-resources animation for gold and food
 * storages, and that animation returns itself to the pool when it finishes.
 */
using Assets.game.match3.model;
using Assets.game.match3.model.elements;
using System.Collections.Generic;
using UnityEngine;
using Assets.game.modelsView.content;
using Assets.framework.models.pvp_maps;
using Assets.game.modelsView.resources;
using Assets.AssetLib;
using Assets.game.stateManager;
using Assets.game.views.Field;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Builder.Buildings;
using System;
using Assets.game.Components;
using Assets.game.views.Field.AnimationViews.EffectsAnimation;

namespace Assets.game.views.Field.ElementsViews {
    public class StorageBuildingElementView : BuildingElementView {
        private const int ParticlesOffset = 30;
        public SpriteRenderer FullnessSpriteRenderer;
        public SpriteRenderer FullnessOutlineSpriteRenderer;

        public AnimatorOverrideController IllusionStorageController;

        public List<Sprite> Fullness = new List<Sprite>();
        public List<Sprite> FullnessOutline = new List<Sprite>();
        GameObject _currentFullnessEffect;
        private int _fullnessSpriteIndex;

        public override void Init(StateManager stateManager, Match3Map map, ElementBase model, int initCell, bool fromCreater, FieldView fieldView) {
            // Copied before base.Init, so everything after this point works with the component's
            // renderers and lists rather than the serialized ones.
            UiStorageBuildingView component = GetComponent<UiStorageBuildingView>();
            if (component != null) {
                FullnessSpriteRenderer = component.FullnessSpriteRenderer;
                FullnessOutlineSpriteRenderer = component.FullnessOutlineSpriteRenderer;
                Fullness = component.Fullness;
                FullnessOutline = component.FullnessOutline;
            }
            base.Init(stateManager, map, model, initCell, fromCreater, fieldView);
            CalculateFullness();
            SetSpriteByAmount();
            CreateFullnessEffectObject(_fullnessSpriteIndex);
            // A model whose Id contains "illusion" swaps in the illusion animator controller,
            // provided an animator exists.
            if (model.Id.Contains("illusion") && _animator != null) {
                _animator.runtimeAnimatorController = IllusionStorageController;
            }
        }

        private void CalculateFullness() {
            float fullness = 0f;
            PvpBattle temp = null;
            // While the tutorial director is enabled, the tutorial's fake battle stands in for the
            // current one.
            if (_stateManager.TutorialDirector.IsEnabled) {
                temp = _stateManager.Player.FakePvP;
            } else {
                temp = _stateManager.Player.CurrentPvP;
            }
            // Outside a PvP battle, or when the illusion's base building has no resources,
            // fullness stays 0.
            if (_map.BattleType == GameTypes.PvpBattle && !string.IsNullOrEmpty(_model.BaseBuildingForIllusion) && temp.BuildingResources.ContainsKey(_model.BaseBuildingForIllusion)) {
                string resourceId = string.Empty;
                // Leaves resourceId set to the last key enumerated, so only one of the building's
                // resources counts.
                foreach (string resId in temp.BuildingResources[_model.BaseBuildingForIllusion].Keys) {
                    resourceId = resId;
                }
                float boost = temp.LimitedResources[resourceId].Boost;
                float amount = temp.LimitedResources[resourceId].Amount;
                // With a zero boost, the ratio becomes 1 when amount is positive. Otherwise boost
                // becomes 1 and the ratio equals amount.
                if (temp.LimitedResources[resourceId].Boost == 0) {
                    boost = amount > 0f ? amount : 1f;
                }
                fullness = amount / boost;
            }
            // Adding 0.3 keeps even an empty storage off the first sprite. With five sprites,
            // amount 40 and boost 100 give 4 * 0.7 = 2.8, which is index 2. Fullness 0 gives 4 *
            // 0.3 = 1.2, which is index 1. The clamp below turns a negative result, which an empty
            // sprite list can produce, into 0.
            _fullnessSpriteIndex = (int)((Fullness.Count - 1) * Math.Min(fullness + 0.3f, 1f));
            _fullnessSpriteIndex = _fullnessSpriteIndex >= 0 ? _fullnessSpriteIndex : 0;
        }

        private void CreateFullnessEffectObject(int spriteIndex = 0) {
            // The effect is created only when a non-empty prefab name exists at this index and
            // there is a fill renderer to attach it to.
            if (ModelView.FullnessEffectPrefabs != null && ModelView.FullnessEffectPrefabs.Count > spriteIndex && !string.IsNullOrEmpty(ModelView.FullnessEffectPrefabs[spriteIndex]) && FullnessSpriteRenderer != null) {
                GameObject gObj = _stateManager.Display.LoadPrefab(ModelView.FullnessEffectPrefabs[spriteIndex], false);
                _currentFullnessEffect = NGUITools.AddChild(FullnessSpriteRenderer.gameObject, gObj);
                SortFullnessEffectObject();
                ParticlesAnimationView _particleAnimationView = _currentFullnessEffect.GetComponent<ParticlesAnimationView>();
                if (_particleAnimationView != null) {
                    _particleAnimationView.Play();
                }
            }
        }

        /// <summary>
        /// Stops the effect's particles, and destroys its object only when destoryParticles is
        /// true. OnDestroy passes the default, so it only stops them.
        /// </summary>
        private void StopFullnessEffectParticles(bool destoryParticles = false) {
            if (_currentFullnessEffect != null) {
                ParticlesAnimationView particleAnimationView = _currentFullnessEffect.GetComponent<ParticlesAnimationView>();
                if (particleAnimationView != null) {
                    particleAnimationView.Stop();
                }
                if (destoryParticles) {
                    Destroy(_currentFullnessEffect.gameObject);
                }
            }
        }

        private void SortFullnessEffectObject() {
            if (_currentFullnessEffect != null) {
                float rowPosition = GetRowPosition(transform.localPosition);
                ParticleSystemLayer[] particleRenderers = _currentFullnessEffect.GetComponentsInChildren<ParticleSystemLayer>(true);
                foreach (ParticleSystemLayer _rend in particleRenderers) {
                    // The offset is added to each layer's existing order, so this runs once per
                    // new effect. A row position of 3 adds 630, and inactive children are
                    // included.
                    _rend.sortingOrder += (int)rowPosition * 200 + ParticlesOffset;
                    _rend.UpdateSortingOrder();
                }
            }
        }

        private void SetSpriteByAmount() {
            if (FullnessSpriteRenderer == null) {
                return;
            }
            // A sprite is assigned only when it differs from the current one.
            if (FullnessSpriteRenderer != null && Fullness != null
                && FullnessSpriteRenderer.sprite != Fullness[_fullnessSpriteIndex]) {
                FullnessSpriteRenderer.sprite = Fullness[_fullnessSpriteIndex];
            }
            if (FullnessOutlineSpriteRenderer == null) {
                return;
            }
            // A null outline entry at this index hides the outline renderer, and a present entry
            // shows it.
            if (FullnessOutline[_fullnessSpriteIndex] != null) {
                if (FullnessOutlineSpriteRenderer.sprite != FullnessOutline[_fullnessSpriteIndex]) {
                    if (!FullnessOutlineSpriteRenderer.enabled) {
                        FullnessOutlineSpriteRenderer.enabled = true;
                    }
                    FullnessOutlineSpriteRenderer.sprite = FullnessOutline[_fullnessSpriteIndex];
                }
            } else {
                if (FullnessOutlineSpriteRenderer.enabled) {
                    FullnessOutlineSpriteRenderer.enabled = false;
                }
            }
        }

        protected override void SetDestroyState() {
            // Replay battles skip the flying-resources effect and go straight to the base destroy
            // state.
            if (Model.Map.BattleType != GameTypes.ReplayBattle) {
                PvpBattle battle = (!_stateManager.TutorialDirector.IsEnabled) ? _stateManager.Player.CurrentPvP : _stateManager.Player.FakePvP;
                string text = string.Empty;
                // Only gold and food storages produce the flying-resources effect, and only when
                // the battle holds resources for this building.
                if (Model.BaseElement == "storage_gold") {
                    text = "gold";
                } else {
                    if (Model.BaseElement == "storage_food") {
                        text = "food";
                    }
                }
                if (!string.IsNullOrEmpty(text) && battle != null && battle.BuildingResources.ContainsKey(Model.BaseElement)) {
                    ResourceView resourceView = _stateManager.Views.LimitedResourcesView[text];
                    int num = 0;
                    // The amount shown is the sum of all resource values for this building. For
                    // example, values of 120 and 30 give 150.
                    foreach (int current in battle.BuildingResources[Model.BaseElement].Values) {
                        num += current;
                    }
                    GameObject gObject = _fieldView.Pool.AddChild(_fieldView.Match3UIPanel, "fx_collected_resources", true, true, false);
                    gObject.transform.position = transform.position;
                    AnimationView animationView = gObject.GetComponent<AnimationView>();
                    animationView.Init(_stateManager, new Dictionary<string, object> {
						{
							"icon",
							resourceView.FlyingIcon
						},
						{
							"collected_icon",
							resourceView.CollectedIcon
						},
						{
							"amount",
							num
						}
					});
                    animationView.OnFinished += FxView_OnFinished;
                    animationView.Play();
                }
            }
            // Runs last, after any effect has been started from this view's position.
            base.SetDestroyState();
        }

        void FxView_OnFinished(AnimationView sender) {
            // Unhooked before the object returns to the pool, so a reused instance does not call
            // this handler again.
            sender.OnFinished -= FxView_OnFinished;
            _fieldView.Pool.MoveToPool(sender.gameObject, true);
        }

        void OnDestroy() {
            StopFullnessEffectParticles();
        }
    }

}
