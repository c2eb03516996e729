/*
 * Drives a clickable map chest tied to a player action. Init picks the animator state from the
 * action's requirement and price, optionally adds a guiding arrow, and subscribes OnClicked, which
 * calls OpenChest. When both checks pass, opening performs the action and flies an icon for each
 * shown reward. When the requirement fails, a throttled floating text explains it, and Update
 * counts the throttle down. GetBattleId and GetZoneId read the battle that a requirement points
 * to.
 */
using System;
using assets.framework.core.factories;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using assets.framework.models.requirement;
using Assets.game.Components;
using Assets.game.modelsView.map;
using Assets.game.modelsView.match3.boosters_match3;
using Assets.game.stateManager;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.requirements.requirementStrings;
using Assets.game.views.rewards;
using Assets.game.views.Widgets;
using UnityEngine;

namespace Assets.game.views.Map
{
    public class UiChestView : MonoBehaviour
    {
        public Animator AnimatorController;
        /// <summary>
        /// Minimum number of seconds between two requirement texts spawned by clicks.
        /// </summary>
        public float DelayRequirementText;
        public GameObject ArrowPlacer;

        /// <summary>
        /// Set in Init and read by every click and id lookup, so those calls expect Init to have
        /// run first.
        /// </summary>
        private Assets.framework.models.actions.Action _action;
        private StateManager _stateManager;
        /// <summary>
        /// Seconds left before another requirement text may appear; a value at or below zero means
        /// ready.
        /// </summary>
        private float _currentRequirementTextDelay;
        private GameObject _requirementText;
        private GameObject _requirementGo;
        private GameObject _arrow;
        private ChestView _chestView;
        /// <summary>
        /// Kept across awards and clicks, and replaced only when an award names a booster.
        /// </summary>
        private BoosterMatch3View _boosterView;

        public void Init(StateManager stateManager, Assets.framework.models.actions.Action action, ChestView chestView)
        {
            Camera camera = stateManager.Display.GameCamera;
            // Dragging on the chest pans the map camera, reusing the camera's UIDraggableCamera or
            // adding one if it has none.
            GetComponent<UIDragCamera>().draggableCamera = camera.GetComponent<UIDraggableCamera>() ?? camera.gameObject.AddComponent<UIDraggableCamera>();

            _action = action;
            _stateManager = stateManager;
            _chestView = chestView;

            // The requirement text prefab is loaded once here and instantiated on each qualifying
            // click.
            _requirementText = _stateManager.Display.LoadPrefab("UIRequirementText");

            // If both the requirement and the price pass, the chest gets ChestCanOpen. If only the
            // requirement passes, it gets Unlocked. A failed requirement fires no trigger and
            // leaves the animator in its default state.
            if (_action.Requirement.Check())
            {
                if (_action.Price.Check())
                {
                    if (chestView.ShowArrow)
                    {
                        _arrow = _stateManager.Display.AddChild(ArrowPlacer, chestView.ArrowPrefab, false);
                        // The arrow moves to the Match3UI layer, and its panel is set to order and
                        // depth 0.
                        int layer = LayerMask.NameToLayer("Match3UI");
                        NGUITools.SetLayer(_arrow, layer);

                        UIPanel panel = _arrow.GetComponentInChildren<UIPanel>();
                        panel.sortingOrder = 0;
                        panel.depth = 0;
                    }

                    AnimatorController.SetTrigger("ChestCanOpen");
                }
                else
                {
                    AnimatorController.SetTrigger("Unlocked");
                }
            }

            UIEventListener.Get(gameObject).onClickCustom += OnClicked;
        }

        public void OnClicked(GameObject go)
        {
            OpenChest();
        }

