/*
 * Handles a button that loads a friend's map from the server and shows it in the friend screen.
 * Before clicks do anything, Init must set the user id and score and SetButtonActive must enable
 * the button. A click sends get_friend_map. An "empty" result leads to an init_pvp request, and
 * once that succeeds get_friend_map is sent again, each step delayed 0.5 s by a Timer kept in
 * _timers. Every callback returns at once after the object is destroyed, and OnLoadFriend reports
 * whether a map was shown.
 */
using System;
using System.Collections.Generic;
using Assets.game.logger;
using Assets.game.stateManager.display;
using fastJSON;
using UnityEngine;
using assets.framework.core.repositories;
using assets.framework.service;
using assets.framework.models.time;
using Assets.framework.models.map;

namespace Assets.game.views.Buttons
{
    public class UiGetFriendViewButton : MonoBehaviour
    {
        public UISprite button;
        protected stateManager.StateManager StateManager;

        private bool _isButtonActive;
        private string _id;

        public Action<bool> OnLoadFriend;
        public Action OnClickButton;

        private int _score;

        private bool _isInited;

        /// <summary>
        /// Set in OnDestroy and checked by every request and timer callback. The check also stops
        /// them from adding to _timers after it has been set to null.
        /// </summary>
        private bool _destoyed = false;


        private List<Timer> _timers = new List<Timer>();

        public void Init(stateManager.StateManager stateManager, string userId, int score)
        {
            StateManager = stateManager;
            _id = userId;
            _score = score;
            _isInited = true;
        }

        /// <summary>
        /// Disposes pending timers so none of them can start a new request. The list is set to
        /// null, so the _destoyed checks are what keep later callbacks from adding to it.
        /// </summary>
        public void OnDestroy()
        {
            _destoyed = true;
            if (_timers != null)
            {
                foreach (var timer in _timers)
                    timer.Dispose();
                _timers.Clear();
                _timers = null;
            }
        }

        /// <summary>
        /// OnClickButton fires before the request is sent, and only when the button is both inited
        /// and active.
        /// </summary>
        public void OnGetFriendViewClicked(GameObject go)
        {
            if (_isInited && _isButtonActive)
            {
                if (OnClickButton != null)
                    OnClickButton();

                GetFriend();
            }

        }

        private void GetFriend()
        {
            if (_destoyed)
                return;
            // The failure handler turns the response into JSON for the log and the message box. If
            // that throws, for example on a null node, a fixed error text is shown instead.
            // OnLoadFriend is not called on this path.
            StateManager.Service.SingleRequest(
                new Request(
                    "get_friend_map",
                    new Dictionary<string, object> { { "friend", _id } },
                    OnGetFriendComplete,
                    delegate (RawNode rawNode)
                    {
                        string test;
                        try
                        {
                            test = JSON.Instance.ToJSON(rawNode.Dictionary);
                            GameLogger.LogError(test);
                        } catch {
                            test = "Error: input RawNode is null";
                            GameLogger.LogError(test);
                        }
                        StateManager.Display.ShowDialog(
                            "UIMessageBoxDialog",
                            new Dictionary<string, object> { { "text", test } }
                            );
                    }
                ),
                StateManager.Config.UseRequestsCompression);
        }


        private void InitPvpRequest()
        {
            if (_destoyed)
                return;

            List<string> appFriendsFbIds = new List<string>();
            foreach (var friend in StateManager.SocialServices.SocialService.Friends)
            {
                if (friend.Value.IsAppUser)
                    appFriendsFbIds.Add(friend.Key);
            }

            // Sent without request compression, unlike get_friend_map, which follows the config
            // setting.
            StateManager.Service.SingleRequest(
                new Request(
                    "init_pvp",
                    null,
                    OnInitComplete,
                    OnInitCompleteError
                ),
                false
            );
        }


        private void OnGetFriendComplete(RawNode rawNode)
        {
            if (_destoyed)
                return;
            // An "empty" result schedules init_pvp after a 0.5 s timer. Any other result is parsed
            // later on the Update loop through SyncCaller.
            if (rawNode.GetString("result", string.Empty) == "empty")
                _timers.Add(Timer.Create(0.5f, InitPvpRequest, true));
            else
                SyncCaller.Add(() =>
                {
                    // Map nodes are read from "builder_maps" with '/' as the path separator. Only
                    // map "0" is checked and passed on, and a map with no cells counts as no map.
                    var user = rawNode.GetNode("builder_maps", '/');
                    BuilderMaps builderMaps = new BuilderMaps("builder_maps",
                        StateManager.Repositories.Get("builder_maps"),
                        user,
                        new BuilderMapEvent(),
                        StateManager.Player);

                    if (builderMaps["0"].Cells.Count() > 0)
                    {
                        if (OnLoadFriend != null)
                            OnLoadFriend(true);
                        StateManager.Display.ShowScreen(
                            "UIFriendScreenView",
                            new Dictionary<string, object>
                            {
                                 { "builderMap", builderMaps["0"] }, { "userId", _id }, { "score", _score }
                            }
                        );
                    }
                    else if (OnLoadFriend != null)
                        OnLoadFriend(false);
                }, SyncCallerLoop.Update);
        }

        public void SetButtonActive(bool isActive)
        {
            _isButtonActive = isActive;
        }

        private void OnInitComplete(RawNode obj)
        {
            if (_destoyed)
                return;
            _timers.Add(Timer.Create(0.5f, GetFriend, true));
        }

        /// <summary>
        /// Reports the failure the same way as the get_friend_map failure handler, then tells
        /// listeners that no friend was loaded.
        /// </summary>
        private void OnInitCompleteError(RawNode rawNode)
        {
            if (_destoyed)
                return;
            string test;
            try {
                test = JSON.Instance.ToJSON (rawNode.Dictionary);
                GameLogger.LogError (test);
            } catch {
                test = "Error: input RawNode is null";
                GameLogger.LogError (test);

            }


            StateManager.Display.ShowDialog(
                "UIMessageBoxDialog",
                new Dictionary<string, object> { { "text", test } }
            );


            if (OnLoadFriend != null)
                OnLoadFriend(false);
        }
    }
}
