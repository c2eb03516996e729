/*
 * Runs the dialog shown after a PVE battle in which the player passed friends in rating. It shows
 * the player's and a friend's avatars, text saying how many friends were passed, an optional share
 * button and a delayed start animation. Init reads battle, zone and friend data from Param and
 * loads the friend asynchronously through AllUsers. Continuing or closing then plays a comix,
 * opens the new-building dialog, opens the map screen or just hides, depending on the dialog type
 * and the battle's old and new scores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.framework.models.pve_maps;
using Assets.framework.models.pve_maps.zones;
using Assets.framework.models.pve_maps.zones.battles;
using Assets.framework.social.requests.responses;
using Assets.game.Components.SocialAuth;
using Assets.game.ga;
using Assets.game.modelsView.characters;
using Assets.game.modelsView.content;
using Assets.game.modelsView.social;
using Assets.game.views.Buttons;
using Assets.game.views.Widgets;
using UnityEngine;
using ButtonColor = Assets.game.views.Buttons.ButtonColor;

namespace Assets.game.Components
{
    public class UiUpRatingController : UiDialogSocialController
    {
        public UILabel OvertakenFriendsLabel;
        public GameObject AvatarPlayerPlace;
        public GameObject AvatarFriendPlace;
        public SpriteRenderer Vignette;
        public GameObject ShareButtonPlacer;
        public Animator UpRatingAnimator;

        PveMap _pveMap;
        Zone _zone;
        PveBattle _pveBattle;
        Assets.game.modelsView.pve_maps.zones.battles.BattleView _battleView;

        /// <summary>
        /// The score before this battle; it stays 0 when Param has no "oldScore", and the continue
        /// logic treats 0 as never scored.
        /// </summary>
        int _oldScore;

        UiAvatarView _avatarPlayerView;
        UiAvatarView _avatarFriendView;
        /// <summary>
        /// True when dialogType is "on_score"; only then does continuing navigate anywhere,
        /// otherwise the dialog just hides.
        /// </summary>
        bool _onScore;
        /// <summary>
        /// The number of further friends passed besides the named one; it picks the plural wording
        /// in UpdateLabels.
        /// </summary>
        int _lastFriendsAmount;
        string _friendId;

        ISocialInfo _friendSocial;
        
        Assets.framework.models.ratings.FriendRating _friend;

        UiButtonTextController _shareButton;
        bool _buttonLock;
        /// <summary>
        /// Allows one share per dialog.
        /// </summary>
        bool _shareLock;

        ISocialInfo _playerSocialInfo;

        // Use this for initialization
        protected override void Init()
        {
            base.Init();

            // Every key read by cast here is required; only "oldScore" is checked first.
            _pveMap = (PveMap)Param["pveMap"];
            _zone = (Zone)Param["zone"];
            _pveBattle = (PveBattle)Param["battle"];
            _onScore = ((string)Param["dialogType"]) == "on_score";
            _lastFriendsAmount = (int)Param["lastFriendsAmount"];
            _friendId = (string) Param["lastFriendId"]; 

            // The battle view comes from PVE map "0" and the zone's battle with the given
            // "battleId".
            _battleView = StateManager.Views.PveMapsView["0"].Match3Zones[_zone.Id].BattlesView[(string)Param["battleId"]];
            if (Param.ContainsKey("oldScore"))
            {
                _oldScore = (int)Param["oldScore"];
            }

            InitButtons();
            HeadLabel.text = string.Format("{0} {1}", Localization.Get("ui-level"), _battleView.Title);
            // Placeholder text, kept until the friend loads and UpdateLabels replaces it.
            OvertakenFriendsLabel.text = Localization.Get("ui-surpass_friend");

            _avatarPlayerView = StateManager.Display.AddChild(AvatarPlayerPlace, "ui_avatar_view", true).GetComponent<UiAvatarView>();
            _avatarPlayerView.Init(StateManager, 160, 160);
            // The player avatar gets depth 30 and the friend's gets 20, so the player's draws on
            // top where they overlap.
            StateManager.Display.SetDepthRecursively(AvatarPlayerPlace.transform, 30);

            _avatarFriendView = StateManager.Display.AddChild(AvatarFriendPlace, "ui_avatar_view", true).GetComponent<UiAvatarView>();
            StateManager.Display.SetDepthRecursively(AvatarFriendPlace.transform, 20);
            _avatarFriendView.Init(StateManager, 120, 120);

            if (!string.IsNullOrEmpty(_friendId))
            {
                // The friend arrives asynchronously in OnFriendLoaded; OnDestroyed removes that
                // callback if the dialog closes first.
                StateManager.AllUsers.Get(_friendId, OnFriendLoaded);
            }
            // The player's own record is taken synchronously from the return value, and its entry
            // for the current social service becomes the author of any share.
            var playerSocialConnect = StateManager.AllUsers.Get(StateManager.Service.Uid);
            _playerSocialInfo = playerSocialConnect.Data[StateManager.SocialServices.SocialService.Type];

            if (_avatarPlayerView != null)
            {
                _avatarPlayerView.Load(playerSocialConnect.SocialInfo.PhotUrl);
            }
        }

        private void InitButtons()
        {
            // With no friend id, or with sharing disabled in config, no share button is created
            // and _shareButton stays null.
            if (!string.IsNullOrEmpty(_friendId) && StateManager.Config.ShareButtonEnabled)
            {
                var buttonPlacerComponent = ShareButtonPlacer.GetComponent<Assets.game.views.Buttons.ButtonPlacer>();
				_shareButton = StateManager.Display.AddChild(ShareButtonPlacer, "button_" + buttonPlacerComponent.ButtonSize + "_" + buttonPlacerComponent.ButtonType).GetComponent<UiButtonTextController>();
				_shareButton.Init(StateManager, buttonPlacerComponent);
				_shareButton.TextLabel.text = Localization.Get("ui-share");
				UIEventListener.Get(_shareButton.gameObject).onClickCustom += OnShareClicked;
            }
		}

        public void OnContinueClicked(GameObject go)
        {
            if (_onScore)
            {
                string comixName = StateManager.Views.PveMapsView["0"].Match3Zones[_zone.Id].Comix;
                //  if passed last battle and never won it show comix else go to map
                if (_pveBattle.Id == GetLastBattleOnZone(_zone.Id) && _oldScore == 0 && !string.IsNullOrEmpty(comixName))
                {
                    StartCoroutine(ShowComix(comixName));
                }
                else
                {
					// if new battle then first show screen with new unlock
					if (_oldScore == 0 && _pveBattle.Score > 0 && _battleView.Items.Length > 0)
                    {

                        // Passes the battle, its view, the zone, the old score and the map to the
                        // unlock dialog, then hides this one.
                        StateManager.Display.ShowDialog("UiNewBuildingUnlocked", new Dictionary<string, object>()
                        {
                            {"battle", _pveBattle},
                            {"battleView", _battleView},
                            {"zone", _zone},
                            {"oldScore", _oldScore},
                            {"pveMap", _pveMap}
                        });
                        Hide();
                    }
                    else
                    {
                        // Otherwise the map screen opens with the passed battle marked as a
                        // victory, along with its previous score.
                        StateManager.Display.ShowScreen("UIMapScreenView", new Dictionary<string, object>()
                        {
                            {"passedBattle", _pveBattle},
                            {"passedBattleZone", _zone},
                            {"prevBattleScore", _oldScore},
                            {"isVictory", true}
                        });
                    }
                }
            }
            else
            {
                Hide();
            }
        }

        public override void OnCloseClicked(GameObject go)
        {

            base.OnCloseClicked(go);
            // Closing takes the same path as continuing, after the base close handling.
            OnContinueClicked(go);
        }

        IEnumerator ShowComix(string comixName)
        {
            Vignette.enabled = true;
            SpriteRenderer backRenderer = Vignette;
            float fadeAmount = 0f;
            float fadeTime = 0.1f;
            float delta = 0.002f;

            // The vignette power rises from 0 to 300 in steps of 0.002 per frame up to 0.1, so the
            // fade takes about 50 frames whatever the frame time.
            while (fadeAmount <= fadeTime)
            {
                float alpha = fadeAmount / (fadeTime) * 300;
                backRenderer.material.SetFloat("_VignettePower", alpha);
                fadeAmount += delta;
                yield return new WaitForEndOfFrame();
            }

            Dictionary<string, object> parametrs = new Dictionary<string, object>();
            ContentView viewDescription = StateManager.Views.ContentsView[comixName];
            List<string> resources = viewDescription.Resources;
            // The tutorial screen receives the comix's resource list; the comix itself is shown
            // from the callback given to ShowScreen and leads on to the map screen.
            parametrs["resources"] = resources;

            StateManager.Display.ShowScreen("UITutorialScreenView", parametrs, delegate
            {
                StateManager.Display.ShowComix(comixName, new Dictionary<string, object>()
                {
                    {"nextScreen", "UIMapScreenView"},
                    {"pveMap", _pveMap},
                    {"zone", _zone},
                    {"battle", _pveBattle},
                    {"prevBattleScore", _oldScore},
                    {"isVignette", true},
                });
                
            });
            Hide();

        }

        string GetLastBattleOnZone(string zoneId)
        {
            // The zone must have at least one battle; the last one in SortingBattles order counts
            // as the zone's final battle.
            List<PveBattle> list = StateManager.Player.PveMaps["0"].Zones[zoneId].SortingBattles();
            string id = list[list.Count - 1].Id;
            return id;
        }

        private void CharacterInit()
        {
            BattleCharacterView view = StateManager.Views.CharactersView.BattleCharacters[_friend.UserId];

            if (_avatarFriendView != null)
            {
                _avatarFriendView.Load(StateManager.Display.ResourcesImageUrl + view.AvatarPath);
            }
            UpdateLabelsCharacter(Localization.Get(view.Name));
        }

        private void OnFriendLoaded(Assets.framework.models.social_connect.SocialConnect socialConnect)
        {
            // A null result keeps the placeholder text and leaves sharing to fall back on the
            // player as target.
            if (socialConnect == null)
            {
                return;
            }

            // Stored so that a later share post targets the friend.
            _friendSocial = socialConnect.Data[StateManager.SocialServices.SocialService.Type];

            if (_avatarFriendView != null)
            {
                _avatarFriendView.Load(socialConnect.SocialInfo.PhotUrl);
            }

            UpdateLabels(socialConnect.SocialInfo);
        }

        void UpdateLabels(ISocialInfo socialInfo)
        {
            // The count picks the plural form: 0 names only the friend, with a female variant
            // chosen by Sex; 1, 2 to 4, and 5 or more each use their own word. Example: 3 gives
            // the name, "and more", 3, the 2-3-4 friends word, then the "left behinds" text.
            if (_lastFriendsAmount == 0)
            {
                OvertakenFriendsLabel.text = socialInfo.Name + " " + ((socialInfo.Sex != Sex.Female) ? Localization.Get("ui-left_behind") : Localization.Get("ui-left_behind_female"));
            }
            else if (_lastFriendsAmount == 1)
            {
                OvertakenFriendsLabel.text = socialInfo.Name + " " + Localization.Get("ui-and_more") + " " + _lastFriendsAmount + " " + Localization.Get("ui-1_friend") + " " + Localization.Get("ui-left_behinds");
            }
            else if (_lastFriendsAmount == 2 || _lastFriendsAmount == 3 || _lastFriendsAmount == 4)
            {
                OvertakenFriendsLabel.text = socialInfo.Name + " " + Localization.Get("ui-and_more") + " " + _lastFriendsAmount + " " + Localization.Get("ui-2_3_4_friends") + " " + Localization.Get("ui-left_behinds");
            }
            else
            {
                OvertakenFriendsLabel.text = socialInfo.Name + " " + Localization.Get("ui-and_more") + " " + _lastFriendsAmount + " " + Localization.Get("ui-many_friends") + " " + Localization.Get("ui-left_behinds");
            }    
        }

        void UpdateLabelsCharacter(string userName)
        {
            // Same wording rules as UpdateLabels, but zero always uses "ui-left_behind", with no
            // sex check.
            if (_lastFriendsAmount == 0)
            {
                OvertakenFriendsLabel.text = userName + " " + Localization.Get("ui-left_behind");
            }
            else if (_lastFriendsAmount == 1)
            {
                OvertakenFriendsLabel.text = userName + " " + Localization.Get("ui-and_more") + " " + _lastFriendsAmount + " " + Localization.Get("ui-1_friend") + " " + Localization.Get("ui-left_behinds");
            }
            else if (_lastFriendsAmount == 2 || _lastFriendsAmount == 3 || _lastFriendsAmount == 4)
            {
                OvertakenFriendsLabel.text = userName + " " + Localization.Get("ui-and_more") + " " + _lastFriendsAmount + " " + Localization.Get("ui-2_3_4_friends") + " " + Localization.Get("ui-left_behinds");
            }
            else
            {
                OvertakenFriendsLabel.text = userName + " " + Localization.Get("ui-and_more") + " " + _lastFriendsAmount + " " + Localization.Get("ui-many_friends") + " " + Localization.Get("ui-left_behinds");
            }
        }

        public void OnShareClicked(GameObject go)
        {
            if (_shareLock)
                return;

            _shareLock = true;

            // The button is greyed and the lock stays set, so the post is requested only once.
            _shareButton.ChangeState(ButtonColor.Inactive);

            // Fullscreen is switched to windowed at the same resolution before posting.
            if (UnityEngine.Screen.fullScreen)
            {
                UnityEngine.Screen.SetResolution(UnityEngine.Screen.width, UnityEngine.Screen.height, false);
            }

            var socialAttachment = StateManager.Views.SocialAttachments["pve_battle_friend_overrun"];
            socialAttachment.SetTextParams(_friendId);
            // Until the friend has loaded, the player's own info is used as the target.
            StateManager.SocialPostManager.CreateWallPost(_playerSocialInfo, _friendSocial ?? _playerSocialInfo, socialAttachment);
        }

        protected override void OnShown()
        {
            base.OnShown();

            // The start trigger fires 0.5 s after the dialog is shown.
            StartCoroutine(DialogAnimation());
        }

        IEnumerator DialogAnimation()
        {            
            yield return new WaitForSeconds(0.5f);            
            UpRatingAnimator.SetTrigger("Start");
        }

        protected override void OnDestroyed()
        {
            // Removes the pending friend callback so a late response does not reach a destroyed
            // dialog.
            if (StateManager != null && !string.IsNullOrEmpty(_friendId))
            {
                StateManager.AllUsers.RemoveCallback(_friendId, OnFriendLoaded);
            }
            base.OnDestroyed();
        }
	}
}