        /// <summary>
        /// Returns the battle id of a BattleCompleteRequirement that is either the action's
        /// requirement itself or the first one directly inside an AndRequirement. Any other shape
        /// returns null.
        /// </summary>
        public string GetBattleId()
        {
            if (_action.Requirement is BattleCompleteRequirement)
            {
                PveBattle battle = (_action.Requirement as BattleCompleteRequirement).Path.PathResult.GetResult<PveBattle>();
                return battle.Id;
            }
            if (_action.Requirement is AndRequirement)
            {
                AndRequirement andRequirement = _action.Requirement as AndRequirement;

                foreach (Requirement requirement in andRequirement.Requirements)
                {
                    if (requirement is BattleCompleteRequirement)
                    {
                        PveBattle battle = (requirement as BattleCompleteRequirement).Path.PathResult.GetResult<PveBattle>();
                        return battle.Id;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as GetBattleId, but returns the Zone that the requirement's path resolves
        /// to.
        /// </summary>
        public string GetZoneId()
        {
            if (_action.Requirement is BattleCompleteRequirement)
            {
                Zone zone = (_action.Requirement as BattleCompleteRequirement).Path.PathResult.GetObject<Zone>();
                return zone.Id;
            }
            if (_action.Requirement is AndRequirement)
            {
                AndRequirement andRequirement = _action.Requirement as AndRequirement;

                foreach (Requirement requirement in andRequirement.Requirements)
                {
                    if (requirement is BattleCompleteRequirement)
                    {
                        Zone zone = (requirement as BattleCompleteRequirement).Path.PathResult.GetObject<Zone>();
                        return zone.Id;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Requirement and price are checked again at click time. If the requirement passes but the
        /// price fails, the click does nothing.
        /// </summary>
        public void OpenChest()
        {
            if (_action.Requirement.Check())
            {
                if (_action.Price.Check())
                {
                    _action.Make();

                    AnimatorController.SetTrigger("Clicked");
                    AnimatorController.SetTrigger("ChestOpen");

                    // The factory picks the view class by the reward's Type and passes the reward
                    // itself to it.
                    var rewardView = FactoryManager.Instance.Build<StateManager, assets.framework.models.rewards.IReward>(typeof(RewardView), _action.Reward.Type, _stateManager, _action.Reward) as RewardView;

                    foreach (var award in rewardView.RewardsView)
                    {
                        // Only awards whose own requirement passed and that are flagged for the
                        // chest get a flying icon.
                        if (!award.RequirementPassed)
                        {
                            continue;
                        }

                        if (award.ShowChestReward)
                        {
                            GameObject flyingIcon = _stateManager.Display.AddChild(this.gameObject, "fx_collected_resources", true, false);

                            if (!string.IsNullOrEmpty(award.BoosterId))
                            {
                                // An award without a booster id passes on the previous award's
                                // booster view, or null.
                                _boosterView = _stateManager.Views.Match3View.BoosterMatch3View[award.BoosterId];
                            }

                            var animation = flyingIcon.GetComponent<Assets.game.views.Field.AnimationViews.AnimationView>();
                            AnimationView animationView = animation;
                            animationView.Init(_stateManager, new System.Collections.Generic.Dictionary<string, object>
                            {
                                {"icon", award.FlyingIcon},
                                {"collected_icon", award.CollectedIcon},
                                {"amount", award.Amount},
                                {"booster_view", _boosterView}
                            });

                            int layer = LayerMask.NameToLayer("Match3UI");
                            NGUITools.SetLayer(flyingIcon, layer);

                            animation.OnFinished += (AnimationView sender) =>
                                {
                                    sender.DoDestroy();
                                };

                            animation.Play();

                            // The guiding arrow hides as soon as any icon flies.
                            if (_arrow != null)
                            {
                                _arrow.SetActive(false);
                            }
                        }
                    }
                }
            }
            else
            {
                // The chest view's own requirement decides between a text explaining the action's
                // requirement and a plain click animation.
                if (_chestView.Requirement.Check())
                {
                    // Clicks within DelayRequirementText seconds of the last text are ignored, so
                    // rapid taps spawn one text.
                    if (_currentRequirementTextDelay <= 0)
                    {
                        _currentRequirementTextDelay = DelayRequirementText;
                        _requirementGo = NGUITools.AddChild(gameObject, _requirementText);
                        // The string view class is chosen by the requirement's Id and built around
                        // that requirement.
                        var requirementStringView = FactoryManager.Instance.Build<StateManager, assets.framework.models.requirement.IRequirement>(
                            typeof(RequirementStringView),
                            _action.Requirement.Id(),
                            _stateManager,
                            _action.Requirement) as
                            RequirementStringView;
                        var requirementText = _requirementGo.GetComponent<RequirementText>();

                        if (!string.IsNullOrEmpty(requirementStringView.RequirementRichTextString))
                        {
                            var requirement = requirementStringView.RequirementRichTextString;
                            // Short strings break at every space, and longer ones only after
                            // commas. "Win battle 5" has three words and becomes one word per
                            // line, while "Win battle 5, reach zone 2" has six and breaks only
                            // after the comma.
                            requirement = requirement.Split(' ').Length <= 4 ? requirement.Replace(' ', '\n') : requirement.Replace(", ", ",\n");
                            requirementText.Init(requirement, string.Empty);
                        }
                        else
                        {
                            // An empty rich string still spawns the text object, with empty text.
                            requirementText.Init(string.Empty, string.Empty);
                        }

                        AnimatorController.SetTrigger("Clicked");
                    }
                }
                else
                {
                    AnimatorController.SetTrigger("Clicked");
                }
            }
        }

        public void PlayClickSound()
        {
            // Plays the marker click effect on the center channel without looping.
            _stateManager.SoundManager.PlayFxSound("map_marker_click", ChannelType.Center, LoopType.None, -1F, 1F);
        }

        private void Update()
        {
            // Counts down once per frame and stops at the first value at or below zero, which can
            // be slightly negative.
            if (_currentRequirementTextDelay > 0)
            {
                _currentRequirementTextDelay -= Time.deltaTime;
            }
        }

        public void OnDestroy()
        {
            _action = null;
        }
    }
}
