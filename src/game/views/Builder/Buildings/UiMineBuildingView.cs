/*
 * Drives a mine building whose DynamicRenewableResource fills over time and is collected into a
 * limited player resource. Init picks the sprite from the current amount and builds the reward
 * view. It also loads the fx_mine effect asynchronously and subscribes to the collected event,
 * which plays a collection animation. CreateHUDView adds a collect button and loads a resource
 * tooltip; the button goes through CollectResources, which refuses when the target resource has no
 * room. Each frame OnUpdate swaps the fullness sprite and updates the button's look; OnDestroyed
 * detaches the event.
 */
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.models.resources.renewableResources.dynamicRenewableResource;
using Assets.framework.models.resources.renewableResources.dynamicRenewableResource;
using Assets.game.views.Buttons;
using UnityEngine;
using assets.framework.core.factories;
using assets.framework.models.rewards;
using Assets.framework.models.buildings;
using fastJSON;
using Assets.AssetLib;
using Assets.game.stateManager;
using Assets.game.views.rewards;
using Assets.game.views.Field.AnimationViews.EffectsAnimation;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.Widgets;
using assets.framework.models.resources.limitedResources;
using System;

namespace Assets.game.views.Builder.Buildings {
    public class UiMineBuildingView : UiBuildingView {
        public GameObject CollectedResoures;
        private DynamicRenewableResource _dynamicRenewableResource;
        private GameObject _fxPrefab;
        private SetAmountRewardView _setAmountRewardView;
        private BuildingTemplate StorageTemplate;
        private UiButtonController _collectResButton;
        /// <summary>
        /// Effect instances currently alive; each CreateMineFx call destroys and replaces them all.
        /// </summary>
        private List<MineAnimationView> _fxMineCollection = new List<MineAnimationView>();
        /// <summary>
        /// Sprites ordered from empty to full; SetSpriteByAmount maps the amount onto this list.
        /// </summary>
        public List<Sprite> Fullness = new List<Sprite>();

        public override void Init(StateManager stateManager, Dictionary<string, object> param) {
            base.Init(stateManager, param);

            _dynamicRenewableResource = Building.DynamicRenewableResource;
            SetSpriteByAmount();
            // Without a reward type, no reward view, effect or collected handler is set up.
            if (_dynamicRenewableResource.Reward.Type != string.Empty) {
                _setAmountRewardView =
                    (SetAmountRewardView)
                    FactoryManager.Instance.Build<StateManager, SetAmountReward>(
                        typeof(SetAmountRewardView),
                        _dynamicRenewableResource.Reward.Type, StateManager,
                        _dynamicRenewableResource.Reward);

                var content = StateManager.Views.ContentsView["fx_mine"];
                // Effects are built after the asset loads; they point at every placed target
                // storage, or at the resource's counter when no such storage exists or no target
                // building is set (a visited city shows no counters, so none there).
                AssetManager.LoadAsset(content.Prefab, content.Path, content.Extension, content.Source, typeof(GameObject), (prefab) => {
                    _fxPrefab = prefab as GameObject;
                    if (_setAmountRewardView.TargetBuilding != string.Empty) {
                        StorageTemplate = StateManager.Player.BuilderMaps["0"].Buildings[_setAmountRewardView.TargetBuilding];
                        var buildingCollection = StorageTemplate.GetCollection();
                        if (buildingCollection.Count > 0) {
                            CreateMineFx(CreatePointsFromCollection(buildingCollection));
                        } else {
                            if (_setAmountRewardView.TargetResource != string.Empty && ResourceViews != null && ResourceViews.ContainsKey(_setAmountRewardView.TargetResource)) {
                                CreateMineFx(ResourceViews[_setAmountRewardView.TargetResource].transform);
                            }
                        }
                    } else {
                        if (_setAmountRewardView.TargetResource != string.Empty && ResourceViews != null && ResourceViews.ContainsKey(_setAmountRewardView.TargetResource)) {
                            CreateMineFx(ResourceViews[_setAmountRewardView.TargetResource].transform);
                        }
                    }
                });
                // Paired with the Detach in OnDestroyed.
                _dynamicRenewableResource.Event.Attach(_dynamicRenewableResource.DynamicRenewableResourceEvent.collected, OnResourceCollected, "*UiMineBuildingView -> Init");
            }
        }

        /// <summary>
        /// The tooltip comes from an asynchronous load and may not exist yet. The load callback
        /// copies InventoryMode itself, so either order ends in the same state.
        /// </summary>
        public override void SetInventoryMode(bool enable) {
            base.SetInventoryMode(enable);
            
            if(UiBuildingResourceTooltipView != null) {
                UiBuildingResourceTooltipView.InventoryMode = enable;
            }
        }

        /// <summary>
        /// Empty override: requests to hide the HUD have no effect on mines.
        /// </summary>
        public override void HideHud(bool enable) {
        }

