/*
 * Builds the friends leaderboard for PVP, ranking by the player's "pvp" static resource amount,
 * and animates the player's climb when that amount beats the old rating from the dialog
 * parameters. The constructor runs CheckUpInTop for the old and new 1-based places, runs
 * FeelRating for the sorted rows, and then starts LoadTop on the UI root. LoadTop spawns the rows,
 * scrolls to the player, and either runs the base class climb or unlocks dragging. Unlike the PVE
 * list, the player is always added and the dialog is never hidden.
 */
namespace Assets.game.views.Dialogs.topList
{
    using System.Collections;
    using System.Collections.Generic;
    using framework.models.ratings;
    using UniLinq;
    using UnityEngine;

    public class PvpTopListView : TopListBaseView
    {
        #region Constructors

        public PvpTopListView(Assets.game.stateManager.StateManager stateManager, UiTopListController viewController, Dictionary<string, object> parameters) : base(stateManager, viewController,parameters)
        {
            ViewController.HeaderLabel.text = Localization.Get("ui-top_pvp");

            _playerOldPosition = 0;
            _playerNewPosition = 0;
            // FeelRating reads the flag set here, so this call has to come first.
            _isUpPosition = CheckUpInTop(OldPlayerRating, out _playerOldPosition, out _playerNewPosition);

            FeelRating();
            stateManager.Display.UiRoot.StartCoroutine(LoadTop());
        }

        private void FeelRating()
        {
            // A pending climb lists the player at the old rating so the row starts at its old
            // place; otherwise the current pvp amount is listed.
            var playerCurrentRating = !_isUpPosition
                ? StateManager.Player.StaticResources["pvp"].Amount
                : OldPlayerRating;

            _sortedFriends = new List<FriendRating>();

            // Only the dictionary values are used, and the sort below sets their order.
            foreach (var pair in StateManager.Ratings.FriendsPvpRatings)
            {
                _sortedFriends.Add(pair.Value);
            }

            //удаляем текущего юзера
            var currentUser = _sortedFriends.Exists(x => x.UserId == StateManager.Player.Id);
            if (currentUser)
            {
                var playerRating = _sortedFriends.Find(x => x.UserId == StateManager.Player.Id);
                _sortedFriends.Remove(playerRating);
            }

            // The player is appended after the removal and before the stable sort, so friends tied
            // with the player stay above it, consistent with the >= counts in CheckUpInTop.
            _sortedFriends.Add(new FriendRating(StateManager.Player.Id, playerCurrentRating, false));
            _sortedFriends = _sortedFriends.OrderByDescending(pair => pair.Rating).ToList();
        }

        public void GetInfo(out int playerOldPosition, out int playerNewPosition, out FriendRating friendRating)
        {
            playerOldPosition = _playerOldPosition;
            playerNewPosition = _playerNewPosition;
            // The index is the new place minus one. Without a climb this is the player's own row,
            // because exactly newPlace - 1 users rank at or above the current amount. During a
            // climb the player still sits at the old place, so it is the row the player will take
            // over.
            friendRating = _sortedFriends[_playerNewPosition - 1];
        }

        private IEnumerator LoadTop()
        {
            var topListItemFinishLevel = OrientationType != TopListType.Horizontal ? "top_list_item_vertical" : "top_list_item";

            var amountAddedFriends = 0;
            var playerPosition = 0;
            foreach (var userRating in _sortedFriends)
            {
                amountAddedFriends++;
                UiTopListItem record;
                if (userRating.UserId == StateManager.Player.Id)
                {
                    // The 1-based row of the player is kept for MoveToPlayer and as the starting
                    // slot of the climb.
                    playerPosition = amountAddedFriends;
                    record = StateManager.Display.AddChild(ViewController.Grid.gameObject, topListItemFinishLevel)
                        .GetComponent<UiTopListItem>();
                    record.RatingIcon.SetActive(true);
                    record.Init(StateManager, TopListItemType.Pvp, userRating, amountAddedFriends, true);
                    // Shows the current pvp amount even while the row is positioned by the old
                    // rating.
                    record.SetAmount(StateManager.Player.StaticResources["pvp"].Amount);
                }
                else
                {
                    record = StateManager.Display.AddChild(ViewController.Grid.gameObject, topListItemFinishLevel)
                        .GetComponent<UiTopListItem>();
                    record.RatingIcon.SetActive(true);
                    record.Init(StateManager, TopListItemType.Pvp, userRating, amountAddedFriends, false);
                }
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
                // Dragging stays off during a climb until the base class animation ends.
                ViewController.DragCollider.enabled = true;
            }
        }

        /// <summary>
        /// Uses the same counting as the PVE list: entries with the player's id are skipped, and
        /// ties count as above. With friends at 40, 30 and 20, an old rating of 25 and a current
        /// amount of 35, the old place is 3 and the new place is 2.
        /// </summary>
        private bool CheckUpInTop(int oldPlayerRating, out int oldPosition, out int newPosition)
        {
            var playerOldPlace = 1;
            var playerNewPlace = 1;

            var playerCurrentRating = StateManager.Player.StaticResources["pvp"].Amount;


            var ratings = new List<FriendRating>();

            foreach (var pair in StateManager.Ratings.FriendsPvpRatings)
            {
                ratings.Add(pair.Value);
            }

            ratings = ratings.OrderByDescending(pair => pair.Rating).ToList();

            foreach (var ratingUser in ratings)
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

            // Unlike the PVE check, this one does not compare against the current screen
            // orientation.
            return (playerOldPlace > playerNewPlace) && OrientationType == TopListType.Horizontal;
        }

        #endregion


        private bool _isUpPosition;
        private int _playerOldPosition;
        private int _playerNewPosition;
        private List<FriendRating> _sortedFriends;
    }
}
