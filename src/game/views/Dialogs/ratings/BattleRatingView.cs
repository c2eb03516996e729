/*
 * Builds a rating card that shows the player's new position, a crown for the top places, avatars
 * for the player and for one friend, and a sentence naming that friend plus a count of further
 * friends. Init must be called first: it stores the parameter dictionary, hides the widget, reads
 * typed values through GetParam and then builds everything in InitUpRating. The player's and real
 * friends' social data arrive through asynchronous AllUsers callbacks. A game character in the
 * friend slot is instead resolved at once from local view data. Animate plays the reveal animation
 * separately.
 */
using Assets.framework.models.ratings;
using Assets.framework.models.social_connect;
using Assets.game.Components.SocialAuth;
using Assets.game.modelsView.characters;
using Assets.game.modelsView.content;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views.Widgets;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.Dialogs.ratings
{
    class BattleRatingView : MonoBehaviour
    {
        public UIWidget Widget;
        public GameObject Background;
        public UILabel FriendNameLabel;
        public UISprite CrownSprite;
        public GameObject PlayerAvatarPlacer;
        public GameObject FriendAvatarPlacer;
        public UILabel OvertakenFriendsLabel;
        public Animation OverAnimation;
        /// <summary>
        /// Starts empty so GetParam works before Init; Init then points this at the caller's
        /// dictionary by reference rather than copying it.
        /// </summary>
        private Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private UiAvatarView _avatarPlayerView;
        private UiAvatarView _avatarFriendView;
        private bool _isPve;
        private int _playerNewPosition;
        private int _lastFriendsAmount;
        private FriendRating _friendRating;
        private StateManager _stateManager;

        public void Init(StateManager stateManager, Dictionary<string, object> parameters)
        {
            _stateManager = stateManager;
            _parameters = parameters;
            // Starts fully transparent; this class never raises the alpha itself.
            Widget.alpha = 0f;

            // Missing keys yield default values (false, 0, null), so an absent friend_rating skips
            // the whole friend setup and an absent position reads as 0.
            _isPve = GetParam<bool>("is_pve");
            _playerNewPosition = GetParam<int>("player_position");
            _lastFriendsAmount = GetParam<int>("last_friends_amount");
            _friendRating = GetParam<FriendRating>("friend_rating");
            InitUpRating();
        }

        /// <summary>
        /// Looks the key up and unboxes the value to T; a missing key gives default(T), while a
        /// stored value of another type makes the cast throw InvalidCastException.
        /// </summary>
        protected T GetParam<T>(string key)
        {
            if (_parameters.ContainsKey(key))
            {
                return (T)_parameters[key];
            }

            return default(T);
        }

        private void InitUpRating()
        {
            // Hidden before anything else; the callbacks below only set its text and do not show
            // it.
            OvertakenFriendsLabel.enabled = false;
            // Positions of 3 or less show a crown whose content key embeds the position, e.g. 2
            // gives TopList_2Place_Large; any larger position hides the crown sprite instead.
            if (_playerNewPosition <= 3)
            {
                ContentView contentView = _stateManager.Views.ContentsView[string.Format("TopList_{0}Place_Large", _playerNewPosition)];
                CrownSprite.atlas = _stateManager.Display.LoadAtlas(contentView);
                CrownSprite.spriteName = contentView.Sprite;
            }
            else
            {
                CrownSprite.enabled = false;
            }

            // Both avatar views are created before the user requests go out, so the load callbacks
            // have a view to fill; the player avatar is 160 square and the friend's is 120.
            _avatarPlayerView = _stateManager.Display
              .AddChild(PlayerAvatarPlacer, "ui_avatar_view").GetComponent<UiAvatarView>();
            _avatarPlayerView.Init(_stateManager, 160, 160);

            _avatarFriendView = _stateManager.Display
                .AddChild(FriendAvatarPlacer, "ui_avatar_view").GetComponent<UiAvatarView>();
            _avatarFriendView.Init(_stateManager, 120, 120);

            // Fetches the current user's social data asynchronously; OnPlayerLoaded loads the
            // photo when it arrives.
            _stateManager.AllUsers.Get(_stateManager.Service.Uid, OnPlayerLoaded);

            if (_friendRating != null)
            {
                // Characters are resolved from local view data immediately, while real friends
                // need a second asynchronous user fetch.
                if (_friendRating.IsCharacter)
                {
                    CharacterInit();
                }
                else
                {
                    _stateManager.AllUsers.Get(_friendRating.UserId, OnFriendLoaded);
                }
            }
        }

        private void OnPlayerLoaded(SocialConnect socialConnect)
        {
            // A null result leaves the player avatar blank instead of throwing.
            if (socialConnect == null) return;

            if (_avatarPlayerView != null)
            {
                _avatarPlayerView.Load(socialConnect.SocialInfo.PhotUrl);
            }
        }

        private void OnFriendLoaded(SocialConnect socialConnect)
        {
            // Returns on a failed fetch or on missing view references; in that case neither the
            // name nor the sentence is set.
            if (socialConnect == null || _avatarFriendView == null || FriendNameLabel == null)
                return;

            _avatarFriendView.Load(socialConnect.SocialInfo.PhotUrl);
            FriendNameLabel.text = socialConnect.SocialInfo.Name;

            UpdateLabels(socialConnect.SocialInfo);
        }

        private void CharacterInit()
        {
            // Indexes BattleCharacters by the rating's UserId, so a character id missing from that
            // table throws here.
            BattleCharacterView battleCharacterView = _stateManager.Views.CharactersView.BattleCharacters[_friendRating.UserId];
            
            if (_avatarFriendView != null)
            {
                // Character avatars are loaded from the resource image base URL joined with the
                // character's relative avatar path.
                _avatarFriendView.Load(_stateManager.Display.ResourcesImageUrl + battleCharacterView.AvatarPath);
            }

            FriendNameLabel.text = Localization.Get(battleCharacterView.Name);

            // Passes the localized name, so the sentence uses the same text as the name label.
            UpdateLabelsCharacter(Localization.Get(battleCharacterView.Name));
        }

        public void Animate()
        {
            OverAnimation.Play("showOverFriend");
        }

        /// <summary>
        /// Builds the sentence from the friend's name and _lastFriendsAmount, choosing the friend
        /// noun key by count; for example 3 joins the name, ui-and_more, 3, ui-2_3_4_friends and
        /// ui-left_behinds with spaces.
        /// </summary>
        private void UpdateLabels(ISocialInfo socialInfo)
        {
            // With no further friends only the name and a singular phrase are shown, using a
            // separate key when the friend is female.
            if (_lastFriendsAmount == 0)
            {
                OvertakenFriendsLabel.text = socialInfo.Name + " " + (socialInfo.Sex == Sex.Female ? Localization.Get("ui-left_behind_female") : Localization.Get("ui-left_behind"));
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
                // Five or more, and also any negative count, fall through to the many-friends key.
                OvertakenFriendsLabel.text = socialInfo.Name + " " + Localization.Get("ui-and_more") + " " + _lastFriendsAmount + " " + Localization.Get("ui-many_friends") + " " + Localization.Get("ui-left_behinds");
            }
        }


        /// <summary>
        /// Mirrors UpdateLabels for game characters, which carry no sex, so the zero case always
        /// uses ui-left_behind.
        /// </summary>
        private void UpdateLabelsCharacter(string userName)
        {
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
    }
}
