// Stands in for the Facebook SDK's AccessToken (Facebook.Unity): the token of the logged-in user.
// The current token is kept in PlayerPrefs, like a session that the SDK restores, so that a fresh
// PlayerPrefs is a device where nobody has logged in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions;
        }

        private const string PrefsKey = "FacebookStandIn.AccessToken";

        public static AccessToken CurrentAccessToken
        {
            get
            {
                if (!PlayerPrefs.HasKey(PrefsKey))
                {
                    return null;
                }
                var saved = (Dictionary<string, object>)fastJSON.JSON.Instance.Parse(PlayerPrefs.GetString(PrefsKey));
                return new AccessToken((string)saved["token"], (string)saved["user_id"],
                    DateTime.FromBinary((long)saved["expires"]), ((List<object>)saved["permissions"]).Cast<string>().ToList());
            }
            internal set
            {
                if (value == null)
                {
                    PlayerPrefs.DeleteKey(PrefsKey);
                    return;
                }
                PlayerPrefs.SetString(PrefsKey, fastJSON.JSON.Instance.ToJSON(new Dictionary<string, object>
                {
                    { "token", value.TokenString },
                    { "user_id", value.UserId },
                    { "expires", value.ExpirationTime.ToBinary() },
                    { "permissions", value.Permissions }
                }));
            }
        }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }

        public DateTime ExpirationTime { get; private set; }

        public IEnumerable<string> Permissions { get; private set; }
    }
}
