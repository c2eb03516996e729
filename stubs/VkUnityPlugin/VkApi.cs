// Stands in for the VK plug-in's VkApi (com.calroRix.VkUnityPlugin): log-in and VK API calls. A
// log-in completes at once as the account of VkStandInSettings (signed in from the start when the
// settings say the device was signed in before); calls are answered here from the
// request (users.get and friends.get give the user and the friends of VkStandInSettings, groups.join and
// groups.isMember keep the groups joined, wall.post and apps.sendRequest give new ids and are logged) and
// need a logged-in user. The token and the joined groups are kept in PlayerPrefs, so that a fresh
// PlayerPrefs is a device where nobody has logged in. No network is used.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.calroRix.VkUnityPlugin
{
    public class VkApi
    {
        private const int TokenLifetimeSeconds = 86400;
        private const string TokenKey = "VkStandIn.Token";
        private const string GroupsKey = "VkStandIn.Groups";

        private static long _lastId;

        public static VkApi VkApiInstance { get; } = new VkApi();

        private VkApi()
        {
            if (VkStandInSettings.SignedIn && CurrentToken == null)
            {
                SaveToken();
            }
        }

        public static VKToken CurrentToken
        {
            get
            {
                if (!PlayerPrefs.HasKey(TokenKey))
                {
                    return null;
                }
                var saved = (Dictionary<string, object>)fastJSON.JSON.Instance.Parse(PlayerPrefs.GetString(TokenKey));
                return new VKToken
                {
                    user_id = (string)saved["user_id"],
                    access_token = (string)saved["access_token"],
                    expires = DateTime.FromBinary((long)saved["expires"])
                };
            }
        }

        public event Action LoggedIn;

        public event EventHandler<Error> AccessDenied;

        public bool IsUserLoggedIn
        {
            get { return CurrentToken != null; }
        }

        public void Login()
        {
            if (string.IsNullOrEmpty(VkStandInSettings.UserId))
            {
                if (AccessDenied != null)
                {
                    AccessDenied(this, new Error { error_code = 5, error_msg = "access denied" });
                }
                return;
            }

            SaveToken();
            if (LoggedIn != null)
            {
                LoggedIn();
            }
        }

        private static void SaveToken()
        {
            PlayerPrefs.SetString(TokenKey, fastJSON.JSON.Instance.ToJSON(new Dictionary<string, object>
            {
                { "user_id", VkStandInSettings.UserId },
                { "access_token", VkStandInSettings.AccessToken },
                { "expires", DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds).ToBinary() }
            }));
        }

        public void Logout()
        {
            PlayerPrefs.DeleteKey(TokenKey);
        }

        public void Call(VKRequest request)
        {
            request.attempt++;
            request.fullurl = request.url;
            // Only whether a token is saved is checked, not its expires time, so calls still
            // succeed after the day has passed; the VK API answers an expired token with error 5.
            var token = CurrentToken;
            if (token == null)
            {
                request.error = new Error { error_code = 5, error_msg = "user authorization failed" };
            }
            else
            {
                Answer(request, token.user_id);
            }

            // The callback runs before Call returns, whereas a real VK request is answered only
            // after its network round trip.
            if (request.CallBackFunction != null)
            {
                request.CallBackFunction(request);
            }
        }

        private static void Answer(VKRequest request, string userId)
        {
            var parts = request.url.Split(new[] { '?' }, 2);
            var method = parts[0];
            var args = new Dictionary<string, string>();
            if (parts.Length > 1)
            {
                foreach (var pair in parts[1].Split('&'))
                {
                    var keyValue = pair.Split(new[] { '=' }, 2);
                    args[Uri.UnescapeDataString(keyValue[0])] = keyValue.Length > 1 ? Uri.UnescapeDataString(keyValue[1]) : string.Empty;
                }
            }

            object response;
            switch (method)
            {
                case "users.get":
                    var users = new List<object>();
                    var known = Friends();
                    // An id that is neither a friend nor the user still comes back here, with an
                    // empty name, where the VK API gives that user's real name.
                    known[userId] = VkStandInSettings.UserName;
                    foreach (var id in Arg(args, "user_ids", userId).Split(','))
                    {
                        string name;
                        users.Add(User(id, known.TryGetValue(id, out name) ? name : string.Empty));
                    }
                    response = users;
                    break;
                case "friends.get":
                    var friends = new List<object>();
                    foreach (var friend in Friends())
                    {
                        friends.Add(User(friend.Key, friend.Value));
                    }
                    response = new Dictionary<string, object> { { "count", (long)friends.Count }, { "items", friends } };
                    break;
                case "groups.join":
                    var groups = JoinedGroups();
                    groups.Add(Arg(args, "group_id", string.Empty) + "/" + userId);
                    PlayerPrefs.SetString(GroupsKey, fastJSON.JSON.Instance.ToJSON(groups));
                    response = 1L;
                    break;
                case "groups.isMember":
                    var member = Arg(args, "group_id", string.Empty) + "/" + Arg(args, "user_id", userId);
                    response = JoinedGroups().Contains(member) ? 1L : 0L;
                    break;
                case "wall.post":
                    response = new Dictionary<string, object> { { "post_id", ++_lastId } };
                    Debug.Log("VK wall post: " + Arg(args, "message", string.Empty) + " (attachments " + Arg(args, "attachments", "none") + ")");
                    break;
                case "apps.sendRequest":
                    response = ++_lastId;
                    Debug.Log("VK app request (" + Arg(args, "type", string.Empty) + ") to " + Arg(args, "user_id", string.Empty));
                    break;
                default:
                    // Any method other than the six above gets error 3 here, even ones the VK API
                    // knows, such as messages.send.
                    request.error = new Error { error_code = 3, error_msg = "unknown method passed: " + method };
                    return;
            }

            request.response = fastJSON.JSON.Instance.ToJSON(new Dictionary<string, object> { { "response", response } });
        }

        // The account's friends from VkStandInSettings: id to "first last".
        private static Dictionary<string, string> Friends()
        {
            var friends = new Dictionary<string, string>();
            foreach (var friend in VkStandInSettings.Friends.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = friend.Split(new[] { ':' }, 2);
                friends[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : string.Empty;
            }
            return friends;
        }

        // A user as the API gives one: no photo to load (photo_50 is empty).
        private static Dictionary<string, object> User(string id, string name)
        {
            var names = name.Split(new[] { ' ' }, 2);
            return new Dictionary<string, object>
            {
                { "id", IdValue(id) },
                { "first_name", names[0] },
                { "last_name", names.Length > 1 ? names[1] : string.Empty },
                { "photo_50", string.Empty }
            };
        }

        private static List<object> JoinedGroups()
        {
            return PlayerPrefs.HasKey(GroupsKey)
                ? (List<object>)fastJSON.JSON.Instance.Parse(PlayerPrefs.GetString(GroupsKey))
                : new List<object>();
        }

        private static string Arg(Dictionary<string, string> args, string key, string defaultValue)
        {
            string value;
            return args.TryGetValue(key, out value) && value != string.Empty ? value : defaultValue;
        }

        private static object IdValue(string id)
        {
            long number;
            return long.TryParse(id, out number) ? (object)number : id;
        }
    }
}
