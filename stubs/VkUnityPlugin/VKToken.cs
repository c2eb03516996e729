// Stands in for the VK plug-in's VKToken (com.calroRix.VkUnityPlugin): the access token of the
// logged-in user.
using System;

namespace com.calroRix.VkUnityPlugin
{
    public class VKToken
    {
        public string access_token;

        public string user_id;

        internal DateTime expires;

        /// <summary>
        /// Seconds that the current token stays valid; 0 without a token.
        /// </summary>
        public static int TokenValidFor()
        {
            var token = VkApi.CurrentToken;
            return token == null ? 0 : Math.Max(0, (int)(token.expires - DateTime.UtcNow).TotalSeconds);
        }
    }
}
