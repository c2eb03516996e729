/*
 * Base class for logging in to one social network and tying that network account to the game
 * account through the game server. It also keeps a friends dictionary that can be filtered and
 * shuffled. Subclasses supply the network-specific parts: login, social id, request parameters and
 * posting. This class drives the flow BindAndLogin → LoginSocial → GetAuth or Bind →
 * CompleteBinding. Server calls go through SendRequest, which logs in first if needed and lets
 * only one request run at a time via IsRequestSending; IsConnecting guards bind and unbind, and
 * CompleteBinding clears it and tells listeners the new connection state.
 */
using System;
using System.Collections.Generic;
using assets.framework.core.repositories;
using assets.framework.models.time;
using assets.framework.service;
using Assets.framework.social.requests.responses;
using Assets.framework.social.social_fb.responses;
using Assets.game.logger;
using Assets.game.modelsView.social;
using Assets.game.stateManager;
using Assets.game.stateManager.display;
using Assets.game.views;
using UnityEngine;

namespace Assets.game.Components.SocialAuth
{
    public abstract class SocialService : IDisposable, ISocialService
    {
        /// <summary>
        /// The constructor reads Player from this, so the state manager must already hold a player
        /// when a service is created.
        /// </summary>
        protected StateManager StateManager;
        /// <summary>
        /// Unix time in seconds of the last BindAndLogin attempt; with WaitLoginTime it throttles
        /// new attempts.
        /// </summary>
        protected long LastLoginTs;
        /// <summary>
        /// Minimum number of seconds between login attempts, measured from LastLoginTs.
        /// </summary>
        protected int WaitLoginTime;

        /// <summary>
        /// Raised with the network type and the server's uid and auth when the player agrees to
        /// load progress that is bound to another game account.
        /// </summary>
        public Action<TypeSocial, string, string> OnReloadAction { get; set; }

        /// <summary>
        /// Raised by CompleteBinding with the current result of IsConnected each time a bind or
        /// unbind finishes.
        /// </summary>
        public Action<bool> OnChangeConnectionStatus { get; set; }

        public TypeSocial Type { get; protected set; }

        /// <summary>
        /// SocialServices subscribes before calling Init, so it can run its startup auth check once
        /// this service reports it is ready.
        /// </summary>
        public Action<TypeSocial> CompleteInitialize { get; set; }

        /// <summary>
        /// True from the start of a bind or unbind until CompleteBinding runs; it blocks
        /// overlapping attempts.
        /// </summary>
        public bool IsConnecting { get; protected set; }

        /// <summary>
        /// True while SendRequest has a server call under way; a second request fails at once
        /// instead of waiting.
        /// </summary>
        public bool IsRequestSending { get; protected set; }

        public bool Initialized { get; protected set; }

        protected Player Player { get; private set; }

        public string SocialName { get; protected set; }

        public string DisplayName { get { return GetDisplayName(); } }

        public string IconName { get; protected set; }

        /// <summary>
        /// Keyed by the friend's network uid; SocialServices fills it after a successful silent
        /// bind.
        /// </summary>
        public Dictionary<string, ISocialInfo> Friends { get; protected set; }

        protected SocialService(StateManager stateManager)
        {
            StateManager = stateManager;
            Player = StateManager.Player;
            Friends = new Dictionary<string, ISocialInfo>();
        }

        protected virtual string GetDisplayName()
        {
            return string.Empty;
        }

        public virtual bool IsCanUserStory()
        {
            return false;
        }

        /// <summary>
        /// Login is allowed only when no request or connection is active and at least WaitLoginTime
        /// seconds have passed. With WaitLoginTime 10 and LastLoginTs 100, a call at time 105
        /// returns false and a call at 110 returns true.
        /// </summary>
        public bool IsCanLogin()
        {
            var unixTime = TimeValue.GetUnixTime();
            return !(IsRequestSending || IsConnecting || unixTime - LastLoginTs < WaitLoginTime);
        }

        public virtual bool IsCheckedLogin()
        {
            return false;
        }

