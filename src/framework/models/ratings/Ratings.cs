/*
 * Keeps friends' PvP, experience and per-battle PvE scores plus the global top lists, all filled
 * from server replies. Load sends an init request through the service, and the reply goes to
 * OnRatingsLoadComplete, which merges it with FillRatings and runs the loaded callback on the
 * first success only. After EnableReloading, each completed command's message also goes through
 * FillRatings. Entries are therefore added or replaced across replies and never rebuilt from
 * scratch. GetFriendsLastBattle reads the nested PvE dictionaries to find the highest-ordered
 * battle a friend has a score in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using assets.framework.commands;
using assets.framework.core.events;
using assets.framework.core.repositories;
using assets.framework.service;
using Assets.game;
using fastJSON;
using UnityEngine;
using Object = System.Object;

namespace Assets.framework.models.ratings
{
    /// <summary>
    /// Pair of a user id and a score from the global top lists, stored with the sign the server
    /// sends.
    /// </summary>
    public class TopRating
    {
        public TopRating(string userId, int score)
        {
            UserId = userId;
            Score = score;
        }

        public string UserId { get; private set; }
        public int Score { get; private set; }
    }

    public class Ratings
    {
        /// <summary>
        /// PvE scores nested by map id, zone id and battle id, taken from friend_tops keys of the
        /// form map-zone-battle; each battle list holds at most one entry per user.
        /// </summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, List<FriendRating>>>> FriendsPveRatings = new Dictionary<string, Dictionary<string, Dictionary<string, List<FriendRating>>>>();
        public Dictionary<string, FriendRating> FriendsPvpRatings = new Dictionary<string, FriendRating>();
        public Dictionary<string, FriendRating> FriendsExperienceRatings = new Dictionary<string, FriendRating>();

        public Dictionary<string, TopRating> TopRatings = new Dictionary<string, TopRating>();
        public Dictionary<string, TopRating> TopExperienceRatings = new Dictionary<string, TopRating>();

        public bool IsLoaded { get; private set; }
        private readonly IService _service;
        private readonly bool _useRequestsCompression;
        private readonly Action _ratingsLoadedCallback;


        public Ratings(IService service, bool useRequestsCompression, Action ratingsLoadedCallback)
        {
            _service = service;
            _useRequestsCompression = useRequestsCompression;
            _ratingsLoadedCallback = ratingsLoadedCallback;
        }

        public void Load()
        {
            var friends = new List<object>();

            // The friends list is serialized to a JSON string and sent as the friends field;
            // success and failure go to the two handlers below.
            _service.SingleRequest(new Request("init", new Dictionary<string, object> { { "friends", JSON.Instance.ToJSON(friends) } }, OnRatingsLoadComplete, OnRatingsLoadCompleteError), _useRequestsCompression);
        }


        private void OnRatingsLoadComplete(RawNode rawNode)
        {
            FillRatings(rawNode);

            // The callback fires before IsLoaded is set, so it runs only on the first successful
            // reply and still reads IsLoaded as false.
            if (!IsLoaded)
            {
                _ratingsLoadedCallback();
            }

            IsLoaded = true;
        }

        public void EnableReloading(ICommandManager commandManager)
        {
            // Subscribes to the completion event of every command, so ratings carried by any
            // command reply are merged as well.
            commandManager.Event.Attach(commandManager.CommandEvent.complete, OnPackageRequestComplete, "*Ratings -> OnRatingsLoadComplete");
        }

        private void OnPackageRequestComplete(CoreParams cp, IModelParams param)
        {
            var commandParams = (CommandParams)param;

            FillRatings(commandParams.Message);
        }

        private void OnRatingsLoadCompleteError(RawNode rawNode)
        {
            // An error value of missing schedules Load again after a 0.5 delay; any other failure
            // is only logged, with a fixed text when the node cannot be serialized.
            if (rawNode != null && rawNode.CheckKey("error") && rawNode.GetString("error", string.Empty) == "missing")
            {
                Timer.Create(0.5f, Load, true);
                return;
            }

            string stringRaw;
            try
            {
                stringRaw = JSON.Instance.ToJSON(rawNode.Dictionary);
            }
            catch (Exception e)
            {
                stringRaw = "Waiting time left";
            }

            Debug.LogError("Ratings load failed: " + stringRaw);
        }

        /// <summary>
        /// Merges one reply, and each section runs only when its key is present; friend_tops is an
        /// array of [key, [[userId, score], ...]] pairs.
        /// </summary>
        private void FillRatings(RawNode rawNode)
        {
            if (rawNode.CheckKey("friend_tops"))
            {
                foreach (var rawTop in rawNode.GetNode("friend_tops", '/').Array)
                {
                    var top = (List<object>)rawTop;

                    var key = top[0].ToString();

                    if (key == "pvp")
                    {
                        var ratings = (List<object>)top[1];
                        foreach (var rawRating in ratings)
                        {
                            var rating = (List<object>)rawRating;

                            var userId = rating[0].ToString();

                            // The server score is negated before storing, so a raw 150 becomes
                            // -150; a later reply overwrites this user's entry.
                            FriendsPvpRatings[userId] = new FriendRating(userId, int.Parse(rating[1].ToString()) * -1);
                        }
                    }
                    else if (key == "experience")
                    {
                        var ratings = (List<object>)top[1];
                        foreach (var rawRating in ratings)
                        {
                            var rating = (List<object>)rawRating;

                            var userId = rating[0].ToString();

                            FriendsExperienceRatings[userId] = new FriendRating(userId, int.Parse(rating[1].ToString()) * -1);
                        }
                    }
                    else
                    {

                        // Any other key names a PvE battle: 1-2-3 gives map 1, zone 2, battle 3.
                        // With fewer than three dash-separated parts, the indexing below throws.
                        var keys = key.Split('-');
                        var mapId = keys[0];
                        var zoneId = keys[1];
                        var battleId = keys[2];
                        if (!FriendsPveRatings.ContainsKey(mapId))
                        {
                            FriendsPveRatings[mapId] = new Dictionary<string, Dictionary<string, List<FriendRating>>>();
                        }
                        if (!FriendsPveRatings[mapId].ContainsKey(zoneId))
                        {
                            FriendsPveRatings[mapId][zoneId] = new Dictionary<string, List<FriendRating>>();
                        }
                        if (!FriendsPveRatings[mapId][zoneId].ContainsKey(battleId))
                        {
                            FriendsPveRatings[mapId][zoneId][battleId] = new List<FriendRating>();
                        }

                        var ratings = (List<object>)top[1];
                        foreach (var rawRating in ratings)
                        {
                            var rating = (List<object>)rawRating;
                            // The first score for a user is kept; the same user repeated in this
                            // or a later reply is ignored, so reloads do not update PvE scores.
                            bool alreadyAdded = FriendsPveRatings[mapId][zoneId][battleId].Any(friendRating => friendRating.UserId == rating[0].ToString());

                            if (!alreadyAdded)
                            {
                                FriendsPveRatings[mapId][zoneId][battleId].Add(new FriendRating(rating[0].ToString(), int.Parse(rating[1].ToString()) * -1));
                            }
                        }
                    }
                }
            }

            // top100 must hold both pvp and experience arrays of [userId, score]; these scores
            // keep the server's sign.
            if (rawNode.CheckKey("top100"))
            {
                foreach (var value in rawNode.GetNode("top100", '/').GetNode("pvp", '/').Array)
                {
                    var array = (List<object>)value;
                    var userId = array[0].ToString();
                    TopRatings[userId] = new TopRating(array[0].ToString(), Convert.ToInt32(array[1]));
                }
                foreach (var value in rawNode.GetNode("top100", '/').GetNode("experience", '/').Array)
                {
                    var array = (List<object>)value;
                    var userId = array[0].ToString();
                    TopExperienceRatings[userId] = new TopRating(array[0].ToString(), Convert.ToInt32(array[1]));
                }
            }
        }

        /// <summary>
        /// On a match, writes the map, zone and battle ids of the first battle whose list contains
        /// friendId, searching from the highest ids down, and returns true. The ref arguments stay
        /// untouched when it returns false.
        /// </summary>
        public bool GetFriendsLastBattle(string friendId, ref string mapId, ref string zoneId, ref string battleId)
        {
            // Map ids sort as strings, so 9 comes before 10. Zone ids are parsed as integers, so a
            // non-numeric zone key throws FormatException.
            foreach (var mapKeyValue in FriendsPveRatings.OrderByDescending(x => x.Key))
            {
                foreach (var zonesKeyValue in FriendsPveRatings[mapKeyValue.Key].OrderByDescending(x => Int32.Parse(x.Key)))
                {
                    // Battle ids sort numerically and non-numeric ids rank as 0; the TryParse
                    // check below then skips those.
                    foreach (var battlesKeyValue in zonesKeyValue.Value.OrderByDescending(x =>
                    {
                        int buf;
                        return Int32.TryParse(x.Key, out buf) ? Int32.Parse(x.Key) : 0;
                    }))
                    {
                        int n;
                        if (Int32.TryParse(battlesKeyValue.Key, out n))
                        {
                            foreach (var rating in battlesKeyValue.Value)
                            {
                                if (rating.UserId == friendId)
                                {
                                    mapId = mapKeyValue.Key;
                                    zoneId = zonesKeyValue.Key;
                                    battleId = battlesKeyValue.Key;

                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
