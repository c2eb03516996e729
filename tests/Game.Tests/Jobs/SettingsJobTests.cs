using System.Linq;
using Assets.game.views.Dialogs;
using UnityEngine;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// The settings dialog (social.md "Settings"): music and sounds on and off, the language, saved to
    /// the server and given back on the next start of the same account.
    /// </summary>
    public class SettingsJobTests
    {
        [Fact]
        public void SettingsButton_OpensTheDialogShowingMusicAndSoundsAsTheyAre()
        {
            using (var session = Session.Start())
            {
                var look = session.Type("tap 5_settings_button");

                Assert.Contains("dialog UISettingsView", look);
                // Never saved reads as muted (SoundManagerCustom.Init): both buttons say off.
                look = session.Type("look");
                Assert.Contains("MusicButtonPlacer/button_Medium_TextPrice(Clone) \"Off\"", look);
                Assert.Contains("SoundButtonPlacer/button_Medium_TextPrice(Clone) \"Off\"", look);
                Assert.Contains("5_settings_button (off)", look);
            }
        }

        [Fact]
        public void MusicAndSounds_MuteAndUnmuteAndComeBackOnTheNextStart()
        {
            using (var session = Session.Start())
            {
                session.Type("tap 5_settings_button");
                session.Type("tap MusicButtonPlacer");
                session.Type("tap SoundButtonPlacer");
                Assert.False(session.StateManager.SoundManager.IsMuteSound);
                Assert.False(session.StateManager.SoundManager.IsMuteFxSound);
                session.Type("tap SoundButtonPlacer");
                Assert.True(session.StateManager.SoundManager.IsMuteFxSound);
                Assert.Contains("SoundButtonPlacer/button_Medium_TextPrice(Clone) \"Off\"", session.Type("look"));

                var saved = session.Type("wait 4");
                Assert.Contains("save_client_data", saved);
                Assert.Contains("\\u0022music\\u0022:true", saved);
                Assert.Contains("\\u0022sounds\\u0022:false", saved);

                session.Restart();
                Assert.False(session.StateManager.SoundManager.IsMuteSound);
                Assert.True(session.StateManager.SoundManager.IsMuteFxSound);
            }
        }

        [Fact]
        public void Flag_OpensTheLanguagesAndAnotherLanguageIsShownAndSaved()
        {
            using (var session = Session.Start())
            {
                session.Type("tap 5_settings_button");
                var look = session.Type("tap CurrentFlag");
                look = session.Type("look");
                Assert.Contains("language_flag(Clone)#1 \"English\"", look);
                Assert.Contains("language_flag(Clone)#2 \"Русский\"", look);

                session.Type("tap language_flag(Clone)#2");
                Assert.Equal("RUSSIAN", Localization.language);
                var dialog = Object.FindObjectOfType<UISettingsView>();
                Assert.Equal("Настройки", dialog.DialogBackground.TitleLabel.text);
                look = session.Type("look");
                Assert.Contains("MusicButtonPlacer/button_Medium_TextPrice(Clone) \"Выкл.\"", look);
                Assert.DoesNotContain("language_flag", look);
                Assert.Contains("\\u0022language\\u0022:\\u0022RUSSIAN\\u0022", session.Type("wait 4"));

                session.Restart();
                Assert.Equal("RUSSIAN", Localization.language);
            }
        }

        [Fact]
        public void Close_ClosesTheDialogAndTheButtonOpensItAgain()
        {
            using (var session = Session.Start())
            {
                session.Type("tap 5_settings_button");
                var look = session.Type("tap close_button(Clone)");

                Assert.DoesNotContain("dialog UISettingsView", look);
                Assert.DoesNotContain("5_settings_button (off)", session.Type("look"));
                Assert.Contains("dialog UISettingsView", session.Type("tap 5_settings_button"));
            }
        }
    }
}