        /// <summary>
        /// Builds a comma-separated list of every friend uid and asks the server which game
        /// accounts those network accounts are bound to.
        /// </summary>
        public void GetFriendsUid(Dictionary<string, object> data, Action<IGetFriendsUidRequestResponse> successCallback, Action<string> errorCallback = null)
        {
            var friends = string.Empty;
            var i = 0;
            var count = Friends.Count;
            foreach (var id in Friends)
            {
                friends += id.Key;
                // A comma goes after every key except the last: keys a, b, c give "a,b,c", and an
                // empty dictionary gives an empty string.
                friends += i >= count - 1
                    ? string.Empty
                    : ",";
                i++;
            }

            // Goes through SendRequest, so it gets an error node if another request is already in
            // flight.
            GetFriendsUid(friends, node =>
            {
                if (successCallback != null)
                {
                    // Error nodes from SendRequest arrive here too and are wrapped the same way,
                    // because the callback does not check for an error key.
                    successCallback(new GetFriendsUidRequestResponse(node));
                }
            }
            );
        }

        public void ShowInviteBox()
        {
            // A connected player sees the invite box directly; otherwise a manual bind starts, and
            // the box is not opened when that bind finishes.
            if (IsConnected())
            {
                OnShowInviteBox();
            }
            else
            {
                BindAndLogin(true);
            }
        }

        public abstract void Init();

        public abstract void GetSocial(Action<RawNode> action);

        public abstract void SaveLastSocialId();

        public abstract void ClearLastSocialId();

        public abstract void UserStoryPost(ISocialInfo sourceUser, ISocialInfo targetUser, SocialAttachment attachment, Action<IWallPostRequestResponse> successCallback, Action<string> errorCallback);

        public abstract void WallPost(ISocialInfo sourceUser, ISocialInfo targetUser, SocialAttachment attachment, Action<IWallPostRequestResponse> successCallback, Action<string> errorCallback);

        public abstract void GetFriends(Action<IGetFriendsRequestResponse> successCallback, Action<string> errorCallback = null);

        public abstract void GetAppUsers(Action<IRequestResponse> successCallback, Action<string> errorCallback = null);

        protected abstract void OnShowInviteBox();

        public abstract void ShowBoxRequest(ISocialInfo owner, List<string> friends,
            SocialAttachment attachment, Action<IRequestResponse> successCallback, Action<string> errorCallback,
            Action<string> cancelCallback);

        public abstract void CheckIsGameGroupMember(Action<bool> callback);

        public abstract void JoinGameGroup(Action<bool> callback);