        /// <summary>
        /// Only buildings already on a cell that also have a view in Buildings become targets, so
        /// storages without a cell are skipped.
        /// </summary>
        private List<Transform> CreatePointsFromCollection(BuildingCollection collection) {
            var points = new List<Transform>();
            foreach (var item in collection) {
                var building = item.Value as Building;
                if (building.Cells.Count > 0 && Buildings.ContainsKey(building)) {
                    UiBuildingView buildingMapView = Buildings[building];
                    points.Add(buildingMapView.transform);
                }
            }
            return points;
        }

        private void CreateMineFx(Transform point) {
            List<Transform> points = new List<Transform>();
            points.Add(point);
            CreateMineFx(points);
        }

        /// <summary>
        /// Destroys earlier effects first, so repeated calls never stack duplicates. Each new
        /// effect is parented to ParticlePlace and aimed at the building view on the point if there
        /// is one, else at the bare transform, such as a resource counter.
        /// </summary>
        private void CreateMineFx(List<Transform> points) {
            foreach (var fx in _fxMineCollection) {
                Destroy(fx.gameObject);
            }
            _fxMineCollection.Clear();

            foreach (var point in points) {
                GameObject fx = (GameObject)Instantiate(_fxPrefab);
                MineAnimationView view = fx.GetComponent<MineAnimationView>();
                fx.transform.parent = ParticlePlace.transform;
                view.Init(StateManager);
                UiBuildingView building = point.GetComponent<UiBuildingView>();
                if (building != null) {
                    view.SetTarget(building);
                } else {
                    view.SetTarget(point);
                }
                view.SetMesh(_setAmountRewardView.Mesh);
                _fxMineCollection.Add(view);
            }
        }

        /// <summary>
        /// Plays the Selected animator state and spawns a collected-resources animation on the
        /// Match3UI layer, carrying both icons and the collected amount. The animation destroys
        /// itself when it finishes.
        /// </summary>
        private void OnResourceCollected(CoreParams cp, IModelParams param) {
            DynamicRenewableResourceCollectedParams collectedParam = (DynamicRenewableResourceCollectedParams)param;
            GetComponent<Animator>().Play("Selected");
            GameObject animObject = StateManager.Display.AddChild(gameObject, "fx_collected_resources");
            int newLayer = LayerMask.NameToLayer("Match3UI");
            NGUITools.SetLayer(animObject, newLayer);
            AnimationView animationView = animObject.GetComponent<AnimationView>();
            animationView.Init(StateManager,
                new Dictionary<string, object> {
                    { "icon", _setAmountRewardView.FlyingIcon },
                    { "collected_icon", _setAmountRewardView.CollectedIcon },
                    { "amount", collectedParam.Amount }
                }
            );
            animationView.OnFinished += (AnimationView sender) => sender.DoDestroy();
            animationView.Play();
        }

        protected override void CreateHUDView() {
            var prefab = StateManager.Display.LoadPrefab("UIBuildingButtonsHud");
            GameObject buildingButtons = (GameObject)Instantiate(prefab);
            buildingButtons.transform.parent = TopPanelPlace.transform;
            buildingButtons.transform.localPosition = Vector3.zero;
            buildingButtons.transform.localScale = Vector3.one;
            UiBuildingButtonsHudView = buildingButtons.GetComponent<UiBuildingButtonsHud>();

            // Friends get no collect button. Its label key is set only for gold and food; other
            // resources keep an empty key.
            if (Building.DynamicRenewableResource.Reward.Type != string.Empty && !IsFriend) {
                UiBuildingButtonsHudView.InitStateManager(StateManager);
                SetAmountRewardView setAmountReward = (SetAmountRewardView)FactoryManager.Instance.Build<StateManager, SetAmountReward>(typeof(SetAmountRewardView), Building.DynamicRenewableResource.Reward.Type, StateManager, Building.DynamicRenewableResource.Reward);
                var mineIcon = setAmountReward.CollectedIcon;
                var textkey = string.Empty;
                if (setAmountReward.TargetResource == "gold") {
                    textkey = "building_menu_button_collect_gold";
                }
                if (setAmountReward.TargetResource == "food") {
                    textkey = "building_menu_button_collect_food";
                }
                var nextLevelId = Building.NextLevelId();
                // Passed on as true only when a next level id exists and CheckUpgrade accepts it.
                bool isUpgradeActive = nextLevelId != null && Building.CheckUpgrade(nextLevelId);
                _collectResButton = UiBuildingButtonsHudView.AddActionButton(mineIcon, "ui-collect", textkey, isUpgradeActive);
                UIEventListener.Get(_collectResButton.gameObject).onClickCustom += MineButtonClick;
                _collectResButton.UpdateActiveSprites();
            }
            UiBuildingButtonsHudView.Init(StateManager, new object[] { BuildingTemplate, Building, this, IsFriend, Building.Cells.Count <= 0 ? -1 : Building.Cells[0] });
            CreateBuildingName();
            //create resource tooltips

            if(IsFriend) return;
            var resourceStatusTooltip = StateManager.Views.ContentsView["building_res_tooltip_view"];
            AssetManager.LoadAsset(resourceStatusTooltip.Prefab, resourceStatusTooltip.Path, resourceStatusTooltip.Extension, resourceStatusTooltip.Source, typeof(GameObject), (prefab) =>
            {
                var pref = prefab as GameObject;
                UiBuildingResourceTooltipView = NGUITools.AddChild(TopPanelPlace, pref).GetComponent<UiBuildingResourceTooltipView>();
                if (InventoryMode) {
                    UiBuildingResourceTooltipView.InventoryMode = true;
                }
                UiBuildingResourceTooltipView.Init(StateManager, this, Building.DynamicRenewableResource, Building, BuildingTemplate, IsFriend);
                UiBuildingResourceTooltipView.EnableTooltip(false);
            });
        }

