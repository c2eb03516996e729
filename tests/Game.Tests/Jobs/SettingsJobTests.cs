/*
 * Drives the settings dialog through a typed session and checks four things: the labels in the
 * look output, the SoundManager's mute flags, the saved JSON after some time has passed, and what
 * Restart brings back for the same account. tutorial_done_player.json is the player with nothing
 * saved, and returning_player.json the one with music on and sounds off.
 */
using Assets.game.Components;
using Assets.game.views.Dialogs;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The settings dialog, from the city's settings button: music and sounds on
    /// and off, the language, saved to the server and given back on the next start of the same account.
    /// </summary>
    public class SettingsJobTests
    {
        [Fact]
        public void SettingsButton_OpensTheDialogShowingMusicAndSoundsAsTheyAre()
        {
            using (var session = Session.Start("tutorial_done_player.json"))
            {
                // The tap's output names the dialog once it opens.
                Assert.Contains("dialog UISettingsView", session.Type("tap 5_settings_button"));

                // Never saved reads as muted (SoundManagerCustom.Init): both buttons say off.
                var look = session.Type("look");
                Assert.Contains("MusicButtonPlacer/button_Medium_TextPrice(Clone) \"Off\"", look);
                Assert.Contains("SoundButtonPlacer/button_Medium_TextPrice(Clone) \"Off\"", look);
                // While the dialog is up, the settings button itself is listed as off.
                Assert.Contains("5_settings_button (off)", look);
            }
        }

        [Fact]
        public void MusicAndSounds_MuteAndUnmuteAreSavedAndComeBackOnTheNextStart()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap 5_settings_button");
                // The returning player saved music on and sounds off.
                var look = session.Type("look");
                Assert.Contains("MusicButtonPlacer/button_Medium_TextPrice(Clone) \"On\"", look);
                Assert.Contains("SoundButtonPlacer/button_Medium_TextPrice(Clone) \"Off\"", look);

                // Each tap flips its setting: music goes from on to off here, and sounds from off
                // to on on the next tap.
                session.Type("tap MusicButtonPlacer");
                session.Type("tap SoundButtonPlacer");
                var sounds = session.StateManager.SoundManager;
                // IsMuteSound tracks music and IsMuteFxSound tracks sounds, as the look after the
                // taps confirms.
                Assert.True(sounds.IsMuteSound);
                // Muting music mutes every CrossFadeSource channel under soundPlace.
                Assert.All(sounds.soundPlace.GetComponentsInChildren<CrossFadeSource>(), channel => Assert.True(channel.IsMute));
                Assert.False(sounds.IsMuteFxSound);
                look = session.Type("look");
                Assert.Contains("MusicButtonPlacer/button_Medium_TextPrice(Clone) \"Off\"", look);
                Assert.Contains("SoundButtonPlacer/button_Medium_TextPrice(Clone) \"On\"", look);

                // Saved is read only after five seconds have passed.
                session.Type("wait 5");
                Assert.Contains("\"music\":false", session.Saved());
                Assert.Contains("\"sounds\":true", session.Saved());

                // Restart starts the same account again, and the saved settings are read back.
                session.Restart();
                Assert.True(session.StateManager.SoundManager.IsMuteSound);
                Assert.False(session.StateManager.SoundManager.IsMuteFxSound);
            }
        }

        [Fact]
        public void Flag_OpensTheLanguagesAndAnotherLanguageIsShownSavedAndComesBack()
        {
            using (var session = Session.Start("tutorial_done_player.json"))
            {
                session.Type("tap 5_settings_button");
                session.Type("tap CurrentFlag");
                var look = session.Type("look");
                // Flags are told apart by their order among same-named objects, so #2 is the
                // second language.
                Assert.Contains("language_flag(Clone)#1 \"English\"", look);
                Assert.Contains("language_flag(Clone)#2 \"Русский\"", look);

                session.Type("tap language_flag(Clone)#2");
                // Picking a language sets Localization.language and relabels the dialog that is
                // already open, title and buttons alike.
                Assert.Equal("RUSSIAN", Localization.language);
                Assert.Equal("Настройки", Object.FindObjectOfType<UISettingsView>().DialogBackground.TitleLabel.text);
                look = session.Type("look");
                Assert.Contains("MusicButtonPlacer/button_Medium_TextPrice(Clone) \"Выкл.\"", look);
                // The flag list closes once a language is picked.
                Assert.DoesNotContain("language_flag", look);
                session.Type("wait 5");
                Assert.Contains("\"language\":\"RUSSIAN\"", session.Saved());

                session.Restart();
                Assert.Equal("RUSSIAN", Localization.language);
            }
        }

        [Fact]
        public void Close_ClosesTheDialogAndTheButtonOpensItAgain()
        {
            using (var session = Session.Start("returning_player.json"))
            {
                session.Type("tap 5_settings_button");

                Assert.DoesNotContain("dialog UISettingsView", session.Type("tap close_button(Clone)"));
                Assert.Contains("5_settings_button", session.Type("look"));
                // After the close, the settings button is no longer listed as off.
                Assert.DoesNotContain("5_settings_button (off)", session.Type("look"));
                Assert.Contains("dialog UISettingsView", session.Type("tap 5_settings_button"));
                // Once the fade-in ends, the reopened dialog keeps its dim background.
                session.Type("wait 1");
                Assert.True(session.StateManager.Display.Fade.GetComponentInChildren<UISprite>().enabled);
            }
        }
    }
}
