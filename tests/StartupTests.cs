/*
 * Checks the state right after the shared main window starts, and the sound-effects checkbox.
 * Changing the checkbox on the UI thread must persist the choice for a freshly loaded
 * SettingsModel. The completion cue must write audio to the file named by WISPER_SPEAKER_OUT only
 * while the box is checked.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using wisper.Core.AudioManager;
using wisper.Core.ConfigManager;
using wisper.UI.FloatingWindow;
using Xunit;

namespace wisper.Tests
{
    public class StartupTests
    {
        [Fact]
        public void MainWindowOpensOnTheDashboardWithTheFloatingWindowShown()
        {
            Assert.True(Ui.Run(() => App.Window.Visible));
            Assert.True(Ui.Run(() => App.Find<Panel>("pnlDashboard").Visible && !App.Find<Panel>("pnlSettings").Visible));
            Assert.True(Ui.Run(() => FloatingWindow.Instance.Visible));
        }

        [Fact]
        public void SoundCheckboxSwitchesTheCuesAndIsKeptAcrossARestart()
        {
            var speaker = Path.GetTempFileName();
            System.Environment.SetEnvironmentVariable("WISPER_SPEAKER_OUT", speaker);
            try
            {
                // Set on the UI thread, which raises the checkbox's change handling just as a user
                // click would.
                Ui.Run(() => App.Find<CheckBox>("chkEnableSoundEffects").Checked = false);
                var reloaded = new SettingsModel();
                reloaded.LoadFromConfig();
                Assert.False(reloaded.EnableSoundEffects);
                SoundEffectPlayer.Shared.PlayRecognitionCompleteSound();
                // Gives a disabled cue time to write before asserting the file is still empty.
                // With cues enabled, WaitFor polls instead.
                Thread.Sleep(500);
                Assert.Equal(0, new FileInfo(speaker).Length);

                Ui.Run(() => App.Find<CheckBox>("chkEnableSoundEffects").Checked = true);
                SoundEffectPlayer.Shared.PlayRecognitionCompleteSound();
                Assert.True(Ui.WaitFor(() => new FileInfo(speaker).Length > 0), "完成音效没有播放");
            }
            finally
            {
                // Clears the variable so later tests do not write cues into this file.
                System.Environment.SetEnvironmentVariable("WISPER_SPEAKER_OUT", null);
            }
        }
    }
}
