// Stands in for the Google Play Games plug-in's PlayGamesPlatform (GooglePlayGames): sign-in of
// the local player. A sign-in completes at once as the player of PlayGamesStandInSettings; the
// signed-in player is kept in PlayerPrefs, so that a fresh PlayerPrefs is a device where nobody
// has signed in. No network is used.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private const string PrefsKey = "PlayGamesStandIn.Player";

        private static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void Authenticate(Action<bool> callback)
        {
            var success = !string.IsNullOrEmpty(PlayGamesStandInSettings.UserId);
            if (success)
            {
                PlayerPrefs.SetString(PrefsKey, fastJSON.JSON.Instance.ToJSON(new Dictionary<string, object>
                {
                    { "id", PlayGamesStandInSettings.UserId },
                    { "id_token", PlayGamesStandInSettings.IdToken },
                    { "name", PlayGamesStandInSettings.UserName }
                }));
            }

            if (callback != null)
            {
                callback(success);
            }
        }

        public bool IsAuthenticated()
        {
            return PlayerPrefs.HasKey(PrefsKey);
        }

        public void SignOut()
        {
            PlayerPrefs.DeleteKey(PrefsKey);
        }

        public string GetUserId()
        {
            return Player("id");
        }

        public string GetIdToken()
        {
            return Player("id_token");
        }

        public string GetUserDisplayName()
        {
            return Player("name");
        }

        private static string Player(string key)
        {
            if (!PlayerPrefs.HasKey(PrefsKey))
            {
                return string.Empty;
            }
            return (string)((Dictionary<string, object>)fastJSON.JSON.Instance.Parse(PlayerPrefs.GetString(PrefsKey)))[key];
        }
    }
}