        /// <summary>
        /// A failed collect while the mine still holds resources is reported as full storages,
        /// otherwise as nothing to collect; the HUD closes in every case.
        /// </summary>
        private void MineButtonClick(GameObject go) {
            if (!CollectResources()) {
                if (Building.DynamicRenewableResource.Amount > 0) {
                    UiBuildingButtonsHudView.ShowTooltipText("ui-storages_are_full");
                } else {
                    UiBuildingButtonsHudView.ShowTooltipText("ui-out_of_resources_to_collect");
                }
            }
            UiBuildingButtonsHudView.Hide();
        }

        /// <summary>
        /// Collects only on the owner's view, when the building is neither under construction nor
        /// almost completed and the mine holds a positive amount. Inventory mode must be off, the
        /// info panel closed and the target resource must have room. Returns true only when Collect
        /// was called.
        /// </summary>
        public bool CollectResources() {
            if (IsFriend) {
                return false;
            }
            if (!Building.CheckIsUnderConstruction() && !Building.CheckAlmostCompleted())
            {
                if (Building.DynamicRenewableResource.Amount > 0 && !InventoryMode)
                {
                    if (UiBuildingButtonsHudView.InfoPanel) {
                        return false;
                    }

                    var mapView = StateManager.Views.BuilderMapsView["0"];
                    var buildingView = mapView.BuildingsView[BuildingTemplate.Id];

                    // The casts expect the reward to be a LimitedResourceSetAmountReward whose
                    // resource is a LimitedResource.
                    var reward = (LimitedResourceSetAmountReward)Building.DynamicRenewableResource.Reward;
                    var resource = (LimitedResource)reward.Resource();
                    // Room means Amount below Maximum + Boost: with Maximum 1000 and Boost 200,
                    // 1150 still collects and 1200 does not.
                    if (resource != null && resource.Amount < resource.Maximum + resource.Boost) {
                        if (!string.IsNullOrEmpty(buildingView.CollectSoundFX)) {
                            StateManager.SoundManager.PlayFxSound(buildingView.CollectSoundFX, Assets.game.Components.ChannelType.Center, Assets.game.Components.LoopType.None, -1f, 1f);
                        }
                        Building.DynamicRenewableResource.Collect();
                        return true;
                    }
                }
            }
            return false;
        }

        public void HudToggle(bool isActive) {
            // Needs the tooltip created by the asynchronous load in CreateHUDView.
            UiBuildingResourceTooltipView.gameObject.SetActive(isActive);
        }

        private void SetSpriteByAmount() {
            if (Fullness.Count == 0) {
                return;
            }
            // Integer arithmetic maps the capped amount onto sprite indices. With 5 sprites and
            // RenewableMaximum 100, amount 60 gives 4 * 60 / 100 = 2, amount 100 or more gives 4,
            // and amount 0 gives 0.
            var offset = (Fullness.Count - 1) * Math.Min(_dynamicRenewableResource.Amount, _dynamicRenewableResource.LevelResource.RenewableMaximum) / _dynamicRenewableResource.LevelResource.RenewableMaximum;
            // Assigns only when the sprite changes, since this runs every frame.
            if (SpriteBuilding.sprite != Fullness[offset]) {
                SpriteBuilding.sprite = Fullness[offset];
            }
        }

        private void UpdateCollectResButton() {
            if(_collectResButton == null) {
                return;
            }
            // Skipped while the button is hidden. Otherwise it looks active only when the mine
            // holds something and the target resource is below Maximum + Boost, the same room rule
            // as CollectResources.
            if(_collectResButton.gameObject.activeInHierarchy) {
                var dRes = Building.DynamicRenewableResource;
                var resource = StateManager.Player.LimitedResources[_setAmountRewardView.TargetResource];
                _collectResButton.SetActiveSprites(dRes.Amount > 0 && resource.Amount < resource.Maximum + resource.Boost);
            }
        }


        /// <summary>
        /// Every frame refreshes the fullness sprite and the collect button's look.
        /// </summary>
        protected override void OnUpdate() {
            base.OnUpdate();
            SetSpriteByAmount();
            UpdateCollectResButton();
        }

        protected override void OnDestroyed() {
            // Removes the collected handler attached in Init.
            base.OnDestroyed();
            if (_dynamicRenewableResource != null) {
                _dynamicRenewableResource.Event.Detach(_dynamicRenewableResource.DynamicRenewableResourceEvent.collected,
                    OnResourceCollected);
            }
        }
    }
}
