// Stand-in only (no counterpart in the Facebook SDK): the account that the Facebook stand-in logs
// in as. Read from the environment variables FB_USER_ID, FB_ACCESS_TOKEN, FB_USER_NAME and
// FB_FRIENDS, with a local test user as the default; a test may set the fields. An empty UserId
// makes every log-in come back cancelled. Friends are "id:first name" pairs joined by commas: the
// friends who play the game, as me/friends gives them (by default the ids that the game-server
// stand-in's other players are bound to, data/players). FB_SIGNED_IN=1: the device was signed in
// before, so the SDK has the account's session at its start.
using System;

namespace Facebook.Unity
{
    public static class FacebookStandInSettings
    {
        public static string UserId = Environment.GetEnvironmentVariable("FB_USER_ID") ?? "local_test_user";

        public static string AccessToken = Environment.GetEnvironmentVariable("FB_ACCESS_TOKEN") ?? "local_test_token";

        public static string UserName = Environment.GetEnvironmentVariable("FB_USER_NAME") ?? "Tester";

        public static bool SignedIn = Environment.GetEnvironmentVariable("FB_SIGNED_IN") == "1";

        public static string Friends = Environment.GetEnvironmentVariable("FB_FRIENDS") ?? "100001001:Gorm,100001002:Aiyana";
    }
}
