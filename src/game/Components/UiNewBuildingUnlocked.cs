/*
 * Runs the dialog shown after a PvE battle whose first award item is a building or another
 * unlocked feature. Init reads the battle data from Param, sets titles, sprites and texts from
 * that item's type, builds the award view and continue button, and requests the player's social
 * info for an optional story post. Continue posts the story if its toggle is checked. It then
 * advances the tutorial, plays the zone's comic on a first win of the zone's last battle, or
 * returns to the map screen.
 */
using System;
using System.Collections.Generic;
using Assets.framework.models.pve_maps;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.framework.models.social_connect;
using Assets.game.logger;
using Assets.game.models.items;
using Assets.game.modelsView.buildings;
using Assets.game.modelsView.content;
using Assets.game.modelsView.pve_maps.zones.battles;
using Assets.game.modelsView.social;
using Assets.game.views.Buttons;
using Assets.game.views.Dialogs;
using UnityEngine;

namespace Assets.game.Components
{
    /// <summary>
    /// Opened with a Param dictionary holding the keys battle, battleView, zone, oldScore and
    /// pveMap.
    /// </summary>
    public class UiNewBuildingUnlocked : UiDialogSocialController
    {
        public UIGrid AwardsGrid;
        public GameObject ContinueButtonPlacer;
        public UILabel NameLabel;
        public UILabel DescriptionLabel;
        public UISprite PresentsSprite;
        public UISprite AchievementsSprite;
        public GameObject FbStoryObject;
        public UIToggle FbStoryToggle;

        private PveBattle _pveBattle;
        private BattleView _battleView;
        private Zone _zone;
        private PveMap _pveMap;
        private int _oldScore;
        private BuildingView _buildingTemplateView;
        private SocialAuth.ISocialInfo _playerSocialInfo;

        /// <summary>
        /// Each Param value is cast directly, so a missing key or a wrong type throws. oldScore
        /// must be a boxed int. Only Items[0] of the battle view is read, so the list must not be
        /// empty.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            _pveBattle = (PveBattle)Param["battle"];
            _battleView = (BattleView)Param["battleView"];
            _zone = (Zone)Param["zone"];
            _oldScore = (int)Param["oldScore"];
            _pveMap = (PveMap)Param["pveMap"];

            Item item = _battleView.Items[0];
            // The building template comes from builder map "0". It stays null for other item
            // types, and every later use of it is guarded by the same building check.
            if (item.ItemType == "building")
            {
                _buildingTemplateView = StateManager.Views.BuilderMapsView["0"].BuildingsView[item.BuildingId];
            }

            // Achievement items show only the achievements sprite and present items only the
            // presents sprite. Buildings show neither.
            AchievementsSprite.enabled = (item.ItemType == "achievements");
            PresentsSprite.enabled = item.ItemType == "presents";

            DialogBackground.TitleLabel.text = Localization.Get(_battleView.Items[0].ItemType == "building" ? "ui-new_building-title" : "ui-pve_feature_title");
            // The story toggle appears only for buildings, and only when the social service is
            // connected and allows user stories.
            FbStoryObject.SetActive(_battleView.Items[0].ItemType == "building"
                && StateManager.SocialServices.SocialService.IsConnected()
                && StateManager.SocialServices.SocialService.IsCanUserStory());

            InitAwards();
            InitButtons();
            InitDescription();
            // _playerSocialInfo stays null until this asynchronous callback arrives.
            StateManager.AllUsers.Get(StateManager.Service.Uid, OnPlayerSocialLoaded);
        }

        private void InitAwards()
        {
            GameObject prefab = StateManager.Display.LoadPrefab("UiLevelAwardView");
            // A single award view is created for the first item. Reposition lays out the grid
            // after the child is added.
            var awardView = NGUITools.AddChild(AwardsGrid.gameObject, prefab).GetComponent<UiLevelAwardView>() as UiLevelAwardView;
            awardView.Init(StateManager, _battleView.Items[0]);
            AwardsGrid.Reposition();
        }

        private void InitDescription()
        {
            // Buildings use the template's name and shop description keys. Other items use the
            // feature title key and the item's own Name as the description key.
            NameLabel.text = Localization.Get(_battleView.Items[0].ItemType == "building" ? _buildingTemplateView.Name : "ui-pve_feature_title");
            DescriptionLabel.text = Localization.Get(_battleView.Items[0].ItemType == "building" ? _buildingTemplateView.ShopDescription : _battleView.Items[0].Name);
        }

        private void InitButtons()
        {
            var buttonPlacer = ContinueButtonPlacer.GetComponent<ButtonPlacer>();
            GameObject prefab = StateManager.Display.LoadPrefab("button_" + buttonPlacer.ButtonSize + "_" + buttonPlacer.ButtonType);
            GameObject go = NGUITools.AddChild(ContinueButtonPlacer, prefab);
            go.GetComponent<UiButtonTextController>().Init(StateManager, buttonPlacer);
            go.GetComponent<UiButtonTextController>().TextLabel.text = Localization.Get("ui-continue");
            // The continue button goes through OnCloseClicked, the same path as closing the
            // dialog.
            UIEventListener.Get(go).onClickCustom += OnCloseClicked;
        }

