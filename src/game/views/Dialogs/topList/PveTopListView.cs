/*
 * Builds the friends leaderboard for one PVE battle and animates the player's climb when the new
 * battle score beats the old rating passed in the dialog parameters. The constructor takes the
 * map, zone and battle from the parameters, then UpdateView runs CheckUpInTop to get the old and
 * new 1-based places, runs FeelRating to build the sorted rows in _sortedFriends, and starts
 * LoadTop on the UI root. LoadTop spawns the rows, scrolls to the player, and then either hands
 * off to the base class climb animation or unlocks dragging. The order matters because FeelRating
 * reads _isUpPosition and LoadTop reads the list that FeelRating leaves behind.
 */
namespace Assets.game.views.Dialogs.topList
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using framework.models.pve_maps;
    using framework.models.pve_maps.zones;
    using framework.models.pve_maps.zones.battles;
    using framework.models.ratings;
    using UniLinq;
    using UnityEngine;

    public class PveTopListView : TopListBaseView
    {
        #region Constructors

        /// <summary>
        /// GetParam returns null for a missing key, and later steps dereference the map, zone and
        /// battle without checks, so the "pve_map", "zone" and "battle" parameters are all
        /// required.
        /// </summary>
        public PveTopListView(Assets.game.stateManager.StateManager stateManager, UiTopListController viewController, Dictionary<string, object> parameters) : base(stateManager, viewController,parameters)
        {
            _pveMap = GetParam<PveMap>("pve_map");
            _zone = GetParam<Zone>("zone");
            _pveBattle = GetParam<PveBattle>("battle");

            ViewController.HeaderLabel.text = Localization.Get("ui-top_pve");

            UpdateView();
        }

        #endregion

        #region Private methods

        private void UpdateView()
        {
            _playerOldPosition = 0;
            _playerNewPosition = 0;
            // The places are reset and then overwritten through the out parameters; the returned
            // flag decides both which rating FeelRating lists for the player and whether LoadTop
            // animates.
            _isUpPosition = CheckUpInTop(OldPlayerRating, out _playerOldPosition, out _playerNewPosition);

            FeelRating();
            ViewController.ConnectObject.SetActive(false);
            ViewController.InviteButtonPlacer.SetActive(true);
            // The rows are built in a coroutine on the UI root so that the layout can wait for the
            // end of the frame before repositioning.
            StateManager.Display.UiRoot.StartCoroutine(LoadTop());
        }

        public void GetInfo(out int playerOldPosition, out int playerNewPosition, out FriendRating friendRating)
        {
            playerOldPosition = _playerOldPosition;
            playerNewPosition = _playerNewPosition;
            // The stored new place is 1-based but is used directly as an index, so a new place of
            // 2 reads _sortedFriends[2], the third row; a missing or too-short list gives null
            // instead of throwing.
            friendRating = _sortedFriends == null || _sortedFriends.Count <= _playerNewPosition ? null : _sortedFriends[_playerNewPosition];
        }

        private void FeelRating()
        {
            // While a climb is pending, the player is listed at the old rating so the row starts
            // at the old place and the animation carries it up; otherwise the battle score is
            // used.
            var playerCurrentRating = !_isUpPosition
                ? _pveBattle.Score
                : OldPlayerRating;

            _sortedFriends = new List<FriendRating>();

            // Friend ratings are nested by map, zone and battle id, and each level is checked, so
            // a battle with no stored friend ratings adds nothing instead of throwing.
            if (StateManager.Ratings.FriendsPveRatings.ContainsKey(_pveMap.Id) && StateManager.Ratings.FriendsPveRatings[_pveMap.Id].ContainsKey(_zone.Id) &&
                StateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id].ContainsKey(_pveBattle.Id))
            {
                _sortedFriends.AddRange(StateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id][_pveBattle.Id]);
            }

            
            // Custom ratings from the battle's view are mixed in with the flag set to true, while
            // the player's own entry below passes false.
            var customRatings = StateManager.Views.PveMapsView[_pveMap.Id].Match3Zones[_zone.Id].BattlesView[_pveBattle.Id].CustomRatings;
            foreach (var pair in customRatings)
            {
                _sortedFriends.Add(new FriendRating(pair.Key, pair.Value, true));
            }

            //удаляем текущего юзера
            var currentUser = _sortedFriends.Exists(x => x.UserId == StateManager.Player.Id);
            if (currentUser)
            {
                // Only the first entry with the player's id is removed, so the player's stored
                // rating is replaced by the locally chosen one added below.
                var playerRating = _sortedFriends.Find(x => x.UserId == StateManager.Player.Id);
                _sortedFriends.Remove(playerRating);
            }

            // если результат прохождения ноль, то в топ не попадает
            if (_pveBattle.Score != 0)
            {
                _sortedFriends.Add(new FriendRating(StateManager.Player.Id, playerCurrentRating, false));
            }

            // OrderByDescending is a stable sort and the player is appended last, so a friend with
            // an equal rating stays above the player, which matches the >= counting in
            // CheckUpInTop.
            _sortedFriends = _sortedFriends.OrderByDescending(x => x.Rating).ToList();

            //скрыть если в топе нет друзей
            if (_sortedFriends.Count == 0)
            {
                ViewController.gameObject.SetActive(false);
            }

        }

        private IEnumerator LoadTop()
        {
            // Non-horizontal layouts use the vertical row prefab.
            var topListItemFinishLevel = OrientationType != TopListType.Horizontal ? "top_list_item_vertical" : "top_list_item";

            var playerPosition = 0;
            var amountAddedFriends = 0;
            foreach (var userRating in _sortedFriends)
            {
                amountAddedFriends++;
                UiTopListItem record;
                if (userRating.UserId == StateManager.Player.Id)
                {
                    // The player's 1-based row is kept for scrolling. It stays 0 when a zero score
                    // kept the player out of the list, and MoveToPlayer then makes no shift.
                    playerPosition = amountAddedFriends;

                    record = StateManager.Display.AddChild(ViewController.Grid.gameObject, topListItemFinishLevel)
                        .GetComponent<UiTopListItem>();
                    record.Init(StateManager, TopListItemType.Pve, userRating, amountAddedFriends, true, topListType: OrientationType);
                    // Init shows the listed rating, which during a climb is the old one, so the
                    // displayed amount is overwritten with the real battle score.
                    record.SetAmount(_pveBattle.Score);
                }
                else
                {
                    record = StateManager.Display.AddChild(ViewController.Grid.gameObject, topListItemFinishLevel)
                        .GetComponent<UiTopListItem>();
                    record.Init(StateManager, TopListItemType.Pve, userRating, amountAddedFriends, false, topListType: TopListType.Horizontal);
                }
                // PVE rows hide the rating icon, while the PVP list shows it.
                record.RatingIcon.SetActive(false);
                Items.Add(record);
            }

            //дожидаемся заполнения записей и репозиция
            yield return new WaitForEndOfFrame();
            ViewController.Grid.Reposition();
            ViewController.ScrollView.ResetPosition();
            yield return new WaitForEndOfFrame();
            //смещаем таблицу к положению пользователя
            MoveToPlayer(playerPosition);

            //если игрок поднялся, то сначала анимируем
            if (_isUpPosition)
            {
                ShowAnimation(playerPosition, _playerNewPosition);
            }
            else
            {
                // The base constructor disabled dragging. Without a climb it is re-enabled here;
                // otherwise the climb animation re-enables it when it ends.
                ViewController.DragCollider.enabled = true;
            }
        }

        /// <summary>
        /// Each place starts at 1, and every other user rated at least the compared value pushes it
        /// down by one. For example, friends at 500, 300 and 200 with an old rating of 250 and a
        /// score of 400 give old place 3 and new place 2, which is a climb.
        /// </summary>
        private bool CheckUpInTop(int oldPlayerRating, out int oldPosition, out int newPosition)
        {
            var playerOldPlace = 1;
            var playerNewPlace = 1;

            var playerCurrentRating = _pveBattle.Score;

            var ratings = new List<FriendRating>();

            if (StateManager.Ratings.FriendsPveRatings.ContainsKey(_pveMap.Id) && StateManager.Ratings.FriendsPveRatings[_pveMap.Id].ContainsKey(_zone.Id) &&
                StateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id].ContainsKey(_pveBattle.Id))
            {
                ratings.AddRange(StateManager.Ratings.FriendsPveRatings[_pveMap.Id][_zone.Id][_pveBattle.Id]);
            }


            var customRatings = StateManager.Views.PveMapsView[_pveMap.Id].Match3Zones[_zone.Id].BattlesView[_pveBattle.Id].CustomRatings;
            foreach (var pair in customRatings)
            {
                ratings.Add(new FriendRating(pair.Key, pair.Value, true));
            }
            var sortedFriends = ratings.OrderByDescending(x => x.Rating).ToList();

            foreach (var ratingUser in sortedFriends)
            {
                //выше того, что мы успели посмотреть - поднялся
                if (ratingUser.UserId != StateManager.Player.Id && ratingUser.Rating >= oldPlayerRating)
                    playerOldPlace++;
                //сравниваем по серверному рейтингу
                if (ratingUser.UserId != StateManager.Player.Id && ratingUser.Rating >= playerCurrentRating)
                    playerNewPlace++;
            }

            oldPosition = playerOldPlace;
            newPosition = playerNewPlace;

            TopListType type = ScreenInfo.IsHorizontal ? TopListType.Horizontal : TopListType.Vertical; 

            // A climb is only reported for the horizontal layout, and only when the current screen
            // orientation matches it.
            return (playerOldPlace > playerNewPlace) && OrientationType == TopListType.Horizontal && type == OrientationType;
        }

        #endregion

        #region fields

        private PveMap _pveMap;
        private Zone _zone;
        private PveBattle _pveBattle;

        private List<FriendRating> _sortedFriends;
        /// <summary>
        /// Both places are 1-based, as produced by CheckUpInTop.
        /// </summary>
        private int _playerOldPosition;
        private int _playerNewPosition;
        private bool _isUpPosition;

        private Timer _timerDialog;
        private bool _isLogging;
        private bool _hideLoadedDialog;
        private bool _isShowLoadedDialog;

        #endregion
    }
}
