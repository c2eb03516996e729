// Stands in for the Facebook SDK's FB class (Facebook.Unity): initialisation, log-in, Graph API
// calls, the feed share dialog and app requests. A log-in completes at once as the account of
// FacebookStandInSettings (Init signs it in when the settings say the device was signed in before); Graph API calls are answered here from the request (the user's own profile and
// friends from FacebookStandInSettings, the id of a posted story) and need a logged-in user; shares and app
// requests complete as sent. Stories, shares and app requests are logged. No network is used.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        private static long _lastId;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get
            {
                var token = AccessToken.CurrentAccessToken;
                return token != null && token.ExpirationTime > DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Here onInitComplete runs before Init returns, and no app id or settings are read. The
        /// SDK's Init calls back later, once the platform is ready.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            if (FacebookStandInSettings.SignedIn && AccessToken.CurrentAccessToken == null)
            {
                LogIn(new[] { "public_profile", "user_friends" }, null);
            }
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
        {
            var result = AnswerGraph(query, method, formData);
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// This stub ignores linkCaption and mediaSource and only logs the other arguments, with no
        /// dialog shown. The SDK opens the feed dialog with all of them.
        /// </summary>
        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription,
            Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
        {
            Result result;
            if (!IsLoggedIn)
            {
                result = ErrorResult("no user is logged in");
            }
            else
            {
                var postId = AccessToken.CurrentAccessToken.UserId + "_" + NextId();
                UnityEngine.Debug.Log("Facebook feed share to " + toId + ": " + linkName + " / " + linkDescription + " (link " + link + ", picture " + picture + ")");
                result = new Result
                {
                    PostId = postId,
                    RawResult = fastJSON.JSON.Instance.ToJSON(new Dictionary<string, object> { { "post_id", postId } })
                };
            }

            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// This stub ignores filters, excludeIds, maxRecipients and data, whereas the SDK passes
        /// them to the request dialog.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters,
            IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            Result result;
            if (!IsLoggedIn)
            {
                result = ErrorResult("no user is logged in");
            }
            else
            {
                var requestId = NextId().ToString();
                UnityEngine.Debug.Log("Facebook app request to " + string.Join(",", to ?? new string[0]) + ": " + title + " / " + message);
                result = new Result
                {
                    RequestID = requestId,
                    RawResult = fastJSON.JSON.Instance.ToJSON(new Dictionary<string, object>
                    {
                        { "request", requestId },
                        { "to", to == null ? new List<string>() : to.ToList() }
                    })
                };
            }

            if (callback != null)
            {
                callback(result);
            }
        }

        private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Result result;
            if (string.IsNullOrEmpty(FacebookStandInSettings.UserId))
            {
                result = new Result { Cancelled = true, RawResult = "{\"cancelled\":true}" };
            }
            else
            {
                var granted = new List<string>();
                if (AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.UserId == FacebookStandInSettings.UserId)
                {
                    granted.AddRange(AccessToken.CurrentAccessToken.Permissions);
                }
                granted.AddRange(permissions.Where(p => !granted.Contains(p)));

                var token = new AccessToken(FacebookStandInSettings.AccessToken, FacebookStandInSettings.UserId,
                    DateTime.UtcNow.AddDays(60), granted);
                AccessToken.CurrentAccessToken = token;
                result = new Result
                {
                    RawResult = fastJSON.JSON.Instance.ToJSON(new Dictionary<string, object>
                    {
                        { "user_id", token.UserId },
                        { "access_token", token.TokenString },
                        { "permissions", string.Join(",", granted) }
                    })
                };
            }

            if (callback != null)
            {
                callback(result);
            }
        }

        private static Result AnswerGraph(string query, HttpMethod method, IDictionary<string, string> formData)
        {
            if (!IsLoggedIn)
            {
                return ErrorResult("an active access token must be used");
            }

            var userId = AccessToken.CurrentAccessToken.UserId;
            // Everything after '?' is dropped, so a fields list has no effect. A profile always
            // comes back with id, first_name, locale and an empty picture url, unlike the Graph
            // API, which returns the fields that were asked for.
            var path = query.Split('?')[0].Trim('/').Split('/');
            var isUser = path[0] == "me" || path[0] == userId;

            if (isUser && path.Length == 1 && method == HttpMethod.GET)
            {
                return GraphResult(Profile(userId, FacebookStandInSettings.UserName));
            }

            if (isUser && path.Length == 2 && path[1] == "friends" && method == HttpMethod.GET)
            {
                var friends = FacebookStandInSettings.Friends.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(friend => friend.Split(new[] { ':' }, 2))
                    .Select(pair => (object)Profile(pair[0].Trim(), pair.Length > 1 ? pair[1].Trim() : string.Empty))
                    .ToList();
                return GraphResult(new Dictionary<string, object>
                {
                    { "data", friends },
                    { "paging", new Dictionary<string, object>() }
                });
            }

            if (isUser && path.Length == 2 && path[1].Contains(":") && method == HttpMethod.POST)
            {
                // An open graph story: the answer is the id of the new action.
                UnityEngine.Debug.Log("Facebook story " + path[1] + ": " + string.Join(", ", (formData ?? new Dictionary<string, string>()).Select(p => p.Key + "=" + p.Value)));
                return GraphResult(new Dictionary<string, object> { { "id", NextId().ToString() } });
            }

            return ErrorResult("the stand-in does not answer " + method + " " + query);
        }

        // A user as the Graph API gives one: no picture to load (its url is empty).
        private static Dictionary<string, object> Profile(string id, string firstName)
        {
            return new Dictionary<string, object>
            {
                { "id", id },
                { "first_name", firstName },
                { "locale", "en_US" },
                { "picture", new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", string.Empty } } } } }
            };
        }

        private static Result GraphResult(Dictionary<string, object> answer)
        {
            return new Result { RawResult = fastJSON.JSON.Instance.ToJSON(answer) };
        }

        private static Result ErrorResult(string message)
        {
            return new Result
            {
                Error = message,
                RawResult = fastJSON.JSON.Instance.ToJSON(new Dictionary<string, object>
                {
                    { "error", new Dictionary<string, object> { { "message", message } } }
                })
            };
        }

        private static long NextId()
        {
            return ++_lastId;
        }

        public static class Mobile
        {
            /// <summary>
            /// Setting this has no effect in the stub. In the SDK it chooses how share dialogs open
            /// on mobile.
            /// </summary>
            public static ShareDialogMode ShareDialogMode { get; set; }
        }
    }
}
