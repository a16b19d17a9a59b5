/*
 * Checks that settings written through SettingsController, SettingsService and ConfigManager
 * persist and stay consistent. A freshly loaded SettingsModel must see controller writes, and a
 * controller save must not overwrite a value changed directly in ConfigManager. Out-of-range
 * durations and unknown hotkeys must be refused, and the service must export, import, reset and
 * back up settings. It also covers the registry Run entry behind launch at login, and a logout
 * from the login dialog that recognition then sees. Tests share state through ConfigManager.Shared
 * and SettingsService.Shared, so values left here carry into later tests.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using wisper.Core.ConfigManager;
using wisper.Core.StartupManager;
using wisper.Services.QASRService;
using wisper.UI.Controllers;
using Xunit;

namespace wisper.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ControllerSettingsComeBackFromANewLoad()
        {
            var controller = new SettingsController();
            Assert.True(controller.SetMaxRecordingDuration(120));
            Assert.True(controller.SetRecordingHotkeyType(HotkeyType.LeftAlt));
            Assert.True(controller.SetLaunchAtLogin(true));
            Assert.True(controller.SetRecognitionLanguage("ja"));

            // A new model loaded from config proves the controller persisted the values instead of
            // only holding them. The final asserts read ConfigManager directly, including its own
            // HotkeyType enum.
            var loaded = new SettingsModel();
            loaded.LoadFromConfig();
            Assert.Equal(120, loaded.MaxRecordingDuration);
            Assert.Equal(HotkeyType.LeftAlt, loaded.RecordingHotkeyType);
            Assert.True(loaded.LaunchAtLogin);
            Assert.Equal("ja", loaded.RecognitionLanguageCode);
            Assert.Equal("ja", ConfigManager.Shared.GetRecognitionLanguageCode());
            Assert.Equal(ConfigManager.HotkeyType.LeftAlt, ConfigManager.Shared.GetRecordingHotkeyType());
        }

        [Fact]
        public void ControllerSaveKeepsASettingWrittenThroughConfigManagerSinceTheLoad()
        {
            var controller = new SettingsController();
            // Flips EnableOverOver after the controller was created. If the controller saved a
            // stale copy, its next save would revert this change.
            ConfigManager.Shared.SetEnableOverOver(!SettingsService.Shared.CurrentSettings.EnableOverOver);
            var overOver = ConfigManager.Shared.GetEnableOverOver();
            try
            {
                // Picks an in-range value that always differs from the current one: current % 300
                // + 1. For example, 120 becomes 121 and 300 wraps to 1.
                Assert.True(controller.SetMaxRecordingDuration(controller.GetMaxRecordingDuration() % 300 + 1));
                Assert.Equal(overOver, ConfigManager.Shared.GetEnableOverOver());
                Assert.Equal(overOver, SettingsService.Shared.CurrentSettings.EnableOverOver);
                Assert.Equal(controller.GetMaxRecordingDuration(), ConfigManager.Shared.GetMaxRecordingDuration());
            }
            finally
            {
                // Sets false whatever the starting value was, leaving a known state for later
                // tests.
                ConfigManager.Shared.SetEnableOverOver(false);
            }
        }

        [Fact]
        public void ControllerRejectsDurationsOutsideOneTo300AndUnknownHotkeys()
        {
            var controller = new SettingsController();
            // 300 is the upper bound and is accepted. 0 and 301 return false and leave the stored
            // 300 unchanged.
            Assert.True(controller.SetMaxRecordingDuration(300));
            Assert.False(controller.SetMaxRecordingDuration(0));
            Assert.False(controller.SetMaxRecordingDuration(301));
            Assert.Equal(300, controller.GetMaxRecordingDuration());

            // A modifier combination string is refused, while "Fn" is accepted and read back
            // unchanged.
            Assert.False(controller.SetGlobalHotkey("Ctrl+Shift+R"));
            Assert.True(controller.SetGlobalHotkey("Fn"));
            Assert.Equal("Fn", controller.GetGlobalHotkey());
        }

        [Fact]
        public void ServiceExportsImportsResetsAndBacksUp()
        {
            var service = SettingsService.Shared;
            var settings = service.CurrentSettings;
            // GetTempFileName creates an empty file, which the export then overwrites.
            var file = Path.GetTempFileName();
            settings.MaxRecordingDuration = 200;
            Assert.True(service.SaveSettings());
            Assert.True(service.ExportSettings(file));

            // Saves a different value so the import has something to restore.
            settings.MaxRecordingDuration = 100;
            service.SaveSettings();
            Assert.True(service.ImportSettings(file));
            // Import must update the existing settings object in place, so anyone holding the old
            // reference sees the imported 200.
            Assert.Same(settings, service.CurrentSettings);
            Assert.Equal(200, settings.MaxRecordingDuration);
            // A file that does not exist makes import return false instead of throwing.
            Assert.False(service.ImportSettings(file + ".missing"));

            // After reset the model holds ConfigManager's default, and the key is removed from
            // storage instead of being written with that default.
            Assert.True(service.ResetToDefaults());
            Assert.Equal(ConfigManager.Shared.GetMaxRecordingDuration(), settings.MaxRecordingDuration);
            Assert.False(ConfigManager.Shared.ContainsKey(ConfigManager.SettingsKeys.MaxRecordingDuration));

            // The backup file's text must equal exactly what ConfigManager.ExportSettings returns.
            var backup = service.BackupSettings();
            Assert.Equal(ConfigManager.Shared.ExportSettings(), File.ReadAllText(backup));
        }

        [Fact]
        public void LaunchAtLoginWritesAndClearsTheRunEntry()
        {
            // The per-user Run key under HKEY_CURRENT_USER, whose values Windows starts at logon.
            const string runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
            Assert.True(StartupManager.SetStartup(true));
            Assert.True(StartupManager.IsStartupEnabled());
            using (var key = Registry.CurrentUser.OpenSubKey(runKey))
            {
                // Contains allows quotes or arguments around the executable path in the stored
                // value.
                Assert.Contains(Application.ExecutablePath, (string)key.GetValue("Wisper"));
            }

            Assert.True(StartupManager.SetStartup(false));
            Assert.False(StartupManager.IsStartupEnabled());
        }

        [Fact]
        public void LoginDialogLogoutEndsTheLoginThatRecognitionSees()
        {
            TestServer.Login("13800000006");
            // The dialog is created and shown on the UI thread, because WinForms controls must be
            // used on the thread that created them.
            var dialog = Ui.Run(() =>
            {
                var d = new wisper.UI.LoginDialog.LoginDialog();
                d.Show();
                return d;
            });
            try
            {
                Assert.True(Ui.Run(() => dialog.IsLoggedIn));
                // Posted instead of Run, because the click opens modal dialogs that would block
                // Invoke until closed. The two AnswerDialog calls confirm with Yes and then
                // dismiss the following message with OK.
                Ui.Post(() => ((Button)dialog.Controls.Find("btnLogin", true)[0]).PerformClick());
                Ui.AnswerDialog(DialogResult.Yes);
                Ui.AnswerDialog(DialogResult.OK);

                // After the dialog's logout, recognition must fail with
                // UnauthorizedAccessException, not an APIResponseException.
                var ex = Assert.Throws<AggregateException>(() => QASRService.Shared.RecognizeAudioFileAsync("wav", new byte[2048]).Wait());
                Assert.IsType<UnauthorizedAccessException>(ex.InnerException);
            }
            finally
            {
                // Closed on the UI thread even when an assertion fails, so no stray form stays
                // open for later tests.
                Ui.Run(() => dialog.Close());
            }
        }
    }
}