        /// <summary>
        ///     Случайный список локальных друзей.
        /// </summary>
        /// <param name="typeUsers">Вид пользователей.</param>
        /// <param name="amount">Необходимое кол-во пользователей.</param>
        /// <param name="mask">Маска имени.</param>
        public List<ISocialInfo> GetRandomFriends(TypeUsers typeUsers = TypeUsers.All, int? amount = null, string mask = null)
        {
            var count = 0;
            var result = new List<ISocialInfo>();
            // Отбираем кого надо.
            var selected = new List<ISocialInfo>();
            if (Friends != null)
            {
                foreach (var friend in Friends)
                {
                    var filter = typeUsers == TypeUsers.All && friend.Value.IsAppUser;
                    var filter2 = typeUsers == TypeUsers.NotApp && !friend.Value.IsAppUser;
                    if (filter || filter2)
                    {
                        selected.Add(friend.Value);
                    }
                }
            }

            // Перемешиваем.
            var length = selected.Count;
            var all = new List<ISocialInfo>();
            // Each pass picks a random remaining entry and removes it, so every order is equally
            // likely; the int overload of Random.Range excludes its upper bound, which keeps ind a
            // valid index.
            for (var i = 0; i < length; i++)
            {
                var ind = UnityEngine.Random.Range(0, selected.Count);
                all.Add(selected[ind]);
                selected.RemoveAt(ind);
            }

            foreach (var friend in all)
            {
                if (string.IsNullOrEmpty(mask))
                {
                    result.Add(friend);
                    count++;
                }
                else
                {
                    string filterName;
                    string filter2Name;
                    // A mask with a space is split at its first space into two parts, each tried
                    // as a name prefix. "ann lee" gives "ann" and "lee". For "ann ", index1 is 4,
                    // which equals the mask length, so both parts become "ann".
                    if (mask.Contains(" "))
                    {
                        var name1 = mask.Substring(0, mask.IndexOf(" ", StringComparison.Ordinal));
                        var index1 = mask.Substring(0, mask.IndexOf(" ", StringComparison.Ordinal)).Length + 1;
                        var index2 = mask.IndexOf(" ", StringComparison.Ordinal);
                        filter2Name = mask.Length > index1 ? mask.Substring(index2 + 1) : name1;
                        filterName = name1;
                    }
                    else
                    {
                        var nameTemp = mask;
                        filter2Name = nameTemp;
                        filterName = nameTemp;
                    }

                    // A friend matches when the name starts with either part of the mask.
                    if (CheckContainsMask(friend.Name, filterName) ||
                        CheckContainsMask(friend.Name, filter2Name) || CheckContainsMask(friend.Name, filter2Name)
                        || CheckContainsMask(friend.Name, filterName))
                    {
                        result.Add(friend);
                        count++;
                    }
                }

                // This check runs after each candidate, whether it matched or not, and a null
                // amount means no limit. With amount 0 the loop stops after the first candidate,
                // returning it only if it matched.
                if (amount != null && (amount != null && count >= amount.Value))
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Prefix test: the name is lower-cased and its first mask.Length characters are compared
        /// with the mask as given. A mask longer than the name never matches, and an empty mask
        /// always matches.
        /// </summary>
        private bool CheckContainsMask(string str, string mask)
        {
            if (mask.Length > str.Length)
            {
                return false;
            }

            var newString = str.ToLowerInvariant().Substring(0, mask.Length);
            return newString == mask;
        }

        #region Api

        /// <summary>
        /// Привязка сервиса к аккаунту.
        /// </summary>
        /// <param name="complete">Результат выполнения.</param>
        private void Bind(Action<bool> complete)
        {
            SendRequest("bind", complete);
        }

        /// <summary>
        /// Отвязка сервиса от аккаунта.
        /// </summary>
        /// <param name="complete">Результат выполнения.</param>
        private void Unbind(Action<bool> complete)
        {
            SendRequest("unbind", complete);
        }

        /// <summary>
        /// Запрос на получение данных о привязаного сервисе.
        /// </summary>
        /// <param name="response">Результат запроса.</param>
        private void GetAuth(Action<RawNode> response = null)
        {
            SendRequest("get", null, response);
        }

        /// <summary>
        /// Запрос на получение данных о привязаных аккаунтах всех друзей.
        /// </summary>
        /// <param name="friendsAll">Uid всех друзей.</param>
        /// <param name="response">Результат запроса.</param>
        private void GetFriendsUid(string friendsAll, Action<RawNode> response = null)
        {
            // The friends value is the comma-separated uid list built by the public GetFriendsUid.
            var param = new Dictionary<string, string> { { "friends", friendsAll } };
            SendRequest("friends", null, response, param);
        }

        /// <summary>
        /// Отправить запрос на сервер в нужном формате.
        /// </summary>
        /// <param name="requestType">Тип запроса.</param>
        /// <param name="complete">Результат выполнения.</param>
        /// <param name="response">Результат запроса.</param>
        /// <param name="param">Дополнительные данные.</param>
        private void SendRequest(string requestType, Action<bool> complete = null, Action<RawNode> response = null, Dictionary<string, string> param = null)
        {
            // Only one server call runs at a time: a busy service fails at once with
            // complete(false) and an error node whose error is "unknown".
            if (IsRequestSending)
            {
                if (complete != null)
                {
                    complete(false);
                }

                if (response != null)
                {
                    response(new RawNode(new Dictionary<string, object> { { "error", "unknown" } }));
                }

                return;
            }

            // The flag is set before GetSocialData because that call may first have to log in
            // asynchronously; each branch of the callback below clears it before notifying
            // callers.
            IsRequestSending = true;
            GetSocialData(socialParam =>
            {
                // This marker comes from GetSocialData when login failed; the cast requires every
                // parameter set to carry a string under the "social" key.
                if ((string)socialParam["social"] == "error")
                {
                    IsRequestSending = false;
                    if (complete != null)
                    {
                        complete(false);
                    }

                    var noConnect = new Dictionary<string, object> { { "error", "unknown" } };
                    if (response != null)
                    {
                        response(new RawNode(noConnect));
                    }
                }
                else
                {
                    // The request type and any extra parameters are written into the network's own
                    // parameters, overwriting keys with the same name.
                    socialParam["method"] = requestType;
                    if (param != null)
                    {
                        foreach (var kvp in param)
                        {
                            socialParam[kvp.Key] = kvp.Value;
                        }
                    }

                    // The request goes to the login URL. On success and on error alike, response
                    // receives the node before complete is told the result.
                    StateManager.Service.SingleRequest(new Request(string.Empty, StateManager.Service.LoginUrl, socialParam,
                        dataNode =>
                        {
                            IsRequestSending = false;
                            if (response != null)
                            {
                                response(dataNode);
                            }

                            if (complete != null)
                            {
                                complete(true);
                            }
                        }, error =>
                        {
                            IsRequestSending = false;
                            if (response != null)
                            {
                                response(error);
                            }

                            if (complete != null)
                            {
                                complete(false);
                            }
                        }), false);
                }
            });
        }

        /// <summary>
        /// Supplies the network parameters for a request, logging in first when the service is not
        /// logged in.
        /// </summary>
        private void GetSocialData(Action<Dictionary<string, object>> action)
        {
            if (IsLoggedIn())
            {
                SetSocialParams(action);
            }
            else
            {
                // If login fails the action gets a "social" value of "error", so the request
                // reports failure and IsRequestSending is cleared.
                LoginSocial(complete =>
                {
                    if (complete)
                    {
                        SetSocialParams(action);
                    }
                    else
                    {
                        action(new Dictionary<string, object> { { "social", "error" } });
                    }
                });
            }
        }

        /// <summary>
        /// Subclasses fill the parameter dictionary and must call action, because SendRequest
        /// continues only inside that callback; this base version never calls it.
        /// </summary>
        protected virtual void SetSocialParams(Action<Dictionary<string, object>> action)
        {
        }

        #endregion

        public virtual bool IsLoggedIn()
        {
            return false;
        }

        public bool IsConnected()
        {
            // Connected means logged in to the network and having the player's stored uid for this
            // network equal the current network id.
            return IsLoggedIn() && Player.SocialConnect.Data[Type].Uid == GetSocialId();
        }

        public virtual bool HasOtherProgress()
        {
            var uid = Player.SocialConnect.Data[Type].Uid;
            // True when the player already stores a different, non-empty uid for this network, so
            // the game account is tied to another network account.
            return !string.IsNullOrEmpty(uid) && uid != GetSocialId();
        }

        public virtual string GetSocialId()
        {
            return string.Empty;
        }

        public virtual void LogoutSocial()
        {
            ClearLastSocialId();
        }

        public virtual void LoginSocial(Action<bool> complete)
        {
        }

        public string GetSocialUid()
        {
            // Both getters return empty strings unless the service is connected.
            return IsConnected()
                ? GetSocialId()
                : string.Empty;
        }

        public string GetSocialType()
        {
            return IsConnected()
                ? SocialName
                : string.Empty;
        }

        #region Api.

        /// <summary>
        /// Получить информацию о себе.
        /// </summary>
        private void GetSocialData()
        {
            // Fetches the player's own profile only while connected; OnGetSocialData stores the
            // result on the player.
            if (IsConnected())
            {
                GetSocial(OnGetSocialData);
            }
        }

        private void OnGetSocialData(RawNode dataNode)
        {
            Player.SocialConnect.UpdateSocialData(Type, dataNode);
        }

        #endregion

        /// <summary>
        /// Logs in to the network, then matches that account against the game account. manual marks
        /// an attempt started by the player: if the game account is already tied to another network
        /// account, a one-button notice is shown before the binding fails.
        /// </summary>
        public void BindAndLogin(bool manual, Action<bool> loggedSocial = null, Action<bool> completeBind = null)
        {
            var time = TimeValue.GetUnixTime();
            // Unlike IsCanLogin, this ignores IsRequestSending. A refused attempt reports false to
            // both callbacks and changes no state.
            if (IsConnecting || time - LastLoginTs < WaitLoginTime)
            {
                if (loggedSocial != null)
                {
                    loggedSocial(false);
                }

                if (completeBind != null)
                {
                    completeBind(false);
                }

                return;
            }

            // The timestamp is taken before login, so a failed attempt also starts the wait.
            LastLoginTs = time;
            IsConnecting = true;
            ClearLastSocialId();
            LoginSocial(result =>
            {
                if (loggedSocial != null)
                {
                    loggedSocial(result);
                }

                if (result)
                {
                    // The game account already holds a different network uid, so the binding is
                    // refused, and CompleteBinding then logs out.
                    if (HasOtherProgress())
                    {
                        if (manual)
                        {
                            var dialog = StateManager.Display.ShowDialog("UIConfirmView",
                               new Dictionary<string, object>
                            {
                                { "title", "ui-warning" },
                                { "text", "warning_already_bound_progress" },
                                { "onlyYesButton", true },
                                { "yesButtonText", "ui-continue" }
                            });
                            dialog.OnConfirmed += confirmed => { CompleteBinding(false, completeBind); };
                        }
                        else
                        {
                            CompleteBinding(false, completeBind);
                        }
                    }
                    else
                    {
                        // Asks the server which game account, if any, this network account is
                        // bound to; an empty error means it is bound.
                        GetAuth(data =>
                        {
                            var error = data.GetString("error", string.Empty);
                            if (string.IsNullOrEmpty(error))
                            {
                                var uid = data.GetString("uid", string.Empty);
                                var auth = data.GetString("auth", string.Empty);
                                if (string.IsNullOrEmpty(uid) || string.IsNullOrEmpty(auth))
                                {
                                    CompleteBinding(false, completeBind);
                                    return;
                                }

                                // The network account belongs to another game account, so the
                                // player may load that account or keep the current progress.
                                if (StateManager.Service.Uid != uid || StateManager.Service.Auth != auth)
                                {
                                    var message = Localization.Get("warninig_progress", string.Empty);
                                    var dialog = StateManager.Display.ShowDialog("UIConfirmView",
                                        new Dictionary<string, object>
                                    {
                                        { "title", "ui-warning" },
                                        { "text", message },
                                        { "yesButtonText", "load" },
                                        { "noButtonText", "ui-no" },
                                    });
                                    dialog.OnConfirmed += confirmed =>
                                    {
                                        if (confirmed)
                                        {
                                            if (OnReloadAction != null)
                                            {
                                                // CompleteBinding does not run on this path; the
                                                // reload handler takes over, and SocialServices
                                                // restarts the game with this uid and auth.
                                                OnReloadAction(Type, uid, auth);
                                            }
                                        }
                                        else
                                        {
                                            // Declining keeps the current progress; the last
                                            // social id is saved, then the binding is reported as
                                            // failed.
                                            SaveLastSocialId();
                                            CompleteBinding(false, completeBind);
                                        }
                                    };
                                }
                                else
                                {
                                    // The network account is already bound to this same game
                                    // account.
                                    CompleteBinding(true, completeBind);
                                }
                            }
                            else if (error == "notfound")
                            {
                                // It is not bound anywhere yet, so it is bound to the current game
                                // account and the server result is reported.
                                Bind(complete => CompleteBinding(complete, completeBind));
                            }
                            else
                            {
                                CompleteBinding(false, completeBind);
                            }
                        });
                    }
                }
                else
                {
                    CompleteBinding(false, completeBind);
                }
            });
        }

        public void UnbindService(Action<bool> completeUnbind = null)
        {
            // Unbinding is guarded only by IsConnecting; on success CompleteBinding clears the
            // stored network data.
            if (IsConnecting)
            {
                if (completeUnbind != null)
                {
                    completeUnbind(false);
                }

                return;
            }

            IsConnecting = true;
            Unbind(complete => CompleteBinding(complete, completeUnbind, false));
        }

        /// <summary>
        /// Shared end of bind and unbind. It clears IsConnecting, stores or clears the player's
        /// network data, then notifies OnChangeConnectionStatus before complete.
        /// </summary>
        private void CompleteBinding(bool isComplete, Action<bool> complete, bool isBind = true)
        {
            IsConnecting = false;
            GameLogger.Log("Complete Binding " + isComplete + " type = " + Type);
            if (isBind)
            {
                if (isComplete)
                {
                    // Storing the uid first makes IsConnected true, which the parameterless
                    // GetSocialData requires before it fetches the profile.
                    Player.SocialConnect.Data[Type].SetUid(GetSocialId());
                    GetSocialData();
                }
                else
                {
                    // A failed bind leaves the player logged out of the network.
                    LogoutSocial();
                }
            }
            else
            {
                if (isComplete)
                {
                    // Checked before LogoutSocial, while the service is still logged in.
                    if (IsConnected())
                    {
                        Player.SocialConnect.ClearSocialData(Type);
                    }

                    LogoutSocial();
                }
            }

            if (OnChangeConnectionStatus != null)
            {
                OnChangeConnectionStatus(IsConnected());
            }

            if (complete != null)
            {
                complete(isComplete);
            }
        }

        #region IDisposable

        /// <summary>
        /// Player is null after this, so members that read it, such as IsConnected or
        /// HasOtherProgress, must not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            Uninitilize();
            Initialized = false;
            Player = null;
            CompleteInitialize = null;
        }

        /// <summary>
        /// Subclasses release their own network resources here; it runs before the shared state is
        /// reset.
        /// </summary>
        protected virtual void Uninitilize()
        {
        }

        #endregion
    }
}
