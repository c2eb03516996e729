// Stand-in only (no counterpart in the Facebook SDK): the account that the Facebook stand-in logs
// in as. Read from the environment variables FB_USER_ID and FB_ACCESS_TOKEN, with a local test
// user as the default; a test may set the fields. An empty UserId makes every log-in come back
// cancelled.
using System;

namespace Facebook.Unity
{
    public static class FacebookStandInSettings
    {
        public static string UserId = Environment.GetEnvironmentVariable("FB_USER_ID") ?? "local_test_user";

        public static string AccessToken = Environment.GetEnvironmentVariable("FB_ACCESS_TOKEN") ?? "local_test_token";
    }
}
