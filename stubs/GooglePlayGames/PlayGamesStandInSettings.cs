// Stand-in only (no counterpart in the Google Play Games plug-in): the player that the Google Play
// Games stand-in signs in as. Read from the environment variables GPGS_USER_ID, GPGS_ID_TOKEN and
// GPGS_USER_NAME, with a local test user as the default; a test may set the fields. An empty UserId makes every
// sign-in fail.
using System;

namespace GooglePlayGames
{
    public static class PlayGamesStandInSettings
    {
        public static string UserId = Environment.GetEnvironmentVariable("GPGS_USER_ID") ?? "local_test_user";

        public static string IdToken = Environment.GetEnvironmentVariable("GPGS_ID_TOKEN") ?? "local_test_token";

        public static string UserName = Environment.GetEnvironmentVariable("GPGS_USER_NAME") ?? "local_test_user";
    }
}
