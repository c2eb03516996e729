// Stand-in only (no counterpart in the VK plug-in): the account that the VK stand-in logs in as.
// Read from the environment variables VK_USER_ID, VK_ACCESS_TOKEN, VK_USER_NAME and VK_FRIENDS, with
// a local test user as the default; a test may set the fields. An empty UserId makes every log-in
// come back denied. Friends are "id:first last" pairs joined by commas, as friends.get gives them:
// by default two that play the game (the ids that the game-server stand-in's other players are
// bound to, data/players) and two that don't. VK_SIGNED_IN=1: the device was signed in before, so
// the plug-in has the account's token at its start.
using System;

namespace com.calroRix.VkUnityPlugin
{
    public static class VkStandInSettings
    {
        public static string UserId = Environment.GetEnvironmentVariable("VK_USER_ID") ?? "local_test_user";

        public static string AccessToken = Environment.GetEnvironmentVariable("VK_ACCESS_TOKEN") ?? "local_test_token";

        public static string UserName = Environment.GetEnvironmentVariable("VK_USER_NAME") ?? "Local Tester";

        public static bool SignedIn = Environment.GetEnvironmentVariable("VK_SIGNED_IN") == "1";

        public static string Friends = Environment.GetEnvironmentVariable("VK_FRIENDS") ?? "20001001:Gorm Hansen,20001002:Aiyana Lee,20001003:Olga Petrova,20001004:Ivan Sokolov";
    }
}
