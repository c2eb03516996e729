/*
 * Drives the game through a Session by typed lines such as tap, look and wait, then checks what
 * was printed and what reached session.Server, whose Commands list holds each command's key and
 * JSON value. Sign-in tests tap the settings dialog's connect buttons and poll with WaitUntil
 * until Saved sees the matching save_social command. Later tests call SignInWithFacebookAndRestart
 * so that a restarted session fetches the account's friends. Tests that change process-wide state,
 * such as the UI culture, the Facebook UserId setting or a log listener, put it back in a finally
 * block, so other tests see the earlier value even after a failed assertion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Assets.game.Components.SocialAuth;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The social part: signing in with Facebook, VK or Google Play Games from the
    /// settings dialog and the server's bind, friends, presents, invites, wall posts and rate us.
    /// </summary>
    public class SocialJobTests
    {
        /// <summary>
        /// The connect button first asks the server with method=get. The notfound answer leads to
        /// method=bind, after which the profile name is saved as well. The same button later
        /// unbinds, while the platform account stays bound.
        /// </summary>
        [Fact]
        public void SettingsConnect_BindsFacebookAndPlayGamesAndDisconnectUnbinds()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap 5_settings_button");
                // The tap may return before sign-in finishes. Appending WaitUntil's output keeps
                // the server exchanges that are printed during the waits, for up to ten seconds.
                var printed = session.Type("tap SocialConnectButtonPlacer") + WaitUntil(session, () => Saved(session, "fb_id", "local_test_user"));
                Assert.Contains("social=fb social_uid=local_test_user social_auth_key=local_test_token method=get) answered {\"error\":\"notfound\"}", printed);
                Assert.Contains("social=fb social_uid=local_test_user social_auth_key=local_test_token method=bind) answered {}", printed);
                Assert.True(Saved(session, "name", "Tester"));
                Assert.True(session.StateManager.SocialServices.SocialService.IsConnected());
                Assert.Contains("SocialConnectButtonPlacer/button_Medium_TextPrice(Clone) \"Disconnect\"", session.Type("look"));

                // The platform button binds a second account with social=gpgs next to the Facebook
                // one, and both count as connected at once.
                printed = session.Type("tap PlatformConnectButtonPlacer") + WaitUntil(session, () => Saved(session, "gpgs_id", "local_test_user"));
                Assert.Contains("social=gpgs social_uid=local_test_user social_auth_key=local_test_token method=bind) answered {}", printed);
                Assert.True(session.StateManager.SocialServices.PlatfromService.IsConnected());
                // A connected platform account is not offered for disconnecting.
                Assert.DoesNotContain("PlatformConnectButtonPlacer", session.Type("look"));

                // Once connected, the same button unbinds instead, and the saved fb_id becomes an
                // empty value, which is what Saved waits for here.
                printed = session.Type("tap SocialConnectButtonPlacer") + WaitUntil(session, () => Saved(session, "fb_id", string.Empty));
                Assert.Contains("social=fb social_uid=local_test_user social_auth_key=local_test_token method=unbind) answered {}", printed);
                Assert.False(session.StateManager.SocialServices.SocialService.IsConnected());
                Assert.Contains("SocialConnectButtonPlacer/button_Medium_TextPrice(Clone) \"Connect\"", session.Type("look"));
            }
        }

        /// <summary>
        /// The network is picked by the device's UI culture. Under uk-UA the same connect button
        /// binds VK, saves vk_name, and the settings also show GameVkPlacer.
        /// </summary>
        [Fact]
        public void SettingsConnect_AUkrainianDeviceBindsVk()
        {
            // CurrentUICulture is process-wide, so the old value is kept here and restored in
            // finally even when an assertion throws.
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                // Set before Session.Start, so the whole session runs under this culture.
                CultureInfo.CurrentUICulture = new CultureInfo("uk-UA");
                using (var session = Session.Start("returning_player.json"))
                {
                    session.Type("tap 5_settings_button");
                    var printed = session.Type("tap SocialConnectButtonPlacer") + WaitUntil(session, () => Saved(session, "vk_id", "local_test_user"));
                    Assert.Contains("social=vk social_uid=local_test_user social_auth_key=local_test_token method=bind) answered {}", printed);
                    Assert.True(Saved(session, "vk_name", "Local Tester"));
                    Assert.True(session.StateManager.SocialServices.SocialService.IsConnected());
                    var look = session.Type("look");
                    Assert.Contains("SocialConnectButtonPlacer/button_Medium_TextPrice(Clone) \"Disconnect\"", look);
                    Assert.Contains("GameVkPlacer", look);
                }
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        /// <summary>
        /// An empty UserId makes the sign-in end without an account. Nothing about a social sign-in
        /// is printed, no bind reaches the server, and the settings dialog is still the last one
        /// shown.
        /// </summary>
        [Fact]
        public void SettingsConnect_ACancelledSignInBindsNothing()
        {
            // UserId is a static setting shared by every session, so its value is kept for the
            // finally block.
            var user = Facebook.Unity.FacebookStandInSettings.UserId;
            Facebook.Unity.FacebookStandInSettings.UserId = string.Empty;
            try
            {
                using (var session = Session.Start("returning_player.json"))
                {
                    session.Type("tap 5_settings_button");
                    // A fixed two-second wait is used instead of WaitUntil, because no save_social
                    // command is expected to arrive.
                    var printed = session.Type("tap SocialConnectButtonPlacer") + session.Type("wait 2");
                    Assert.DoesNotContain("social sign-in", printed);
                    // The output ending with the settings dialog line shows that no other dialog
                    // opened after the tap.
                    Assert.EndsWith("dialog UISettingsView\n", printed);
                    Assert.False(session.StateManager.SocialServices.SocialService.IsConnected());
                    Assert.Contains("SocialConnectButtonPlacer/button_Medium_TextPrice(Clone) \"Connect\"", session.Type("look"));
                }
            }
            finally
            {
                Facebook.Unity.FacebookStandInSettings.UserId = user;
            }
        }

        /// <summary>
        /// An unbound returning player gets a UIConfirmView warning at start and has no friends.
        /// After binding and a restart, no warning appears, the get answer carries the account with
        /// uid 1, and both of its friends play the game.
        /// </summary>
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
                // The warning's timestamp was cleared, so the warning is due again; its absence
                // after this start can only come from the bound account.
                session.Restart();
                var service = session.StateManager.SocialServices.SocialService;
                // session.Started holds what the restart printed. The friends arrive later, so the
                // waiting output is added before checking.
                var printed = session.Started + WaitUntil(session, () => service.Friends.Count > 0);

                Assert.DoesNotContain("dialog UIConfirmView", printed);
                Assert.Contains("social=fb social_uid=local_test_user social_auth_key=local_test_token method=get) answered {\"uid\":\"1\"", printed);
                Assert.True(service.IsConnected());
                Assert.Equal(new[] { "Aiyana", "Gorm" }, service.Friends.Values.Select(f => f.Name).OrderBy(n => n));
                // With TypeUsers.App, both of the two playing friends come back from
                // GetRandomFriends.
                Assert.Equal(2, service.GetRandomFriends(TypeUsers.App).Count);
            }
        }

        /// <summary>
        /// The returning player starts with three presents, shown on the button. Rows fill in their
        /// names after the dialog opens, so the test waits until no name is empty before comparing.
        /// </summary>
        [Fact]
        public void Presents_ListsWhatFriendsSent_GettingOneGivesItsReward_ARequestIsAnsweredWithAPresent()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                Assert.Contains("1_presents_button \"3\"", session.Type("look"));
                Assert.Contains("dialog UIPresents", session.Type("tap 1_presents_button"));
                WaitUntil(session, () => Rows().All(r => r.NameLabel.text.Length > 0));
                // Ordinal comparison puts upper-case letters before lower-case, so the expected
                // order is Aiyana, Gorm, character_mayor whatever the culture.
                Assert.Equal(new[] { "Aiyana", "Gorm", "character_mayor" }, Rows().Select(r => r.NameLabel.text).OrderBy(n => n, StringComparer.Ordinal));

                var energy = session.StateManager.Player.RenewableResources["pve_energy"];
                int before = energy.Amount;
                var gorm = Rows().Single(r => r.NameLabel.text == "Gorm");
                // Path numbers Gorm's row by its place among the rows found now, giving the typed
                // name of its button.
                session.Type("tap " + Path(gorm) + "/GetPresentButtonPlacer");
                WaitUntil(session, () => session.Server.Commands.Any(c => c.Key == "use_present"));
                // Getting Gorm's present sends use_present with friend 1001 and time 60, and it
                // adds one pve_energy at once.
                Assert.Contains(session.Server.Commands, c => c.Key == "use_present" && c.Value == "{\"present\":\"energy\",\"friend\":\"1001\",\"time\":60}");
                Assert.Equal(before + 1, energy.Amount);
                // Three rows become two once the used present is gone.
                Assert.Equal(2, Rows().Length);

                // Aiyana asks for energy: her request is taken and a present goes back to her.
                session.Type("tap SendPresnetButtonPlacer/button_Medium_TextPrice(Clone)");
                // Answering Aiyana's request makes two commands: use_present for her
                // energy_request with time 90, then send_present with energy back to her.
                WaitUntil(session, () => session.Server.Commands.Any(c => c.Key == "send_present"));
                Assert.Contains(session.Server.Commands, c => c.Key == "use_present" && c.Value == "{\"present\":\"energy_request\",\"friend\":\"1002\",\"time\":90}");
                Assert.Contains(session.Server.Commands, c => c.Key == "send_present" && c.Value == "{\"present\":\"energy\",\"friend\":\"1002\"}");
                // After the send, CheckSend is false for 1002. The ask-friends test checks the
                // same state after its requests.
                Assert.False(session.StateManager.Player.PresentsEnergy.CheckSend("1002"));
                Assert.Equal("character_mayor", Rows().Single().NameLabel.text);
            }
        }

        /// <summary>
        /// Queried again on each call, so rows that have left the dialog are not in later lookups.
        /// </summary>
        static Assets.game.Components.UiPresentFriendItem[] Rows()
        {
            return UnityEngine.Object.FindObjectsOfType<Assets.game.Components.UiPresentFriendItem>();
        }

        // The row's name for a typed line: UiPresentFriendItem(Clone), numbered among the rows.
        static string Path(Assets.game.Components.UiPresentFriendItem row)
        {
            // IndexOf is zero-based. The second row in the array becomes
            // UiPresentFriendItem(Clone)#2, and a row not found gives -1 + 1, which is #0.
            return "UiPresentFriendItem(Clone)#" + (Array.IndexOf(Rows(), row) + 1);
        }

        /// <summary>
        /// With the friends loaded, the energy dialog's ask button opens UiSendPresents. Ticking
        /// both rows and sending all closes it and sends one energy_request for each chosen friend.
        /// </summary>
        [Fact]
        public void AskFriendsForEnergy_FromTheEnergyDialog_TheRequestGoesToEachChosenFriend()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                SignInWithFacebookAndRestart(session);
                Assert.Contains("dialog UIPveEnergyDialog", session.Type("tap UiRenewableResourceView(Clone)/BuyButtonPlacer/buy_button(Clone)"));
                Assert.Contains("dialog UiSendPresents", session.Type("tap AskFriendButtonPlacer/button_Medium_TextPrice(Clone)"));
                // The rows are found once and then polled, since their names fill in after the
                // dialog opens.
                var rows = UnityEngine.Object.FindObjectsOfType<Assets.game.views.Dialogs.UiSendPresentsItem>();
                WaitUntil(session, () => rows.All(r => r.NameLabel.text.Length > 0));
                Assert.Equal(new[] { "Aiyana", "Gorm" }, rows.Select(r => r.NameLabel.text).OrderBy(n => n));

                session.Type("tap Toggle#1");
                session.Type("tap Toggle#2");
                Assert.DoesNotContain("dialog UiSendPresents", session.Type("tap SendAllButtonPlacer"));
                WaitUntil(session, () => session.Server.Commands.Count(c => c.Key == "send_present") == 2);
                // Friends are addressed here by the ids 100001001 and 100001002, not the 1001 and
                // 1002 of the presents test.
                foreach (var friend in new[] { "100001001", "100001002" })
                {
                    Assert.Contains(session.Server.Commands, c => c.Key == "send_present" && c.Value == "{\"present\":\"energy_request\",\"friend\":\"" + friend + "\"}");
                    Assert.False(session.StateManager.Player.PresentsEnergy.CheckSend(friend));
                }
            }
        }

        /// <summary>
        /// Winning zone 0's first battle again beats a friend's score, so the victory dialog offers
        /// Share. The post to the signed-in network is seen only through the log line it writes.
        /// </summary>
        [Fact]
        public void VictoryShare_OvertakingAFriend_ThePostGoesToTheNetworkWithTheZonesAttachment()
        {
            var logged = new List<string>();
            // Collects each logged message text. It is attached just before Share is tapped, so
            // earlier logging is not gathered.
            Application.LogCallback log = (condition, stackTrace, type) => logged.Add(condition);
            try
            {
                using (var session = Session.Start("returning_player.json"))
                {
                    SignInWithFacebookAndRestart(session);
                    // Zone 0's first battle again: Gorm's 800 points are beaten.
                    session.Type("tap map_button(Clone)");
                    session.Type("tap PrevButtonPlacer/next_button(Clone)");
                    session.Type("wait 1");
                    session.Type("tap MapMarker_0");
                    session.Type("wait 1");
                    session.Type("tap PlayButtonPlacer/button_Large_TextPrice(Clone)");
                    session.Type("wait 4");
                    session.Type("drag cell:51 -40 0");
                    // The drag plays the battle. Victory is awaited for up to 30 seconds, more
                    // than the default ten.
                    WaitUntil(session, () => session.StateManager.Display.CurrentDialog is Assets.game.Components.UiPveVictoryController, 30);

                    session.Type("tap ContinueBigButtonPlacer/button_Large_TextPrice(Clone)");
                    Assert.Contains("ShareButtonPlacer/button_Medium_TextPrice(Clone) \"Share\"", session.Type("look"));
                    Application.logMessageReceived += log;
                    session.Type("tap ShareButtonPlacer");
                    var url = session.Server.Url;
                    // The link and picture come from the server's Url, so the expected line is
                    // built from the same Url.
                    Assert.Contains("Facebook feed share to local_test_user: Zone complete! / I have passed battle_0! (link " + url + "/, picture " + url + "/images/zone_complete_post.png)", logged);
                }
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
        }

        /// <summary>
        /// Rate us is awaited after continuing from the victory dialog. Tapping the fourth star
        /// lights stars 1 to 4, and the dialog's button closes it and saves rated as true in the
        /// client data.
        /// </summary>
        [Fact]
        public void RateUs_AfterTheTwentiethBattleWon_TheStarsAndItsButtonSaveRated()
        {
            // The veteran has won 19 battles; the 20th, first won with three stars, brings rate us.
            using (var session = Session.Start("veteran_player.json"))
            {
                session.Type("tap map_button(Clone)");
                session.Type("tap MapMarker_17");
                session.Type("wait 1");
                session.Type("tap PlayButtonPlacer/button_Large_TextPrice(Clone)");
                session.Type("wait 4");
                session.Type("drag cell:51 -40 0");
                WaitUntil(session, () => session.StateManager.Display.CurrentDialog is Assets.game.Components.UiPveVictoryController, 30);
                session.Type("tap ContinueBigButtonPlacer/button_Large_TextPrice(Clone)");
                WaitUntil(session, () => session.StateManager.Display.CurrentDialog is Assets.game.views.Dialogs.UiRateUsView);

                session.Type("tap Star4");
                var stars = UnityEngine.Object.FindObjectsOfType<Assets.game.views.Dialogs.UiRateUsStarController>();
                // Only stars whose active sprite is enabled count as lit. Ordering by Id makes the
                // check independent of the find order.
                Assert.Equal(new[] { 1, 2, 3, 4 }, stars.Where(star => star.ActiveSprite.enabled).Select(star => star.Id).OrderBy(id => id));
                Assert.DoesNotContain("UIRateUsView", session.Type("tap ButtonPlacer"));
                WaitUntil(session, () => session.Server.Commands.Any(c => c.Key == "save_client_data" && c.Value.Contains("rated")));
                Assert.Contains(session.Server.Commands, c => c.Key == "save_client_data" && c.Value.Contains("\\u0022rated\\u0022:true"));
            }
        }

        /// <summary>
        /// Under ru-RU the service is VK. After a bind and a restart, the add-friend dialog lists
        /// four friends. Choosing the first and third and sending writes one VK invite log line per
        /// chosen uid, and the invited rows leave the list.
        /// </summary>
        [Fact]
        public void InviteFriends_TheVkInviteBoxOfTheSignedInNetworkGoesToTheChosenFriends()
        {
            var culture = CultureInfo.CurrentUICulture;
            var logged = new List<string>();
            Application.LogCallback log = (condition, stackTrace, type) => logged.Add(condition);
            try
            {
                // A Russian device signs in with VK.
                CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");
                using (var session = Session.Start("returning_player.json"))
                {
                    Assert.Equal(TypeSocial.Vk, session.StateManager.SocialServices.SocialService.Type);
                    session.Type("tap 5_settings_button");
                    session.Type("tap SocialConnectButtonPlacer");
                    WaitUntil(session, () => Saved(session, "vk_id", "local_test_user"));

                    // The friends come with the next start, two that play and two that don't.
                    session.Restart();
                    var service = session.StateManager.SocialServices.SocialService;
                    WaitUntil(session, () => service.Friends.Count > 0);
                    Assert.Equal(4, service.GetRandomFriends(TypeUsers.NotApp).Count);

                    session.Type("tap 1_presents_button");
                    Assert.Contains("dialog UIAddFriendView", session.Type("tap AddFriendButtonPlacer"));
                    var rows = UnityEngine.Object.FindObjectsOfType<Assets.game.views.Dialogs.UiAddFriendViewItem>();
                    Assert.Equal(new[] { "Aiyana Lee", "Gorm Hansen", "Ivan Sokolov", "Olga Petrova" }, rows.Select(r => r.NameLabel.text).OrderBy(n => n));

                    Application.logMessageReceived += log;
                    session.Type("tap Toggle#1");
                    session.Type("tap Toggle#3");
                    session.Type("tap SendAllButtonPlacer");
                    // Toggle#1 and Toggle#3 are matched to rows[0] and rows[2], so the expected
                    // uids assume the toggles are numbered in the order FindObjectsOfType returned
                    // the rows.
                    var chosen = new[] { rows[0].FriendId.Uid, rows[2].FriendId.Uid };
                    // Only log lines starting with VK app request are compared, in order, so other
                    // logging does not affect the check.
                    Assert.Equal(chosen.Select(uid => "VK app request (invite) to " + uid), logged.Where(l => l.StartsWith("VK app request", StringComparison.Ordinal)));
                    // Four rows less the two invited leaves two.
                    Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Assets.game.views.Dialogs.UiAddFriendViewItem>().Length);
                }
            }
            finally
            {
                Application.logMessageReceived -= log;
                CultureInfo.CurrentUICulture = culture;
            }
        }

        /// <summary>
        /// The city's ConnectToFacebookObject opens the invite dialog with a +10 connect button.
        /// After connecting, that button gives way to a story toggle, and continuing with the
        /// toggle ticked publishes the connect story, which is seen in the log.
        /// </summary>
        [Fact]
        public void InviteToFacebook_FromTheCityConnectsAndItsContinuePostsTheStory()
        {
            var logged = new List<string>();
            Application.LogCallback log = (condition, stackTrace, type) => logged.Add(condition);
            // Attached before the session starts, so all of its logging is gathered.
            Application.logMessageReceived += log;
            try
            {
                using (var session = Session.Start("returning_player.json"))
                {
                    Assert.Contains("dialog UIInviteToFBView", session.Type("tap ConnectToFacebookObject"));
                    Assert.Contains("FacebookConnectButtonPlacer/button_Medium_TextPrice(Clone) \"+10\"", session.Type("look"));

                    session.Type("tap FacebookConnectButtonPlacer");
                    WaitUntil(session, () => session.StateManager.SocialServices.SocialService.IsConnected());
                    var look = session.Type("look");
                    Assert.DoesNotContain("FacebookConnectButtonPlacer", look);
                    Assert.Contains("FbStoryToggle", look);

                    session.Type("tap FbStoryToggle");
                    var printed = session.Type("tap ContinueButtonPlacer");
                    Assert.DoesNotContain("UIInviteToFBView", printed);
                    Assert.Contains("Facebook story totemrush:connect: description=social-connect_story_text, profile=local_test_user, fb:explicitly_shared=true", logged);
                }
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
        }

        // Facebook connected from the settings, then the next start, which gets the account's friends.
        static void SignInWithFacebookAndRestart(Session session)
        {
            session.Type("tap 5_settings_button");
            session.Type("tap SocialConnectButtonPlacer");
            WaitUntil(session, () => Saved(session, "fb_id", "local_test_user"));
            // The friends come with the next start, not with the bind, so the restart comes before
            // the wait.
            session.Restart();
            var service = session.StateManager.SocialServices.SocialService;
            // Returns once any friend exists, or after ten seconds without failing. In that case
            // the caller's later assertions show the missing friends.
            WaitUntil(session, () => service.Friends.Count > 0);
        }

        // Types "wait 1" until done holds, for at most that many seconds; returns what was printed.
        static string WaitUntil(Session session, Func<bool> done, int seconds = 10)
        {
            var printed = new StringBuilder();
            // done is checked before each wait, so nothing is typed if it already holds, and with
            // seconds 0 the loop never runs. For example, with the default 10 and done first true
            // after the third wait, three waits are typed. A timeout ends the loop silently.
            for (int i = 0; i < seconds && !done(); i++)
            {
                printed.Append(session.Type("wait 1"));
            }

            return printed.ToString();
        }

        static bool Saved(Session session, string key, string value)
        {
            // Matches only a save_social value of exactly this form, with no spaces, so the key
            // and value must both agree as text.
            return session.Server.Commands.Any(c => c.Key == "save_social" && c.Value == "{\"key\":\"" + key + "\",\"value\":\"" + value + "\"}");
        }
    }
}
