/*
 * Shows a collect bubble over a building whose dynamic renewable resource has built up, and
 * collects that resource into its limited-resource store when clicked. Init sets the bubble icon
 * from the resource's reward and wires the click. Update then decides each frame whether the
 * bubble shows and in which colour: white while the store has room, red once it is full. A hidden
 * red bubble comes back after a timer. A click that fails to collect shows a requirement text
 * built from the "ui-storages_are_full" localization key.
 */
using Assets.game.Components.ResourcesLoad;
using Assets.game.views.Builder.Buildings;
using UnityEngine;

using Assets.game.views.rewards;
using Assets.game.stateManager;
using assets.framework.models.resources.renewableResources.dynamicRenewableResource;
using Assets.framework.models.buildings;
using assets.framework.core.factories;
using assets.framework.models.rewards;
using Assets.game.Components;
using assets.framework.models.resources.limitedResources;


namespace Assets.game.views.Widgets
{
    public class UiBuildingResourceTooltipView : MonoBehaviour
    {
        public UISprite BackgroundSprite;
        public UISprite IconSprite;
        public bool InventoryMode = false;

        private StateManager _stateManager;

        private DynamicRenewableResource _resource;
        private Building _building;
        /// <summary>
        /// Guards against creating a second re-show timer while the store stays full; it is cleared
        /// in Init and when the timer fires.
        /// </summary>
        private bool _timerOnShowStarted = false;

        private bool _isFriend;
        /// <summary>
        /// Holds the requirement text instance; while it exists, later failed clicks do not create
        /// another.
        /// </summary>
        private GameObject _requirementGo;

        private BuildingTemplate _buildingTemplate;

        private UiBuildingView _parentUiBuildingView;

        private Timer _timer;

        /// <summary>
        /// Supplies everything Update and CollectResources read, so it must run before the first
        /// Update. It also resets the timer flag so a reused view starts clean.
        /// </summary>
        public void Init(StateManager stateManager, UiBuildingView parentUiBuildingView, DynamicRenewableResource resource, Building building, BuildingTemplate buildingTemplate, bool isFriend)
        {
            _stateManager = stateManager;

            _resource = resource;
            _building = building;
            _buildingTemplate = buildingTemplate;

            _parentUiBuildingView = parentUiBuildingView;

            _timerOnShowStarted = false;

            _isFriend = isFriend;

            // The icon is set only when the reward has a type; otherwise IconSprite keeps its
            // current sprite. The factory builds a SetAmountRewardView for that type, whose small
            // icon key is then resolved through ContentsView to an atlas and sprite name.
            if (resource.Reward.Type != string.Empty)
            {
                var reward = (SetAmountRewardView)FactoryManager.Instance.Build<StateManager, SetAmountReward>(typeof(SetAmountRewardView), _resource.Reward.Type, _stateManager, _resource.Reward);

                var iconSmall = reward.IconSmall;
                var contentView = _stateManager.Views.ContentsView[iconSmall];
                var atlas = stateManager.Display.LoadAtlas(contentView);

                IconSprite.atlas = atlas;
                IconSprite.spriteName = contentView.Sprite;
            }

            // The handler is assigned with = rather than +=, so calling Init again replaces it
            // instead of stacking a second handler.
            UIEventListener.Get(BackgroundSprite.gameObject).onClickCustom = MineButtonClick;
        }

        private void MineButtonClick(GameObject go)
        {
            // The text is created only after a failed collect and only if none exists yet.
            if (CollectResources() == false && _requirementGo == null)
            {
                var contentView = _stateManager.Views.ContentsView["UIRequirementText"];

                var contentResource = AssetLib.AssetManager.LoadAsset(contentView.Prefab, contentView.Path, contentView.Extension, contentView.Source, typeof(GameObject), obj => { }, false);
                _requirementGo = Instantiate(contentResource) as GameObject;

                if (_requirementGo != null)
                {
                    // The text is parented under this tooltip, then its local position and scale
                    // are reset, so it sits centred on the bubble at its prefab size.
                    _requirementGo.transform.parent = transform;
                    _requirementGo.transform.localPosition = Vector3.zero;
                    _requirementGo.transform.localScale = Vector3.one;
                    _requirementGo.GetComponent<RequirementText>().Init(Localization.Get("ui-storages_are_full", string.Empty), null);
                }

                EnableTooltip(false);
            }
        }

