/*
 * Tracks how many friend invites were made within a window that starts at the first invite,
 * persisting the list, the count and the start time in player settings. Init must run before Save
 * or Check, which use the state it loads.
 */
using System;
using System.Collections.Generic;
using Assets.game.Components.SocialAuth;
using Assets.game.stateManager;
using assets.framework.models.time;

namespace Assets.game.Components
{
    public class GetFreeSteps
    {
        List<object> _dataFriend;
        int _countInvite;
        double _tsFirstInvite;
        StateManager _stateManager;

        public GetFreeSteps()
        {
        }

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;

            _dataFriend = _stateManager.Player.Settings.GetObject("data_free_booster_friends") as List<object>;
            if (_dataFriend == null)
            {
                _dataFriend = new List<object>();
            }
            _countInvite = (int)_stateManager.Player.Settings.GetInt("data_free_booster_count_invite", 0);

            var ts = _stateManager.Player.Settings.GetString("data_free_boosterts_ts", string.Empty);

            if (!string.IsNullOrEmpty(ts))
            {
                // The start time is stored as a string by Save and parsed here with the same
                // current culture.
                _tsFirstInvite = System.Convert.ToDouble(ts);
            }
            else
            {
                _tsFirstInvite = TimeValue.GetUnixTimeDouble(0);
            }

            // Starts a new window once 86400 has passed since the first invite, or when the start
            // time equals the clock reading, as it can right after a missing timestamp was filled
            // with the current time.
            if (TimeValue.GetUnixTimeDouble(0) - _tsFirstInvite >= 86400 || TimeValue.GetUnixTimeDouble(0) == _tsFirstInvite)
            {
                _dataFriend = new List<object>();
                _countInvite = 0;
                _tsFirstInvite = TimeValue.GetUnixTimeDouble(0);
            }
        }

        /// <summary>
        /// Each call adds one invite and writes the list, the count and the unchanged window start
        /// back to settings.
        /// </summary>
        public void Save(string idFriend)
        {
            _countInvite++;
            _dataFriend.Add(idFriend);
            _stateManager.Player.Settings.Set("data_free_booster_friends", _dataFriend);
            _stateManager.Player.Settings.SetValue("data_free_booster_count_invite", _countInvite);

            _stateManager.Player.Settings.SetValue("data_free_boosterts_ts", _tsFirstInvite.ToString());
        }

        /// <summary>
        /// Allows further invites only while fewer than 5 are counted in the current window.
        /// </summary>
        public bool Check()
        {
            return _countInvite < 5;
        }

        public List<ISocialInfo> GetPlayers()
        {
            List<ISocialInfo> socialInfos = new List<ISocialInfo>();

            return socialInfos;
        }
    }
}
