/*
 * Shows how full a storage building's limited resource is. Init resolves the resource from the
 * level's storage-effect reward, subscribes to its changed and boostChanged events and draws the
 * starting state. Every later event goes through SetSpriteByAmount, which maps the fill ratio to
 * an index into Fullness and FullnessOutline. When the main sprite changes, it destroys the old
 * particle effect and spawns the effect prefab at the same index. The effect's sorting orders are
 * recorded at spawn and re-applied by SortFullnessEffectObject, OnSetObject pauses or resumes the
 * effect, and OnDestroyed removes both event handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using assets.framework.core.events;
using assets.framework.models.resources.limitedResources;
using Assets.game.Components;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews.EffectsAnimation;
using assets.framework.models.buildings.levels;

namespace Assets.game.views.Builder.Buildings
{
    public class UiStorageBuildingView : UiBuildingView
    {
        /// <summary>
        /// Sprites ordered from emptiest to fullest; the fill ratio is scaled by Count - 1 to pick
        /// one, so the last entry is the one shown for a full store.
        /// </summary>
        public List<Sprite> Fullness = new List<Sprite>();
        /// <summary>
        /// Indexed with the same value as Fullness, so it needs at least as many entries; a null
        /// entry hides the outline renderer for that fill level.
        /// </summary>
        public List<Sprite> FullnessOutline = new List<Sprite>();

        /// <summary>
        /// Falls back to SpriteBuilding when left unassigned, and the particle effect is parented
        /// to this renderer's object.
        /// </summary>
        public SpriteRenderer FullnessSpriteRenderer;
        public SpriteRenderer FullnessOutlineSpriteRenderer;

        private GameObject _currentFullnessEffect;
        /// <summary>
        /// Each particle layer's sorting order as authored in the prefab, recorded when the effect
        /// is spawned so that re-sorting always starts from these base values instead of adding
        /// offsets on top of offsets.
        /// </summary>
        private Dictionary<ParticleSystemLayer, int> _initFullEffectSort = new Dictionary<ParticleSystemLayer, int>();

        private LimitedResource _limitedResource;
        private int _storageEffectAmount;

        public override void Init(StateManager stateManager, Dictionary<string, object> param)
        {
            base.Init(stateManager, param);

			Level level = Building.Level;
			LimitedResourceBoostReward boostReward = (LimitedResourceBoostReward)level.StorageEffectReward;
			_storageEffectAmount = boostReward.Amount.Number(stateManager.Player.Randoms);
			// The resource comes from resolving the reward's pinned path; a null result leaves the
			// view with no fill display and no event subscriptions.
			_limitedResource = boostReward.PinReward().PathResult.GetResult<LimitedResource>();

            // SetSpriteByAmount reads _limitedResource without a null check, so it runs only
            // when the resource was found.
            if (_limitedResource != null)
            {
                SetSpriteByAmount();
            }

			if (_limitedResource != null)
			{
				// A plain amount change and a boost change both alter the ratio Amount / (Maximum
				// + Boost), so both events redraw through the same handler.
				_limitedResource.Event.Attach(_limitedResource.LimitedResourceEvent.changed, OnResourceChanged, "*UiStorageView -> Init");
				_limitedResource.Event.Attach(_limitedResource.LimitedResourceEvent.boostChanged, OnResourceChanged, "*UiStorageView -> Init");
			}

            // The fallback is repeated here because SetSpriteByAmount only runs when the resource
            // exists, and CreateFullnessEffectObject needs a renderer to parent the effect to.
            if(FullnessSpriteRenderer == null)
            {
                FullnessSpriteRenderer = SpriteBuilding;
            }

            // Unless the sprite update already created one, the effect starts from prefab 0
            // whatever the current fill is.
            if (_currentFullnessEffect == null)
            {
                CreateFullnessEffectObject(); //создается когда здание появляется на поле или в меню 
            }
        }

        /// <summary>
        /// Ignores the event arguments and recomputes the whole display from the resource's current
        /// values.
        /// </summary>
        private void OnResourceChanged(CoreParams cp, assets.framework.core.events.IModelParams param)
        {
            SetSpriteByAmount();
        }

        /// <summary>
        /// The main sprite is swapped only when the renderer already shows some sprite and that
        /// sprite differs, so repeated events at the same fill level leave the running effect
        /// untouched.
        /// </summary>
        private void SetSpriteByAmount()
        {
            if(FullnessSpriteRenderer == null)
            {
                FullnessSpriteRenderer = SpriteBuilding;
            }

			// float -> int, because int - round to ~36% almost always not 3.6 and float can be 3.6 and for get normal sprite to need +0.1f
            int spriteIndex = (int)((Fullness.Count-1) * Math.Min(((float)_limitedResource.Amount / (float)(_limitedResource.Maximum + _limitedResource.Boost)) + 0.1f, 1f));
			// A negative ratio, for example from a negative amount, would give a negative index,
			// so it is clamped to the first sprite.
			spriteIndex = spriteIndex >= 0 ? spriteIndex : 0;

			if (FullnessSpriteRenderer.sprite != null &&  FullnessSpriteRenderer.sprite != Fullness[spriteIndex] )
            {
  				FullnessSpriteRenderer.sprite = Fullness[spriteIndex];

                // The old effect is destroyed before the new one is spawned, because each fill
                // level has its own effect prefab.
                StopFullnessEffectParticles(destoryParticles: true);
                CreateFullnessEffectObject(spriteIndex);
            }

			if (FullnessOutlineSpriteRenderer != null && FullnessOutline[spriteIndex] != null) // шелуха - какая-то графика, которая по задумки накладывается сверху основной графики здания, для создания красивого эффекта
			{
                // The outline is swapped only when the renderer already has a sprite; it is
                // re-enabled here in case an earlier level with a null outline switched it off.
                if (FullnessOutlineSpriteRenderer.sprite != null && FullnessOutlineSpriteRenderer.sprite != FullnessOutline[spriteIndex])
                {
					if (FullnessOutlineSpriteRenderer.enabled == false)
					{
						FullnessOutlineSpriteRenderer.enabled = true;
					}

					FullnessOutlineSpriteRenderer.sprite = FullnessOutline[spriteIndex];
				}
			}
            else if (FullnessOutlineSpriteRenderer != null && FullnessOutlineSpriteRenderer.enabled == true)
			{
				// Reached when the renderer exists but this fill level has no outline sprite.
				FullnessOutlineSpriteRenderer.enabled = false;
			}
		}

		/// <summary>
		/// Spawns the effect only when the prefab list has a non-empty name at spriteIndex and a
		/// renderer exists; otherwise _currentFullnessEffect keeps its previous reference.
		/// </summary>
		private void CreateFullnessEffectObject(int spriteIndex = 0)
		{
			if (BuildingView.FullnessEffectPrefabs != null && BuildingView.FullnessEffectPrefabs.Count > spriteIndex && !string.IsNullOrEmpty(BuildingView.FullnessEffectPrefabs[spriteIndex]) && FullnessSpriteRenderer != null)
			{
				GameObject fullnessEffectPrefab = StateManager.Display.LoadPrefab(BuildingView.FullnessEffectPrefabs[spriteIndex]);
                _currentFullnessEffect = NGUITools.AddChild(FullnessSpriteRenderer.gameObject, fullnessEffectPrefab);

				ParticleSystemLayer[] particleSystemLayers = _currentFullnessEffect.GetComponentsInChildren<ParticleSystemLayer>(true);
                // Cleared so that entries for the layers of a destroyed effect don't linger beside
                // the new ones.
                _initFullEffectSort.Clear();
                foreach (var curr in particleSystemLayers)
                {
                    _initFullEffectSort[curr] = curr.sortingOrder;
                }
                // Sorting runs right after the base orders are recorded and before playback
                // starts.
                SortFullnessEffectObject();

				ParticlesAnimationView particlesAnimationView = _currentFullnessEffect.GetComponent<ParticlesAnimationView>();
                if (particlesAnimationView != null)
                {
                    particlesAnimationView.Init(StateManager);
                    particlesAnimationView.Play();
                }
			}
		}

        /// <summary>
        /// Stops playback; with destoryParticles set, the effect object is also destroyed, which
        /// only SetSpriteByAmount requests before spawning a replacement.
        /// </summary>
        private void StopFullnessEffectParticles(bool destoryParticles = false)
        {
            if (_currentFullnessEffect != null)
            {
                ParticlesAnimationView particlesAnimationView = _currentFullnessEffect.GetComponent<ParticlesAnimationView>();
                if (particlesAnimationView != null)
                    particlesAnimationView.Stop();

                if (destoryParticles)
                    GameObject.Destroy(_currentFullnessEffect.gameObject);
            }
        }

        private void StartFullnessEffectParticles()
        {
            if (_currentFullnessEffect != null)
            {
                ParticlesAnimationView particlesAnimationView = _currentFullnessEffect.GetComponent<ParticlesAnimationView>();
                if (particlesAnimationView != null)
                    particlesAnimationView.Play();
            }
        }

        /// <summary>
        /// Each layer's order becomes its base order + sprite offset + 30; for example, a base of 5
        /// with an offset of 2 gives 37. Layers are looked up in _initFullEffectSort, so they must
        /// be the ones found at spawn time.
        /// </summary>
        private void SortFullnessEffectObject()
        {
            if(_currentFullnessEffect != null)
            {
                int initOrderFullnessEffect = 30; // эта константа перетаскивает эффект чтобы он всегда был выше здания, которое его создало 
                int offsetOrderCurrentSprite = GetCurrentSpriteOffset(); // эта константа для того чтобы он всегда был выше последнего спрайта здания, который с помощью кода выше присвоился колизии
                ParticleSystemLayer[] particleSystemLayers = _currentFullnessEffect.GetComponentsInChildren<ParticleSystemLayer>(true);
                foreach (var curr in particleSystemLayers)
                {
                    curr.sortingOrder = _initFullEffectSort[curr] + offsetOrderCurrentSprite + initOrderFullnessEffect;
                    curr.UpdateSortingOrder();
                }
            }
        }

        /// <summary>
        /// When enable is true, the effect's particles are stopped. When it is false, the layers
        /// are first re-sorted with the current sprite offset and then playback resumes.
        /// </summary>
        protected override void OnSetObject(bool enable)
        {
            if (enable)
            {
                StopFullnessEffectParticles();
            }
            else
            {
                SortFullnessEffectObject();
                StartFullnessEffectParticles();
            }
        }

        /// <summary>
        /// Detaches the handlers attached in Init, behind the same null check, so the removed view
        /// no longer receives resource events.
        /// </summary>
        protected override void OnDestroyed()
        {
            base.OnDestroyed();

            if (_limitedResource != null)
            {
                _limitedResource.Event.Detach(_limitedResource.LimitedResourceEvent.changed, OnResourceChanged);
                _limitedResource.Event.Detach(_limitedResource.LimitedResourceEvent.boostChanged, OnResourceChanged);
            }
        }
    }
}