        /// <summary>
        /// Returns true only when it really collected. A friend's building is refused before
        /// anything else. For other callers the tutorial condition "resource_collected" is skipped
        /// on every attempt, even a failed one. A collect needs the building finished and not
        /// almost completed, more than 5 units of resource, no inventory mode, and room in the
        /// store. Example: store Amount 90, Maximum 80, Boost 20 gives 90 &lt; 100, so it collects;
        /// at Amount 100 it refuses.
        /// </summary>
        public bool CollectResources()
        {
            if (_isFriend)
                return false;

            if (IsTutorial())
                _stateManager.TutorialDirector.SkipCondition("resource_collected");

            if (_building.CheckIsUnderConstruction() == false && _building.CheckAlmostCompleted() == false && _resource.Amount > 5 && InventoryMode == false)
            {
                // The collect sound is read from the building view found by template id in builder
                // map "0".
                var view = _stateManager.Views.BuilderMapsView["0"].BuildingsView[_buildingTemplate.Id];

                // The reward must be a LimitedResourceSetAmountReward, or this cast throws.
                var limitedResourceReward = (LimitedResourceSetAmountReward)_resource.Reward;
                var limitedResource = limitedResourceReward.Resource();

                if (limitedResource != null && limitedResource.Amount < (limitedResource.Maximum + limitedResource.Boost))
                {
                    if (!string.IsNullOrEmpty(view.CollectSoundFX))
                    {
                        _stateManager.SoundManager.PlayFxSound(view.CollectSoundFX, ChannelType.Center, LoopType.None, -1, 1);
                    }

                    _resource.Collect();

                    EnableTooltip(false);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Friends and tutorials return early and leave the bubble as it was. Otherwise Update uses
        /// the same conditions as CollectResources, plus the rule that the building's button HUD is
        /// not showing. When these fail the bubble is hidden.
        /// </summary>
        void Update()
        {
            if (_isFriend || IsTutorial())
                return;

            if (_building.CheckIsUnderConstruction() == false && _building.CheckAlmostCompleted() == false && _resource.Amount > 5 && InventoryMode == false && _parentUiBuildingView.UiBuildingButtonsHudView.IsShowing == false)
            {
                var limitedResourceReward = (LimitedResourceSetAmountReward)_resource.Reward;
                var limitedResource = limitedResourceReward.Resource();

                if (limitedResource != null)
                {
                    // если что еще собирать -> обычное состояние
                    if (limitedResource.Amount < (limitedResource.Maximum + limitedResource.Boost))
                    {
                        // The colour is written only when it differs, to avoid setting it every
                        // frame.
                        if (BackgroundSprite.color != Color.white)
                            BackgroundSprite.color = Color.white;

                        EnableTooltip(true);
                    }
                    else // если все собрали -> красное состояние
                    {
                        if (BackgroundSprite.color != Color.red)
                            BackgroundSprite.color = Color.red;

                        // When the store is full the bubble is not forced on. If it is hidden, one
                        // timer is started with a delay of 5 to show it again, and the flag stops
                        // further timers until it fires.
                        if (!BackgroundSprite.gameObject.activeSelf && !_timerOnShowStarted)
                        {
                            _timer = Timer.Create(5, DelayedEnableTooltip, true);
                            _timerOnShowStarted = true;
                        }
                    }
                }
            }
            else
            {
                EnableTooltip(false);
            }
        }

        private bool IsTutorial()
        {
            return _stateManager.TutorialDirector.IsEnabled;
        }

        /// <summary>
        /// Clearing the flag after showing lets a later hide schedule a new timer.
        /// </summary>
        private void DelayedEnableTooltip()
        {
            EnableTooltip(true);
            _timerOnShowStarted = false;
        }

        /// <summary>
        /// Each sprite is checked for null on its own, so a missing reference does not stop the
        /// other from toggling.
        /// </summary>
        public void EnableTooltip(bool needsEnable)
        {
            if (BackgroundSprite != null)
                BackgroundSprite.gameObject.SetActive(needsEnable);

            if (IconSprite != null)
                IconSprite.gameObject.SetActive(needsEnable);
        }

        void Destroy()
        {
            if (_timer != null)
                _timer.Dispose();

            _timer = null;
        }
    }
}