        private void OnPlayerSocialLoaded(SocialConnect socialConnect)
        {
            if (socialConnect == null || StateManager == null) return;
            _playerSocialInfo = socialConnect.Data[StateManager.SocialServices.SocialService.Type];
        }

        /// <summary>
        /// Posts only for buildings, only while connected with the toggle checked, and never while
        /// the tutorial runs. The player's info is passed as both the user story's source and its
        /// target.
        /// </summary>
        private void SendNewBuildingStory()
        {
            if (_battleView.Items[0].ItemType == "building"
                && StateManager.SocialServices.SocialService.IsConnected()
                && FbStoryToggle.value
                && !StateManager.TutorialDirector.IsEnabled)
            {


                SocialAttachment attachmentLevelComplete = StateManager.Views.SocialAttachments[_buildingTemplateView.UnlockedPostAttachment];
                // The localized building name is inserted into the attachment text.
                attachmentLevelComplete.SetTextParams(Localization.Get(_buildingTemplateView.Name));
            
                StateManager.SocialPostManager.CreateUserStory(_playerSocialInfo, _playerSocialInfo, attachmentLevelComplete);
            }
        }

        /// <summary>
        /// The story is sent first, and then exactly one of three branches runs. The tutorial
        /// branch takes precedence over both the comic and the map screen.
        /// </summary>
        public override void OnCloseClicked(GameObject go)
        {
            SendNewBuildingStory();
            // The comic name comes from the zone's entry in map view "0". An empty name means the
            // zone has no comic.
            string comix = StateManager.Views.PveMapsView["0"].Match3Zones[_zone.Id].Comix;
            if (StateManager.TutorialDirector.IsEnabled)
            {
                StateManager.TutorialDirector.SkipCondition("victory_button_clicked");
                Hide();
            }
            else if (_pveBattle.Id == GetLastBattleOnZone(_zone.Id)
                && _oldScore == 0 //то есть первый раз прошел этот уровень => нужно проверить комикс
                && !string.IsNullOrEmpty(comix))
            {
                // For example, a first win (oldScore 0) of the zone's last battle, in a zone with
                // a comic, plays the comic. A replay with oldScore 120 goes to the map screen
                // instead.
                StartCoroutine(ShowComix(comix));
            }
            else
            {
                // The map screen receives the passed battle, its zone and the previous score,
                // flagged as a victory.
                StateManager.Display.ShowScreen(
                        "UIMapScreenView",
                        new Dictionary<string, object>
                            {
                                { "passedBattle", _pveBattle },                                
                                { "passedBattleZone", _zone },
                                { "prevBattleScore", _oldScore },
                                { "isVictory", true }
                            }
                        );
            }
        }
        /// <summary>
        /// The loop adds 0.002 per frame until the total passes 0.1, so it waits roughly fifty
        /// end-of-frame yields before the switch. The tutorial screen then opens with the content's
        /// resources. Once it is shown, the comic starts and leads on to the map screen with the
        /// same battle data. The dialog hides right after scheduling this.
        /// </summary>
        private System.Collections.IEnumerator ShowComix(string comixName)
        {
            float fadeAmount = 0f;
            float fadeTime = 0.1f;
            float delta = 0.002f;
            while (fadeAmount <= fadeTime)
            {
                float alpha = (fadeAmount / fadeTime) * 300f;
                fadeAmount += delta;
                yield return new WaitForEndOfFrame();
            }
            Dictionary<string, object> parametrs = new Dictionary<string, object>();
            ContentView viewDescription = StateManager.Views.ContentsView[comixName];
            List<string> resources = viewDescription.Resources;
            parametrs["resources"] = resources;
            StateManager.Display.ShowScreen("UITutorialScreenView", parametrs, () => StateManager.Display.ShowComix(comixName, new Dictionary<string, object>
                {
                    {"nextScreen",  "UIMapScreenView" },
                    {"pveMap", _pveMap },
                    {"zone", _zone },
                    {"battle", _pveBattle },
                    { "prevBattleScore", _oldScore },
                    { "isVignette", true }
                }));

            Hide();
        }

        /// <summary>
        /// Removes the pending player-info callback before the base teardown.
        /// </summary>
        protected override void OnDestroyed()
        {
            if (StateManager != null)
            {
                StateManager.AllUsers.RemoveCallback(StateManager.Service.Uid, OnPlayerSocialLoaded);
            }
            base.OnDestroyed();
        }

        /// <summary>
        /// Returns the id of the last battle in the zone's sorted list, which is taken as the
        /// largest. The zone must have at least one battle, or the index becomes -1 and throws.
        /// </summary>
        private string GetLastBattleOnZone(string zoneId)
        {
            List<PveBattle> list = StateManager.Player.PveMaps["0"].Zones[zoneId].SortingBattles();
            string id = list[list.Count - 1].Id; // самый большой
            return id;
        }
    }
}
