/*
 * Shows a badge with the number of incoming PvP entries newer than the player's stored offline-log
 * timestamp. Init starts a polling coroutine on the first UIRoot and moves the badge whenever the
 * screen orientation changes. OnDestroy unsubscribes from orientation changes and stops the
 * coroutine.
 */
using System;
using System.Collections;
using fastJSON;
using Assets.game.logger;
using UnityEngine;


namespace Assets.game.views.Buttons
{
    public class UiReplaysButton : MonoBehaviour
    {
        public UILabel AmountLabel;
        public UISprite AmountSpite;

        private stateManager.StateManager _stateManager;
        private Coroutine _checkReplayCountCoroutine;

        public void Init(stateManager.StateManager stateManager)
        {
            _stateManager = stateManager;
            // The coroutine runs on UIRoot.list[0] rather than on this component. It keeps running
            // after this object is gone unless OnDestroy stops it.
            _checkReplayCountCoroutine = UIRoot.list[0].StartCoroutine(ListenOfflineLog());
            ScreenInfo.OnOrientationChange += OnOrientationChange;
            OnOrientationChange();
        }

        void OnOrientationChange()
        {
            // On mobile in portrait the badge sits above the button at (0, 60). Otherwise it sits
            // to the right at (58, 0).
            bool isVertical = ScreenInfo.IsMobile && !ScreenInfo.IsHorizontal;
            AmountLabel.transform.parent.localPosition = isVertical ? new Vector3(0, 60) : new Vector3(58, 0);
        }

        /// <summary>
        /// Recounts every 3 seconds. Zero hides both the label and the sprite, and counts above 99
        /// are shown as "99+", so 120 new entries display "99+".
        /// </summary>
        private IEnumerator ListenOfflineLog()
        {
            while (true)
            {
                int counter = 0;
                double logTs = GetOfflineLogTs();
                foreach (var item in _stateManager.Player.IncomingPvp.Items)
                {
                    if (item.Value.Ts > logTs)
                    {
                        counter++;
                    }
                }

                if (counter == 0)
                {
                    AmountLabel.enabled = false;
                    AmountSpite.enabled = false;
                }
                else
                {
                    AmountLabel.enabled = true;
                    AmountLabel.text = (counter <= 99) ? counter.ToString() : "99+";
                    AmountSpite.enabled = true;
                }

                yield return new WaitForSeconds(3);
            }
        }

        /// <summary>
        /// A missing or empty setting returns 0, so every entry with a positive timestamp counts as
        /// new.
        /// </summary>
        private double GetOfflineLogTs()
        {
            string offlineLogTs = _stateManager.Player.Settings.GetString("offline_log_ts", string.Empty);
            double ts = 0;
            if (!string.IsNullOrEmpty(offlineLogTs))
            {
                ts = Convert.ToDouble(offlineLogTs);
            }
            return ts;
        }

        private void OnDestroy()
        {
            if (ScreenInfo.OnOrientationChange != null) ScreenInfo.OnOrientationChange -= OnOrientationChange;

            if (_checkReplayCountCoroutine != null && UIRoot.list.Count > 0)
                UIRoot.list[0].StopCoroutine(_checkReplayCountCoroutine);
        }
    }
}
