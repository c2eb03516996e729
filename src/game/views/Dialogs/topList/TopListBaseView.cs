/*
 * Shared base for the leaderboard dialogs. It reads the common dialog parameters, scrolls the list
 * so the player's row is visible, and plays the climb animation in which the player's row swaps
 * upward past the rows above it. Every animation coroutine runs on the UI root and is kept in a
 * list so that OnDestroy, wired to the controller's destroy callback, can stop them. A counter of
 * running move and scroll coroutines lets the climb wait for each swap to finish before the next
 * one starts. The drag collider stays disabled until a subclass or the climb re-enables it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.game.Components;
using Assets.framework.models.ratings;
using UnityEngine;

namespace Assets.game.views.Dialogs.topList
{
    public enum TopListType
    {
        Horizontal,
        Vertical
    }

    public class TopListBaseView
    {
        #region const

        /// <summary>
        /// Base of the per-step value given to the move coroutines, which move that many one-unit
        /// steps between fixed-update waits, so a larger value moves faster.
        /// </summary>
        private const int Speed = 6;

        #endregion

        #region Constructors

        protected Assets.game.stateManager.StateManager StateManager;
        protected UiTopListController ViewController;
        protected int OldPlayerRating;
        protected bool _facebookConnected;

        public TopListBaseView(Assets.game.stateManager.StateManager stateManager, UiTopListController viewController, Dictionary<string, object> parameters)
        {
            StateManager = stateManager;
            ViewController = viewController;
            Parameters = parameters;
            // The controller calls this when it is destroyed, which lets the view stop coroutines
            // that run on the UI root rather than on the controller.
            ViewController.onDestroy = OnDestroy;

            // Dragging stays off until the rows are laid out and any climb has finished.
            ViewController.DragCollider.enabled = false;

            // A missing old rating reads as 0.
            OldPlayerRating = GetParam<int>("old_rating");
            // The stored value is unboxed directly, so it must be a TopListType; without the key
            // the list is horizontal.
            OrientationType = (TopListType)(parameters.ContainsKey("top_list_type") ? parameters["top_list_type"] : TopListType.Horizontal);

            _facebookConnected = StateManager.SocialServices.SocialService.IsConnected();
        }

        protected T GetParam<T>(string key)
        {
            // Absent keys give default(T); a stored value of a different type makes the cast throw
            // InvalidCastException.
            return Parameters.ContainsKey(key) ? (T)Parameters[key] : default(T);
        }

        public void ShowAnimation(int playerOldPosition, int playerNewPosition)
        {
            // Ignores a second request while a climb is running; AnimateUpPlayer clears the flag
            // at its end.
            if (isPlay) return;
            isPlay = true;

            _aniamateCoroutines.Add(StateManager.Display.UiRoot.StartCoroutine(AnimateUpPlayer(playerOldPosition, playerNewPosition)));
        }

        private void MoveObject(Transform objectTransform, int offset, int delay)
        {
            // The counter rises before the coroutine starts and the coroutine lowers it when done,
            // so AnimateUpPlayer can wait for zero.
            _activeMovesCounter++;
            _aniamateCoroutines.Add(StateManager.Display.UiRoot.StartCoroutine(MoveAnimation(objectTransform, offset, delay)));
        }

        private void ScrollObject(int offset, int delay)
        {
            _activeMovesCounter++;
            _aniamateCoroutines.Add(StateManager.Display.UiRoot.StartCoroutine(ScrollAnimation(offset, delay)));
        }

        protected void MoveToPlayer(int playerPosition)
        {
            // Rows 1 to 5 need no scroll. For row 8 with a 100-unit cell height, the content moves
            // by 400, which is four rows, and the clamp afterwards pulls back any overshoot at the
            // end of the list.
            if (playerPosition > 5)
            {
                var offset = ViewController.Grid.cellHeight * (playerPosition - 4);
                ViewController.ScrollView.MoveRelative(new Vector3(0, offset));
            }

            ViewController.ScrollView.RestrictWithinBounds(true);
        }

        private IEnumerator MoveAnimation(Transform objectTransform, int offset, int speed)
        {
            // Moves one unit per iteration and waits for a fixed update on iterations 0, speed,
            // 2*speed and so on. An offset of 100 with a speed of 18 waits 6 times, about 18 units
            // per fixed step; an offset of 0 finishes at once.
            for (var i = 0; i < Mathf.Abs(offset); i++)
            {
                objectTransform.localPosition += new Vector3(0, Mathf.Sign(offset));
                if (i % speed == 0)
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            _activeMovesCounter--;
        }

        private IEnumerator ScrollAnimation(int offset, int speed)
        {
            for (var i = 0; i < Mathf.Abs(offset); i++)
            {
                ViewController.ScrollView.MoveRelative(new Vector3(0, Mathf.Sign(offset)));
                if (i % speed == 0)
                {
                    yield return new WaitForFixedUpdate();
                }
            }

            _activeMovesCounter--;
        }

        private IEnumerator AnimateUpPlayer(int playerOldPosition, int playerNewPosition)
        {
            yield return new WaitForSeconds(1f);
            // amountDown is the number of rows to climb, and index starts at the row directly
            // above the player's old slot.
            var amountDown = Mathf.Abs(playerOldPosition - playerNewPosition);
            var playerIndex = playerOldPosition - 1;
            var lastIndex = Items.IndexOf(Items.Last());
            var playerView = Items[playerIndex];
            var index = playerIndex - 1;

            // Limits how many swaps also scroll the view. Going from old place 8 to new place 2,
            // not on the last row, gives 6 - 1 - 1 = 4, so the last two swaps move only the rows.
            var scrollCount = amountDown
                              - Mathf.Max(0, 3 - playerNewPosition)
                              - (playerIndex == lastIndex ? 2 : 1);
            var shiftDistance = (int) ViewController.Grid.cellHeight;

            StateManager.Display.SetDepthRecursively(playerView.transform, 50);
            playerView.TweenScale.PlayForward();
            yield return new WaitForSeconds(playerView.TweenScale.duration);

            var tweenPosition = playerView.TweenPosition;
            // The tween's configured to.y is reused as a lift distance: the row rises by it and
            // drops back, and the same bounce is played downward after the climb.
            var distance = tweenPosition.to.y;
            tweenPosition.from = new Vector3(playerView.transform.localPosition.x, playerView.transform.localPosition.y);
            tweenPosition.to = new Vector3(playerView.transform.localPosition.x, playerView.transform.localPosition.y + distance);
            tweenPosition.PlayForward();
            yield return new WaitForSeconds(tweenPosition.duration);
            tweenPosition.PlayReverse();
            yield return new WaitForSeconds(tweenPosition.duration);


            for (var i = 0; i < amountDown; i++)
            {
                // Early swaps get a larger value and so move faster. With 6 rows to climb, the
                // first swap uses 6 + 12 = 18 and the last uses 6 + 2 = 8.
                var speed = Speed + (amountDown - i)*2;

                if (i < scrollCount)
                {
                    ScrollObject(-shiftDistance, speed);
                }
                // Items keeps its order; only positions and shown Ids change, so index - i walks
                // up through the rows above the player's original slot.
                MoveObject(Items[index - i].gameObject.transform, -shiftDistance, speed);
                Items[index - i].Id++;
                MoveObject(playerView.transform, shiftDistance, speed);
                playerView.Id--;

                // Waits until every move and scroll of this swap has finished before starting the
                // next one.
                while (_activeMovesCounter != 0)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            tweenPosition.from = new Vector3(playerView.transform.localPosition.x, playerView.transform.localPosition.y);
            tweenPosition.to = new Vector3(playerView.transform.localPosition.x, playerView.transform.localPosition.y - distance);
            tweenPosition.PlayForward();
            yield return new WaitForSeconds(tweenPosition.duration);
            tweenPosition.PlayReverse();
            yield return new WaitForSeconds(tweenPosition.duration);

            playerView.TweenScale.PlayReverse();
            yield return new WaitForSeconds(playerView.TweenScale.duration);
            // An Id of 1 means the player ended in first place.
            if (playerView.Id == 1)
            {
                playerView.PlayInTopFx();
            }
            StateManager.Display.SetDepthRecursively(playerView.transform, -50);
            ViewController.DragCollider.enabled = true;
            isPlay = false;
        }

        protected virtual void OnDestroy()
        {
            ViewController.onDestroy = null;
            // The controller's own StopAllCoroutines does not reach coroutines started on the UI
            // root, so each tracked one is stopped here.
            foreach (var aniamateCoroutine in _aniamateCoroutines)
            {
                if(aniamateCoroutine != null) StateManager.Display.UiRoot.StopCoroutine(aniamateCoroutine);
            }
        }

        #endregion

        #region fields

        protected List<UiTopListItem> Items = new List<UiTopListItem>();

        protected Dictionary<string, object> Parameters = new Dictionary<string, object>();
        protected UiDialogController _dialogLoader;
        protected TopListType OrientationType;
        private int _activeMovesCounter = 0;
        private bool isPlay;
        private readonly List<Coroutine> _aniamateCoroutines = new List<Coroutine>();
        #endregion
    }
}
