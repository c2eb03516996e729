/*
 * Creates and owns one service per supported network: Google Play Games as the platform service,
 * and VK or Facebook as the social service, depending on the system language. Each service reports
 * its startup through CheckAuth, which checks an existing login against the server binding and
 * loads friends. ShowWarningMessage counts these reports, and once every service has reported it
 * may warn about progress that is not bound. When the player chooses to load progress bound
 * elsewhere, ReloadProgress switches credentials and restarts the game.
 */
using System;
using System.Collections.Generic;
using Assets.game.logger;
using Assets.game.stateManager;
using Assets.game.views;
using UnityEngine;

namespace Assets.game.Components.SocialAuth
{
    public class SocialServices
    {
        public Action OnFindSaveProgress;

        public ISocialService PlatfromService;
        public ISocialService SocialService;
        /// <summary>
        /// Holds every created service by type; its count is the number of startup reports
        /// ShowWarningMessage waits for.
        /// </summary>
        private readonly Dictionary<TypeSocial, SocialService> _socials = new Dictionary<TypeSocial, SocialService>();
        private TypeSocial _platfromType;
        private TypeSocial _socialType;
        /// <summary>
        /// Counts the services whose startup check has reached ShowWarningMessage.
        /// </summary>
        private int _initializedCount;
        private StateManager _stateManager;

        public void Init(StateManager stateManager)
        {
            _stateManager = stateManager;
            _socials[TypeSocial.GPGS] = new GPGSSocialService(stateManager);
            // Handlers are attached before Init, so a completion raised during Init is not missed.
            _socials[TypeSocial.GPGS].CompleteInitialize += CheckAuth;
            _socials[TypeSocial.GPGS].OnReloadAction += ReloadProgress;
            _socials[TypeSocial.GPGS].Init();
            _platfromType = TypeSocial.GPGS;

            _socials[TypeSocial.Facebook] = new FbSocialService(stateManager);
            _socials[TypeSocial.Facebook].CompleteInitialize += CheckAuth;
            _socials[TypeSocial.Facebook].OnReloadAction += ReloadProgress;
            _socials[TypeSocial.Facebook].Init();

            _socials[TypeSocial.Vk] = new VkSocialService(stateManager);
            _socials[TypeSocial.Vk].CompleteInitialize += CheckAuth;
            _socials[TypeSocial.Vk].OnReloadAction += ReloadProgress;
            _socials[TypeSocial.Vk].Init();

            // A Russian, Belarusian or Ukrainian system language picks VK; any other language
            // picks Facebook.
            _socialType = IsVk() ? TypeSocial.Vk : TypeSocial.Facebook;
            PlatfromService = GetSocialService(_platfromType);
            SocialService = GetSocialService(_socialType);
        }

        private bool IsVk()
        {
            var vkLanguage = new List<SystemLanguage> { SystemLanguage.Russian, SystemLanguage.Belarusian, SystemLanguage.Ukrainian };
            return vkLanguage.Contains(Application.systemLanguage);
        }

        public SocialService GetSocialService(TypeSocial typeSocial)
        {
            // Throws KeyNotFoundException for any type that Init did not create.
            return _socials[typeSocial];
        }

        private void CheckAuth(TypeSocial type)
        {
            var service = GetSocialService(type);
            if (service.IsLoggedIn())
            {
                GameLogger.Log("auth.IsLogged");
                // The service is logged in but the login has not been checked yet, so it binds
                // silently (manual false). On success it loads friends into service.Friends keyed
                // by uid, and the startup count advances without waiting for the friends reply.
                if (!service.IsCheckedLogin())
                {
                    GameLogger.Log("!auth.IsCheckedLogin()");
                    // Проверка на привязку.
                    service.BindAndLogin(false, null, b =>
                    {
                        if (b)
                        {
                            service.GetFriends(response =>
                            {
                                foreach (var friendData in response.Friends)
                                {
                                    service.Friends[friendData.Uid] = friendData;
                                }
                            });
                        }
                        ShowWarningMessage();
                    });
                }
                else
                {
                    GameLogger.Log("auth.IsCheckedLogin()");
                    // A login that was already checked is logged out rather than reused.
                    service.LogoutSocial();
                    ShowWarningMessage();
                }
            }
            else
            {
                GameLogger.Log("!auth.IsLogged");
                ShowWarningMessage();
            }
        }

        private void ShowWarningMessage()
        {
            _initializedCount++;
            if (_initializedCount == _socials.Count)
            {
                var isCheck = false;
                foreach (var kvp in _socials)
                {
                    if (kvp.Value.IsConnected())
                    {
                        isCheck = true;
                        break;
                    }
                }

                // Shown only when no service is connected and more than 172800 seconds (two days)
                // have passed since the last notice. Time is counted in Unix seconds, and a
                // missing key reads as 0, so the first check always shows the notice.
                if (!isCheck)
                {
                    var dateTime = new DateTime(1970, 1, 1);
                    var time = (int)(DateTime.UtcNow - dateTime).TotalSeconds;
                    var lastTime = PlayerPrefs.GetInt("social_warning_last_ts");
                    if (time - lastTime > 172800)
                    {
                        PlayerPrefs.SetInt("social_warning_last_ts", time);
                        _stateManager.Display.ShowDialog("UIConfirmView",
                            new Dictionary<string, object>
                            {
                                { "title", "ui-warning" },
                                { "text", "warning_no_bound_progress" },
                                { "onlyYesButton", true },
                                { "yesButtonText", "ui-continue" }
                            });
                    }
                }
            }
        }

        private void ReloadProgress(TypeSocial type, string uid, string auth)
        {
            // Every service except the one that found the progress saves its last social id; then
            // the new uid and auth are stored, UiScreenView.CheckAuth is switched off, the factory
            // instance is reset and scene 0 is reloaded.
            foreach (var kvp in _socials)
            {
                if (kvp.Key != type)
                {
                    kvp.Value.SaveLastSocialId();
                }
            }

            _stateManager.Config.AuthenticationManager.SetAuth(uid, auth);
            UiScreenView.CheckAuth = false;
            assets.framework.core.factories.FactoryManager.ResetInstance();
            Application.LoadLevel(0);
        }

        public void Destroy()
        {
            // Disposes every service; each one's Player is null afterwards.
            foreach (var kvp in _socials)
            {
                kvp.Value.Dispose();
            }
        }
    }
}
