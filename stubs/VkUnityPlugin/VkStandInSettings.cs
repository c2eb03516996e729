// Stand-in only (no counterpart in the VK plug-in): the account that the VK stand-in logs in as.
// Read from the environment variables VK_USER_ID and VK_ACCESS_TOKEN, with a local test user as
// the default; a test may set the fields. An empty UserId makes every log-in come back denied.
using System;

namespace com.calroRix.VkUnityPlugin
{
    public static class VkStandInSettings
    {
        public static string UserId = Environment.GetEnvironmentVariable("VK_USER_ID") ?? "local_test_user";

        public static string AccessToken = Environment.GetEnvironmentVariable("VK_ACCESS_TOKEN") ?? "local_test_token";
    }
}
