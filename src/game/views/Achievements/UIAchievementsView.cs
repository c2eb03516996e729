/*
 * Achievements dialog: builds a scrollable grid of item rows in the order given by
 * GetSortedAchievements, shows a claimed/total counter and tracks step completions while it is
 * open. Init subscribes PrepareViewPort, runs the base setup, requests the player's social record
 * and hooks orientation changes. LoadContent then creates the rows over several frames, lays out
 * the grid and initializes each row. OnTriggerComplete is attached to every chain step so the
 * counter climbs as rewards are claimed. OnDestroyed removes that handler, the social callback and
 * the orientation handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.factories;
using Assets.framework.models.quests;
using Assets.framework.models.quests.triggers;
using Assets.framework.models.social_connect;
using Assets.game;
using Assets.game.Components;
using Assets.game.Components.SocialAuth;
using Assets.game.modelsView.quests;
using Assets.game.modelsView.social;
using Assets.game.stateManager;
using Assets.game.views.triggers;
using UnityEngine;

namespace Assets.game.views.Achievements {

    public class UIAchievementsView : UiDialogSocialController {
        //	INSPECTOR FIELDS
        //******************************************************************************************
        public UIDraggableCamera ViewPortDragCamera;
        public UIViewport ViewPort;
        public Camera ViewPortCamera;

        public GameObject AchievementItemViewPrefab;
        public UIGrid AchievementsRoot;

        public float ScrollTime;

        public UILabel AmountGettedLabel;

        /// <summary>
        /// Claimed steps across all achievements; the total counts every step, so the label reads
        /// e.g. "7/30".
        /// </summary>
        private int _amountGettedAchievements;
        private int _allAchievementsAmount;
        private List<GameObject> _itemsGo = new List<GameObject>();

        private ISocialInfo _playerSocialInfo;
        private int _defaultBackgroundWidth = 0;

        protected override void Init() {
            // PrepareViewPort removes itself when it runs, so it fires once.
            OnObjectsInitialized += PrepareViewPort;
            base.Init();
            HeadLabel.text = Localization.Get("ui-achievements");

            // Aligns the prefab's layer with the grid before any rows are cloned from it.
            if (AchievementItemViewPrefab.layer != AchievementsRoot.gameObject.layer) {
                NGUITools.SetLayer(AchievementItemViewPrefab, AchievementsRoot.gameObject.layer);
            }
            
            StateManager.AllUsers.Get(StateManager.Service.Uid, OnPlayerSocialLoaded);

            DialogBackground.UpdateSize();
            ScreenInfo.OnOrientationChange += OnResolutionChange;
        }

        private void PrepareViewPort() {
            OnObjectsInitialized -= PrepareViewPort;
            ViewPort.sourceCamera = StateManager.Display.UIMainCamera;
            ViewPortCamera.enabled = true;
            ViewPort.enabled = true;
            ViewPortDragCamera.enabled = true;
            // Needs at least one row in _itemsGo. With a viewport 800 wide and cells 200 wide,
            // diff1 is 400 - 100 = 300. The camera is centred 300 right of the first row, so its
            // left edge meets that row's left edge.
            var viewPortSize = ViewPort.topLeft.localPosition - ViewPort.bottomRight.localPosition;
            var diff1 = Mathf.Abs(viewPortSize.x)/2 - AchievementsRoot.cellWidth/2;
            var viewPortTransform = ViewPortCamera.transform;
            viewPortTransform.position = _itemsGo[0].transform.position;
            viewPortTransform.localPosition += Vector3.right*diff1;
        }

        private void OnResolutionChange() {
            DialogBackground.UpdateSize();
        }

        protected override IEnumerator LoadContent() {
            // Waits for the end of a frame before building any rows.
            yield return new WaitForEndOfFrame();
            yield return StartCoroutine(InitAchievements());
        }

        private IEnumerator InitAchievements()
        {
            int firstAvailableAchievementId = 0;
            bool isFinded = false;
            var achievements = GetSortedAchievements();
            var addItems = new Dictionary<Quest, GameObject>();
            for (var i = 0; i < achievements.Count; i++)
            {
                var achievement = achievements[i];
                var addedAchievementItem = NGUITools.AddChild(AchievementsRoot.gameObject, AchievementItemViewPrefab);
                _itemsGo.Add(addedAchievementItem);
                // The zero-padded index makes the alphabetic grid sort keep the sorted order:
                // "AchievementItem_009" comes before "AchievementItem_010". Three digits keep this
                // true up to 1000 rows.
                addedAchievementItem.name = string.Format("AchievementItem_{0:D3}", i);

                addItems[achievement] = addedAchievementItem;
                // Yields after rows 0, 5, 10 and so on, spreading creation across frames.
                if (i%5 == 0) {
                    yield return new WaitForEndOfFrame();
                }
            }

            AchievementsRoot.sorting = UIGrid.Sorting.Alphabetic;
            AchievementsRoot.repositionNow = true;
            AchievementsRoot.Reposition();

            // Rows are initialized only after the grid layout has had a frame to settle.
            yield return new WaitForEndOfFrame();

            foreach (var achievement in achievements)
            {
                var achievementView = addItems[achievement].GetComponent<UIAchievementItemView>();
                achievementView.DragCamera.draggableCamera = ViewPortDragCamera;
                achievementView.Init(StateManager, achievement);
                
                // Ends as the 1-based position of the first row with a claimable reward, or as the
                // row count when there is none.
                if (!isFinded)
                {
                    firstAvailableAchievementId++;
                }
                if (achievementView.TriggerIsCompleted()) {
                    isFinded = true;
                }
                
                var innerTrigger = achievement.Trigger as ChainTrigger;
                foreach (var lazyTrigger in innerTrigger.Triggers)
                {
                    if (lazyTrigger.Value.IsCompleted())
                    {
                        _amountGettedAchievements++;
                    }
                    // Every step gets the listener, whether completed or not, so each later
                    // completion adds one to the claimed count.
                    lazyTrigger.Value.Event.Attach(lazyTrigger.Value.TriggerEvent.complete, OnTriggerComplete, "*UIAchievement -> Init");
                    _allAchievementsAmount++;
                }
            }

            AmountGettedLabel.text = _amountGettedAchievements + "/" + _allAchievementsAmount;
        }

        private void OnPlayerSocialLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null)
            {
                return;
            }
            _playerSocialInfo = socialConnect.Data[StateManager.SocialServices.SocialService.Type];
        }

        /// <summary>
        /// Posts a story with the player as both author and target, using the claimed count as the
        /// text parameter. _playerSocialInfo stays null if the social record came back null.
        /// </summary>
        private void SendAchievementCompletedStory()
        {
            var attachment = StateManager.Views.SocialAttachments["achievements_completed_post"];
            attachment.SetTextParams(new object[] {_amountGettedAchievements});
            StateManager.SocialPostManager.CreateUserStory(_playerSocialInfo, _playerSocialInfo, attachment);
        }

        private void OnTriggerComplete(CoreParams cp, assets.framework.core.events.IModelParams param)
        {
            _amountGettedAchievements++;
            AmountGettedLabel.text = _amountGettedAchievements + "/" + _allAchievementsAmount;
        }

        /// <summary>
        /// Scores each achievement, then pulls them out in descending order. Finished ones score
        /// Order + 1000. Unfinished ones score Order + percent + 5000, or Order + percent + 6000 at
        /// 100%. For Order 3, ready to claim gives 6103, 40% done gives 5043 and finished gives
        /// 1003. Ready rows come first, then rows in progress by percent, then finished rows.
        /// </summary>
        private List<Quest> GetSortedAchievements()
        {
            var achievementsDict = new Dictionary<Quest, int>();
            foreach (var it in StateManager.Player.Achievements)
            {
                var achievement = it.Value;
                var isCompleted = achievement.IsCompleted();
                var sortIndex = StateManager.Views.AchievementsView[achievement.Id].Order;
                
                if (isCompleted)
                {
                    sortIndex += 1000;
                    achievementsDict[achievement] = sortIndex;
                    continue;
                }
                
                var rewardTrigger = achievement.Trigger;
                var triggerView = (TriggerView) FactoryManager.Instance.Build<Trigger>(typeof (TriggerView), rewardTrigger.Type, rewardTrigger);
                
                // Integer percent capped at 100: current 3 of target 8 gives 37, and 12 of 8 gives
                // 100.
                var part = Mathf.Min((triggerView.CurrentValue * 100)/triggerView.TargetValue, 100);
                sortIndex += part + (part != 100 ? 5000 : 6000);
                achievementsDict[achievement] = sortIndex;
            }
            var result = new  List<Quest>();
            // Each pass takes the highest remaining score using a strict comparison, so among
            // equal scores the first one enumerated wins. It then removes that entry until none
            // are left.
            while (achievementsDict.Count > 0)
            {
                Quest searchedAchivement = null;
                var searchedIndex = 0;
                
                foreach (var achievementPair in achievementsDict)
                {
                    if (achievementPair.Value <= searchedIndex) continue;
                    
                    searchedIndex = achievementPair.Value;
                    searchedAchivement = achievementPair.Key;
                }
                
                if(searchedAchivement == null)
                    continue;

                result.Add(searchedAchivement);
                achievementsDict.Remove(searchedAchivement);
            }

            return result;
        }

        protected override void OnHide()
        {
            base.OnHide();
            
            var currentScreen = StateManager.Display.CurrentScreen as UiMainScreenView;
            
            // The tutorial is notified only when the current screen is the main screen and it has
            // an active mini tutorial.
            if (currentScreen == null || !currentScreen.MiniTutorialManager.HasActiveTutorial()) {
                return;
            }
            
            currentScreen.MiniTutorialManager.ActionMade("achievements_closed");
        }

        protected override void OnDestroyed() {
            // The pending social lookup callback is removed before the base teardown runs.
            if (StateManager != null) {
                StateManager.AllUsers.RemoveCallback(StateManager.Service.Uid, OnPlayerSocialLoaded);
            }
            
            base.OnDestroyed();

            foreach (var kvp in StateManager.Player.Achievements)
            {
                var innerTrigger = kvp.Value.Trigger as ChainTrigger;
                foreach (var lazyTrigger in innerTrigger.Triggers)
                {
                    lazyTrigger.Value.Event.Detach(lazyTrigger.Value.TriggerEvent.complete, OnTriggerComplete);
                }
            }

            if (ScreenInfo.OnOrientationChange != null) {
                ScreenInfo.OnOrientationChange -= OnResolutionChange;
            }
        }
    }
}
