/*
 * Renders one achievement row: title, description, progress, reward icon, stars and a claim
 * button, built from a quest whose trigger is a chain of claim-reward steps. Init creates the
 * claim button once. RebuildView then fills the row from the last step when the achievement is
 * finished, or otherwise from the current step, meaning the first available, unclaimed one.
 * Clicking the button watches that step, plays a star sound, completes the step and rebuilds the
 * row. The completion handler spawns a flying reward effect over the award icon. Step Ids must
 * parse as integers, since they drive the star count, the sound and the choice of the last step.
 */
using Assets.framework.models.quests.triggers;
using Assets.game;
using Assets.game.Components;
using Assets.game.Components.ResourcesLoad.ResourceProgress;
using Assets.game.modelsView.content;
using Assets.game.modelsView.quests;
using Assets.game.stateManager;
using Assets.game.views.Buttons;
using Assets.game.views.Field.AnimationViews;
using Assets.game.views.rewards;
using Assets.game.views.triggers;
using assets.framework.core.events;
using assets.framework.core.factories;
using Assets.framework.models.quests;
using assets.framework.models.rewards;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Achievements {
    public class UIAchievementItemView : MonoBehaviour {
        public UIDragCamera DragCamera;
        public Animation Animation;

        public UILabel AchievementTitle;
        public GameObject GetAwardButtonPlacer;
        public UILabel DescriptionLabel;
        public UILabel ProgressLabel;
        public UISprite IconSprite;
        public UISprite AwardSprite;
        public UILabel AwardAmountLabel;
        public UILabel AwardAmountName;
        public UILabel AwardCompleteLabel;
        public UIWidget ProgressPlacer;
        public GameObject ProgressGo;
        public GameObject CompletePictureGameObject;
        public int CompletePictureSize;
        public GameObject Star1Object;
        public GameObject Star2Object;
        public GameObject Star3Object;

        private StateManager _stateManager;
        private Quest _achievement;
        private IProgress _progress;
        /// <summary>
        /// Cached cast of the achievement's trigger; Init throws if it is not a chain.
        /// </summary>
        private ChainTrigger _chainTrigger;

        public void Init(StateManager stateManager, Quest achievement)
        {
            _stateManager = stateManager;
            _achievement = achievement;
            _chainTrigger = (ChainTrigger)_achievement.Trigger;

            var achievementView = _stateManager.Views.AchievementsView[_achievement.Id];

            AchievementTitle.text = Localization.Get(achievementView.Name);

            InitButtons();

            RebuildView();
        }

        /// <summary>
        /// Runs once from Init; later rebuilds only show or hide the placer holding this button.
        /// </summary>
        private void InitButtons()
        {
            var award = GetAwardButtonPlacer.GetComponent<ButtonPlacer>(); 
            var buttonGo = _stateManager.Display.AddChild(
				GetAwardButtonPlacer, 
				"button_" + award.ButtonSize + "_" + award.ButtonType
			);

            var uiButtonTextController = buttonGo.GetComponent<UiButtonTextController>();
            uiButtonTextController.Init(_stateManager, award);
            uiButtonTextController.TextLabel.text = Localization.Get("ui-achievements_get_award_btn");

            UIEventListener.Get(uiButtonTextController.gameObject).onClickCustom += OnGetRewardButtonClick;

            // Lets a drag that starts on the button still scroll the list.
            uiButtonTextController.gameObject.AddComponent<UIDragScrollView>();
        }
        
        private void UpdateProgressBar (TriggerView triiggerView) {
            Progress progress;
            
            // The bar is created on the first call only. Later calls reuse it and set the maximum
            // before the value, so the value is measured against the new target.
            if (_progress == null)
            {
                progress = _stateManager.Display.AddChild(
                    ProgressPlacer.gameObject, 
                    "progress_bar"
                    ).GetComponent<Progress>();

                _stateManager.Display.SetDepthRecursively(ProgressPlacer.transform, 2);

                progress.Init(_stateManager, ProgressForegroundType.Yellow,
                    ProgressDirection.Right,
                    triiggerView.CurrentValue,
                    triiggerView.TargetValue,
                    ProgressPlacer.width);

                _progress = progress;
            }
            else
            {
                _progress.SetMaximum(triiggerView.TargetValue);
                _progress.UpdateProgress(triiggerView.CurrentValue);
            }
        }

        public void OnGetRewardButtonClick(GameObject go)
        {
            var claimTrigger = getClaimRewardTrigger(_chainTrigger);
            // Attached before Complete() is called, so a completion event raised by that call is
            // not missed.
            claimTrigger.Event.Attach(claimTrigger.TriggerEvent.complete, OnCompliteTrigger, "UIAchievementItemView -> OnGetRewardButtonClick");

            // The sound index is the step Id plus one, capped at 3: Id "0" plays "1_star_sound",
            // Id "1" plays "2_star_sound", and Id "4" plays "3_star_sound".
            var index = Mathf.Min(int.Parse(claimTrigger.Id) + 1, 3);
            _stateManager.SoundManager.PlayFxSound(index + "_star_sound");
            
            claimTrigger.Complete();
            // Rebuilt with animate set, so if this claim finished the whole achievement the
            // picture plays "Picture_Show" instead of the default.
            RebuildView(true);
        }

        private void OnCompliteTrigger(CoreParams coreParams, assets.framework.core.events.IModelParams modelParams)
        {
            var claimTrigger = coreParams.stack.GetSelf<ClaimRewardTrigger>();
            claimTrigger.Event.Detach(claimTrigger.TriggerEvent.complete, OnCompliteTrigger);
            // Unity's overloaded equality reports a destroyed object as null, so no effect is
            // spawned for a row that has been torn down.
            if (this.gameObject == null)
            {
                return;
            }
            var rewardView = (RewardView)FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), claimTrigger.Reward.Type, _stateManager, claimTrigger.Reward);
            var icon = _stateManager.Views.ContentsView[rewardView.IconSmall];
            
			// The effect is parented to the first UIRoot, not to this row, and is moved to the
			// overlay layer below.
			var animView = _stateManager.Display.AddChild(UIRoot.list[0].gameObject, "fx_get_resource", false).GetComponent<AnimationView>();
            animView.Init(_stateManager, new Dictionary<string, object>
            {
                {"resource_id", rewardView.ResourceId}, 
                {"text", rewardView.Amount.ToString()},
                {"sprite_atlas", _stateManager.Display.LoadAtlas(icon)},
                {"sprite_name", icon.Sprite }
            });
            
            NGUITools.SetLayer(animView.gameObject, LayerMask.NameToLayer("UIOverlay"));

            // On mobile the award icon is seen through the list's draggable camera. Its position
            // is turned into screen space by that camera and back into world space by the dialog
            // camera. On other platforms the icon's world position is used directly.
            if (ScreenInfo.IsMobile) {
                var draggableCamera = DragCamera.draggableCamera.GetComponent<Camera>();
                var screenPos = draggableCamera.WorldToScreenPoint(AwardSprite.transform.position);
                animView.transform.position = _stateManager.Display.UIDialogCamera.ScreenToWorldPoint(screenPos);
            } else {
                animView.transform.position = AwardSprite.transform.position;
            }
            animView.Play();
        }

        private void RebuildView(bool animate = false)
        {
            var achievementView = _stateManager.Views.AchievementsView[_achievement.Id];
            
            if (_achievement.IsCompleted())
            {
                // A finished achievement is shown from its highest-Id step, with three stars, no
                // progress or button, and the description formatted with that step's target.
                var lastTrigger = GetLastClaimRewardTrigger(_chainTrigger);
                var rewardTrigger = lastTrigger.Trigger;
                var triggerView = (TriggerView)FactoryManager.Instance.Build<Trigger>(typeof(TriggerView), rewardTrigger.Type, rewardTrigger);
	
                ShowStars(3);
                ProgressGo.SetActive(false);
                GetAwardButtonPlacer.SetActive(false);
                AwardSprite.enabled = false;
                AwardAmountLabel.enabled = false;
                AwardAmountName.enabled = false;
                AwardCompleteLabel.enabled = true;
                DescriptionLabel.text = string.Format(Localization.Get(achievementView.Description), triggerView.TargetValue);
                CompletePictureGameObject.SetActive(true);
                IconSprite.enabled = true;
                
                var iconPictureViewContent = _stateManager.Views.ContentsView [achievementView.Icon];

                // The atlas is loaded only when the icon's atlas name differs from the current
                // one.
                if (this.IconSprite.atlas.name != iconPictureViewContent.Atlas) {
                    this.IconSprite.atlas = _stateManager.Display.LoadAtlas (iconPictureViewContent);
                }
        
                this.IconSprite.spriteName = iconPictureViewContent.Sprite;
                Animation.Play(animate? "Picture_Show" : "Picture_Default");
            }
            else
            {
                var lastTrigger = getClaimRewardTrigger(_chainTrigger);
                var rewardTrigger = lastTrigger.Trigger;
                var triggerView = (TriggerView)FactoryManager.Instance.Build<Trigger>(typeof(TriggerView), rewardTrigger.Type, rewardTrigger);

                CompletePictureGameObject.SetActive(false);
                // Stars reflect the current step Id: "1" lights one, "2" lights two, and "3" or
                // more lights three, while "0" matches no case and leaves the stars as they are.
                ShowStars(Mathf.Min(int.Parse(lastTrigger.Id), 3));

                var rewardView = (RewardView)FactoryManager.Instance.Build<StateManager, IReward>(typeof(RewardView), lastTrigger.Reward.Type, _stateManager, lastTrigger.Reward);
                var rewardIconViewContent = _stateManager.Views.ContentsView [rewardView.IconMedium];
                var atlas = _stateManager.Display.LoadAtlas(rewardIconViewContent);
			
                AwardSprite.atlas = atlas;
                AwardSprite.spriteName = rewardIconViewContent.Sprite;
                
                AwardAmountLabel.text = GameHelper.GetDigitString(rewardView.Amount);
                
                // The current value is clamped to the target for display: current 120 of target
                // 100 shows the target on both sides.
                ProgressLabel.text = (triggerView.CurrentValue <= triggerView.TargetValue ? GameHelper.GetDigitString(triggerView.CurrentValue) : GameHelper.GetDigitString(triggerView.TargetValue)) + " / " + GameHelper.GetDigitString(triggerView.TargetValue);
                
                UpdateProgressBar(triggerView);
                var triggerViewTmp = achievementView.TriggersView[lastTrigger.Id];
                DescriptionLabel.text = string.Format(Localization.Get(triggerViewTmp.Description), triggerView.TargetValue);

                // The claim button shows only when the step's inner trigger is done; otherwise the
                // progress bar shows instead.
                GetAwardButtonPlacer.SetActive(lastTrigger.Trigger.IsCompleted());
                ProgressGo.SetActive(!lastTrigger.Trigger.IsCompleted());
            }
        }

        public bool TriggerIsCompleted() 
        {
			// True only for an unfinished achievement whose current step's inner trigger is done,
			// which means a reward is waiting to be claimed.
			return !_achievement.IsCompleted () ? getClaimRewardTrigger (_chainTrigger).Trigger.IsCompleted () : false;
        }

        /// <summary>
        /// Returns the first entry, in the chain's enumeration order, that is available and not
        /// completed, or null when there is none.
        /// </summary>
        private ClaimRewardTrigger getClaimRewardTrigger(ChainTrigger from)
        {
            ClaimRewardTrigger result = null;
            foreach (var v in from.Triggers)
            {
                if (v.Value.IsAvailable() && !v.Value.IsCompleted())
                {
                    result = (ClaimRewardTrigger)v.Value;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Picks the entry with the largest numeric Id whatever its state, e.g. Ids "0", "2", "1"
        /// give "2"; returns null for an empty chain.
        /// </summary>
        private ClaimRewardTrigger GetLastClaimRewardTrigger(ChainTrigger from)
        {
            ClaimRewardTrigger result = null;
            foreach (var v in from.Triggers)
            {
                if (result == null || int.Parse(result.Id) < int.Parse(v.Value.Id))
                {
                    result = (ClaimRewardTrigger)v.Value;
                }
            }
            
            return result;
        }

        /// <summary>
        /// Only switches stars on, so stars lit earlier stay lit, and levels outside 1–3 change
        /// nothing.
        /// </summary>
        private void ShowStars (int level) {
            switch (level) {
                case 1:
                    Star1Object.SetActive(true);
                    break;

                case 2:
                    Star1Object.SetActive(true);
                    Star2Object.SetActive(true);
                    break;

                case 3:
                    Star1Object.SetActive(true);
                    Star2Object.SetActive(true);
                    Star3Object.SetActive(true);
                    break;
            }
        }
    }
}
