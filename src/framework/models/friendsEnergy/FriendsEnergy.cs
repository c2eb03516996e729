/*
 * Keeps a counter per friend, keyed by user id and loaded from the "votes" node, and clears every
 * counter when the reset period rolls over. Periods are counted from the moment the object is
 * built, not from a fixed clock time. GetEnergy checks for a rollover on every read, then clears
 * the counters and records the time of the reset.
 */
#region

using System;
using assets.framework.core.repositories;
using assets.framework.models.time;
using System.Collections.Generic;
using assets.framework.core.models;

#endregion

namespace Assets.framework.models.friendsEnergy
{
    #region

    #endregion
    public class FriendsEnergy : ModelBase
    {
        private readonly long _start;
        private long _time;
        private readonly int _resetTime;
        protected Dictionary<string, int> Friends;

        public FriendsEnergy(RawNode rawNode, int resetTime = 86400)
        {
            _start = TimeValue.GetUnixTime();
            _time = rawNode.GetLong("time", 0);
            _resetTime = resetTime;
            Friends = new Dictionary<string, int>();
            
            // Each entry value is converted to int, so a non-numeric vote fails here.
            foreach (var friendNode in rawNode.GetNode("votes").Dictionary)
            {
                Friends[friendNode.Key] = Convert.ToInt32(friendNode.Value);
            }
        }

        public int GetEnergy(string userId)
        {
            if (CheckTimeExpired())
            {
                Friends.Clear();
                _time = TimeValue.GetUnixTime();
            }
            // Reading an unknown user also stores a 0 entry for that user.
            if (!Friends.ContainsKey(userId))
            {
                Friends[userId] = 0;
            }
            return Friends[userId];
        }

        private bool CheckTimeExpired()
        {
            // Period numbers are measured from _start. With a reset time of 86400, a last reset
            // 100 seconds after _start and a current time 90000 seconds after it, the numbers are
            // 0 and 1, so the counters expire.
            return (int)((_time - _start) / _resetTime) != (int)((TimeValue.GetUnixTime() - _start) / _resetTime);
        }
    }
}
