/*
 * Caches social profiles by user id and batches server requests for the profiles not yet known.
 * Get answers from the cache, or registers a callback and queues the id. OnTimerTick sends the
 * queued ids to the server in groups of up to 50. Replies go through Add, which fills the cache
 * and runs the waiting callbacks. Loaded profiles are also saved to PlayerPrefs, and the
 * constructor reloads the entries whose ts is less than four days old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using assets.framework.core.repositories;
using Assets.framework.models.social_connect;
using assets.framework.models.time;
using assets.framework.service;
using Assets.framework.social.requests.responses;
using Assets.framework.social.social_ios.responses;
using fastJSON;
using UnityEngine;

namespace Assets.game.Components.SocialAuth
{
    public class AllUsers
    {
        private readonly IService _service;
        private readonly Dictionary<string, SocialConnect> _users = new Dictionary<string, SocialConnect>();
        /// <summary>
        /// Callbacks waiting for each id; Add empties a list as it runs it.
        /// </summary>
        private readonly Dictionary<string, List<Action<SocialConnect>>> _loadings = new Dictionary<string, List<Action<SocialConnect>>>();
        /// <summary>
        /// Ids waiting to be sent, in request order; OnTimerTick takes them from the front.
        /// </summary>
        private readonly List<string> _requestedUsers = new List<string>();


        /// <summary>
        /// Serialized profiles written back to PlayerPrefs after each server reply. The map is
        /// filled only from fresh cache entries and loaded profiles, so expired entries drop out on
        /// the next save.
        /// </summary>
        Dictionary<string, object> _cachedSocialData = new Dictionary<string, object>();

        public AllUsers(IService service)
        {
            _service = service;
            if (PlayerPrefs.HasKey("cached_social_data"))
            {
                string json = PlayerPrefs.GetString("cached_social_data");
                var data = new RawNode(JSON.Instance.Parse(json));
                foreach (var profile in data.Dictionary)
                {
                    var rawNode = new RawNode(profile.Value);
                    // Older entries are neither added nor copied into _cachedSocialData, so the
                    // next save drops them.
                    if (rawNode.GetLong("ts") + 345600 > TimeValue.GetUnixTime()) //= 4суток
                    {
                        var socialConnect = new SocialConnect(rawNode);
                        string id = socialConnect.GetId(TypeSocial.Local);
                        _cachedSocialData[id] = socialConnect.SerializeData();
                        Add(socialConnect, id);
                    }
                }
            }
            // Schedules OnTimerTick with a 0.5 second timer.
            Timer.Create(0.5f, OnTimerTick, false);
        }

        public void Add(SocialConnect socialData, string id)
        {
            _users[id] = socialData;
            if (_loadings.ContainsKey(id))
            {
                // The list is copied because a callback may call Get or RemoveCallback for the
                // same id; each callback is removed before it runs, so it fires once.
                List<Action<SocialConnect>> actions = _loadings[id].ToList();
                foreach (var action in actions)
                {
                    _loadings[id].Remove(action);
                    action(socialData);
                }
            }
        }

        public string GetRandomId()
        {
            string id = string.Empty;
            List<string> allUsers = new List<string>();
            foreach (var user in _users)
            {
                allUsers.Add(user.Key);
            }
            // This needs at least one cached user. Random.Range with ints excludes the upper
            // bound, so every index can be picked.
            id = allUsers[UnityEngine.Random.Range(0, allUsers.Count)];
            return id;
        }

        public SocialConnect Get(string userId, Action<SocialConnect> callback = null)
        {
            if (String.IsNullOrEmpty(userId))
                return null;
            
            // A cached entry counts only when it has a non-empty local id; the callback then runs
            // synchronously, before Get returns.
            if (_users.ContainsKey(userId) && !String.IsNullOrEmpty(_users[userId].GetId(TypeSocial.Local)))
            {
                if (callback != null)
                {
                    callback(_users[userId]);
                }
                return _users[userId];
            }
            if (!_loadings.ContainsKey(userId))
            {
                _loadings[userId] = new List<Action<SocialConnect>>();
            }
            if (callback != null)
            {
                _loadings[userId].Add(callback);
            }
            // The id is queued only when its first callback arrives, so several callers share one
            // request. A call without a callback for an unknown id queues nothing.
            if (_loadings[userId].Count == 1)
            {
                _requestedUsers.Add(userId);
            }
            return null;
        }

        public void RemoveCallback(string userId, Action<SocialConnect> callback)
        {
            if (String.IsNullOrEmpty(userId))
                return;
            
            if (_loadings.ContainsKey(userId))
            {
                _loadings[userId].Remove(callback);
            }
        }

        public void GetAll(List<string> userIds, Action<List<SocialConnect>> callback)
        {
            List<SocialConnect> loadedSocial = new List<SocialConnect>();
            // The combined callback fires once as many profiles have arrived as ids were given,
            // and an empty list is answered at once. A duplicated id counts once per entry,
            // because each Get call adds its own callback.
            int countAllUsers = userIds.Count;
            if (countAllUsers == 0)
            {
                if (callback != null)
                {
                    callback(loadedSocial);
                }
            }
            else
            {
                foreach (var userId in userIds)
                {
                    Get(userId, (info) =>
                    {
                        loadedSocial.Add(info);
                        if (loadedSocial.Count == countAllUsers)
                        {
                            if (callback != null)
                            {
                                callback(loadedSocial);
                            }
                        }
                    }
                        );
                }

            }
        }

        private void OnTimerTick()
        {
            //Если пытался загружать собственный профиль то удаляем его из запросов к серверу в соц сетях (ВК и FB). localhost - локальные данные о себе, а ios - данные с сервера.
            if (_requestedUsers.Count > 0)
            {
                _requestedUsers.Remove(_service.Uid);
            }

            if (_requestedUsers.Count > 0)
            {
                // Example: with 120 queued ids, 50 are sent now and 70 wait for the following
                // ticks.
                int count = _requestedUsers.Count <= 50 ? _requestedUsers.Count : 50;
                string[] users = new string[count];
                _requestedUsers.CopyTo(0, users, 0, count);
                _requestedUsers.RemoveRange(0, count);
                
                var p = new Dictionary<string, object>
                {
                    {"friends", JSON.Instance.ToJSON(users)}
                };
                var r = new Request("get_friends_social", p, OnIosGetProfilesComplete, obj =>
                {
                    OnIosGetProfilesError(obj);
                    // On failure the batch goes back to the end of the queue, skipping any ids
                    // that were queued again in the meantime.
                    RequeueUsers(users);
                });
                _service.SingleRequest(r, true, 0d);
            }
        }

        private void OnUsersLoadComplete(IGetProfilesRequestResponse response)
        {
            foreach (KeyValuePair<string, SocialConnect> profile in response.Profiles)
            {
                _cachedSocialData[profile.Key] = profile.Value.SerializeData();
                Add(profile.Value, profile.Key);
            }

            JSON.Instance.Parameters.EnableAnonymousTypes = true;
            // The whole cache is rewritten and saved after every batch, not just the new profiles.
            string ser = JSON.Instance.ToJSON(_cachedSocialData);
            PlayerPrefs.SetString("cached_social_data", ser);
            PlayerPrefs.Save();
        }

        private void OnIosGetProfilesComplete(RawNode obj)
        {
            // The raw reply is turned back into JSON and parsed by the profile response type,
            // whose Profiles feed OnUsersLoadComplete.
            var response = new IosGetProfilesFromServerRequestResponse(JSON.Instance.ToJSON(obj.Dictionary));
            OnUsersLoadComplete(response);

        }
        private void OnIosGetProfilesError(RawNode obj)
        {

        }

        private void RequeueUsers(string[] users)
        {
            foreach (var id in users)
            {
                if (!_requestedUsers.Contains(id))
                {
                    _requestedUsers.Add(id);
                }
            }
        }
    }
}
