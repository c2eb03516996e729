using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Assets.game.Components.SocialAuth;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The social jobs (social.md "Social"): signing in with Facebook, VK or Google Play Games from the
    /// settings dialog and the server's bind, friends, presents, invites, wall posts and rate us.
    /// </summary>
    public class SocialJobTests
    {
        [Fact]
        public void SettingsConnect_BindsFacebookAndPlayGamesAndDisconnectUnbinds()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap 5_settings_button");
                var printed = session.Type("tap SocialConnectButtonPlacer") + WaitUntil(session, () => Saved(session, "fb_id", "local_test_user"));
                Assert.Contains("social=fb social_uid=local_test_user social_auth_key=local_test_token method=get) answered {\"error\":\"notfound\"}", printed);
                Assert.Contains("social=fb social_uid=local_test_user social_auth_key=local_test_token method=bind) answered {}", printed);
                Assert.True(Saved(session, "name", "Tester"));
                Assert.True(session.StateManager.SocialServices.SocialService.IsConnected());
                Assert.Contains("SocialConnectButtonPlacer/button_Medium_TextPrice(Clone) \"Disconnect\"", session.Type("look"));

                printed = session.Type("tap PlatformConnectButtonPlacer") + WaitUntil(session, () => Saved(session, "gpgs_id", "local_test_user"));
                Assert.Contains("social=gpgs social_uid=local_test_user social_auth_key=local_test_token method=bind) answered {}", printed);
                Assert.True(session.StateManager.SocialServices.PlatfromService.IsConnected());
                // A connected platform account is not offered for disconnecting.
                Assert.DoesNotContain("PlatformConnectButtonPlacer", session.Type("look"));

                printed = session.Type("tap SocialConnectButtonPlacer") + WaitUntil(session, () => Saved(session, "fb_id", string.Empty));
                Assert.Contains("social=fb social_uid=local_test_user social_auth_key=local_test_token method=unbind) answered {}", printed);
                Assert.False(session.StateManager.SocialServices.SocialService.IsConnected());
                Assert.Contains("SocialConnectButtonPlacer/button_Medium_TextPrice(Clone) \"Connect\"", session.Type("look"));
            }
        }

        [Fact]
        public void StartUpWarning_ShowsForAnUnboundPlayerAndNotForABoundOne_WhoGetsTheFriends()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                Assert.Contains("dialog UIConfirmView", session.Started);
                Assert.Empty(session.StateManager.SocialServices.SocialService.Friends);

                session.Type("tap 5_settings_button");
                session.Type("tap SocialConnectButtonPlacer");
                WaitUntil(session, () => Saved(session, "fb_id", "local_test_user"));
                // Two days later the warning is due again; the device is still signed in to Facebook.
                PlayerPrefs.DeleteKey("social_warning_last_ts");
                session.Restart();
                var service = session.StateManager.SocialServices.SocialService;
                var printed = session.Started + WaitUntil(session, () => service.Friends.Count > 0);

                Assert.DoesNotContain("dialog UIConfirmView", printed);
                Assert.Contains("social=fb social_uid=local_test_user social_auth_key=local_test_token method=get) answered {\"uid\":\"1\"", printed);
                Assert.True(service.IsConnected());
                Assert.Equal(new[] { "Aiyana", "Gorm" }, service.Friends.Values.Select(f => f.Name).OrderBy(n => n));
                Assert.Equal(2, service.GetRandomFriends(TypeUsers.App).Count);
            }
        }

        // Types "wait 1" until done holds, for at most that many seconds; returns what was printed.
        static string WaitUntil(Session session, Func<bool> done, int seconds = 10)
        {
            var printed = new StringBuilder();
            for (int i = 0; i < seconds && !done(); i++)
            {
                printed.Append(session.Type("wait 1"));
            }

            return printed.ToString();
        }

        static bool Saved(Session session, string key, string value)
        {
            return session.Server.Commands.Any(c => c.Key == "save_social" && c.Value == "{\"key\":\"" + key + "\",\"value\":\"" + value + "\"}");
        }
    }
}
