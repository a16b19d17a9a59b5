/*
 * End-to-end tests that drive the running app on an X11 desktop. xdotool key events hold the
 * global hotkey, a generated tone WAV named by WISPER_MIC_WAV supplies the recorded audio, and the
 * recognized text is checked in a TextBox in a separate form. The tests share singletons
 * (ConfigManager.Shared, AudioRecorder.Shared, FloatingWindow.Instance, TextInputManager.Shared)
 * and process environment variables, so each test restores what it changes in a finally block.
 * Controls are created and read through Ui.Run.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;
using wisper.Core.AudioManager;
using wisper.Core.ConfigManager;
using wisper.Core.TextInputManager;
using wisper.UI.FloatingWindow;
using Xunit;

namespace wisper.Tests
{
    public class VoiceInputTests
    {
        /// <summary>
        /// Xlib entry points used only to take input focus away from every window and then give it
        /// back.
        /// </summary>
        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XSetInputFocus(IntPtr display, IntPtr focus, int revertTo, IntPtr time);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        /// <summary>
        /// 另一个应用的输入框：在UI线程上显示并获得焦点；没有窗口管理器时按键发往指针下的窗口，指针移到它上面
        /// </summary>
        private static TextBox ShowTargetTextBox()
        {
            var form = new Form();
            var box = new TextBox { Multiline = true, AcceptsReturn = true, Dock = DockStyle.Fill };
            form.Text = "目标窗口";
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = new Rectangle(100, 100, 400, 300);
            form.Controls.Add(box);
            form.Show();
            form.Activate();
            box.Focus();
            // The point 300,250 lies inside the form's bounds of x 100–500 and y 100–400, so the
            // pointer rests over the text box.
            Desktop.Xdotool("mousemove 300 250");
            return box;
        }

        [Fact]
        public void HoldingTheHotkeyRecordsAndTypesTheServersTextFollowedByEnter()
        {
            TestServer.Login("13800000010");
            var speaker = Path.GetTempFileName();
            // The tone is 3 seconds long, which is longer than the 1.5-second hotkey hold below.
            Environment.SetEnvironmentVariable("WISPER_MIC_WAV", Desktop.WriteToneWav(3));
            Environment.SetEnvironmentVariable("WISPER_SPEAKER_OUT", speaker);
            // Turns on over-over with the Enter key, so every typed result must end with a
            // newline.
            ConfigManager.Shared.SetEnableOverOver(true);
            ConfigManager.Shared.SetOverOverKeyType("enter");
            ConfigManager.Shared.SetEnableSoundEffects(true);
            SettingsService.Shared.CurrentSettings.EnableSoundEffects = true;
            Ui.Run(() => App.Find<ComboBox>("cmbGlobalHotkey").SelectedItem = "LeftAlt");
            // 先选第一项，English 才一定经过选择事件写入设置（重置设置后下拉框可能仍显示 English）
            Ui.Run(() => { var combo = App.Find<ComboBox>("cmbRecognitionLanguage"); combo.SelectedIndex = 0; combo.SelectedItem = "English 英语"; });
            var box = Ui.Run(ShowTargetTextBox);
            try
            {
                Thread.Sleep(300);

                Desktop.Xdotool("keydown Alt_L");
                // Holding continues only after the waveform shows, which means recording has
                // started.
                Assert.True(Ui.WaitFor(() => FloatingWindow.Instance.Controls.OfType<AudioWaveformControl>().Single().Visible));
                Thread.Sleep(1500);
                Desktop.Xdotool("keyup Alt_L");

                // Recognition may take up to 20 s, and the trailing NewLine comes from the
                // over-over Enter key.
                Assert.True(Ui.WaitFor(() => box.Text.Contains("秒") && box.Text.EndsWith(Environment.NewLine), 20000), $"输入框内容: {Ui.Run(() => box.Text)}");
                // The hotkey was held for about 1500 ms, so the typed text must contain a duration
                // from 1.4 to 1.6.
                Assert.Matches(@"1\.[4-6]", Ui.Run(() => box.Text));
                // The finish sound is written to the speaker file, so an empty file means no sound
                // was played.
                Assert.True(new FileInfo(speaker).Length > 0, "完成音效没有播放");
                Assert.True(TestServer.Printed("out_language=en）"), "识别请求没有带上所选的识别语言");
            }
            finally
            {
                Ui.Run(() => box.FindForm().Close());
                ConfigManager.Shared.SetEnableOverOver(false);
                Environment.SetEnvironmentVariable("WISPER_SPEAKER_OUT", null);
            }
        }

        [Fact]
        public void ADictationDuringTheLastOnesPendingRecognitionIsStillTyped()
        {
            TestServer.Login("13800000011");
            Environment.SetEnvironmentVariable("WISPER_MIC_WAV", Desktop.WriteToneWav(3));
            Ui.Run(() => App.Find<ComboBox>("cmbGlobalHotkey").SelectedItem = "LeftAlt");
            var box = Ui.Run(ShowTargetTextBox);
            try
            {
                Thread.Sleep(300);
                using (var server = new HeldServer())
                {
                    Desktop.Xdotool("keydown Alt_L");
                    Thread.Sleep(1000);
                    Desktop.Xdotool("keyup Alt_L");
                    // The first recording's request has reached the server before the second
                    // hotkey press starts.
                    Assert.True(server.Received.Wait(10000), "第一次识别请求没有发出");
                    // The second press begins inside the HeldServer block, while the first
                    // recognition has not yet been answered.
                    Desktop.Xdotool("keydown Alt_L");
                    Thread.Sleep(500);
                }
                // The key is released only after the server block has been disposed, so the second
                // recording ends after the first request.
                Thread.Sleep(1000);
                Desktop.Xdotool("keyup Alt_L");

                Assert.True(Ui.WaitFor(() => box.Text.Contains("秒"), 20000), "第二次听写没有输入");
            }
            finally
            {
                Ui.Run(() => box.FindForm().Close());
            }
        }

        [Fact]
        public void RecorderClosesTheWavFileOnStopAndASecondStopGivesNothing()
        {
            Environment.SetEnvironmentVariable("WISPER_MIC_WAV", Desktop.WriteToneWav(2));
            var recorder = AudioRecorder.Shared;
            var previous = recorder.OnAudioSamplesReceived;
            float loudest = 0;
            recorder.OnAudioSamplesReceived = levels => loudest = Math.Max(loudest, levels.Max());
            try
            {
                var path = AudioRecorder.GenerateAudioFilePath();
                // A second StartRecording while one is running must be refused.
                Assert.True(Ui.Run(() => recorder.StartRecording(path)));
                Assert.False(Ui.Run(() => recorder.StartRecording(path + ".second")));
                Thread.Sleep(1000);
                // The first stop returns the recording path, and a repeated stop returns an empty
                // string.
                Assert.Equal(path, Ui.Run(() => recorder.StopRecording()));
                Assert.Equal("", Ui.Run(() => recorder.StopRecording()));

                using (var reader = new WaveFileReader(new MemoryStream(recorder.ReadAudioFile(path))))
                {
                    Assert.Equal(16000, reader.WaveFormat.SampleRate);
                    // About 1 s was recorded from a 2-second tone, so the file must last between
                    // 0.7 and 1.5 s, which also shows it was closed and readable.
                    Assert.InRange(reader.TotalTime.TotalSeconds, 0.7, 1.5);
                }
                // The level callback must have seen the tone at more than half of full scale.
                Assert.True(loudest > 0.5f);
                File.Delete(path);
            }
            finally
            {
                recorder.OnAudioSamplesReceived = previous;
            }
        }

        [Fact]
        public void FloatingWindowShowsEachStateAndKeepsItsAnchorWhenTheSizeChanges()
        {
            var window = Ui.Run(() => FloatingWindow.Instance);
            Func<bool> waveform = () => window.Controls.OfType<AudioWaveformControl>().Single().Visible;
            Func<bool> loading = () => window.Controls.OfType<RippleLoadingControl>().Single().Visible;

            // The states must follow recording, then recognizing, then finished, with exactly one
            // of the waveform and loading controls visible at each step.
            Ui.Run(() => { window.EnsureVisible(); window.StartRecording(); });
            Assert.True(Ui.Run(() => waveform() && !loading()));
            Ui.Run(() => window.StartRecognizing());
            Assert.True(Ui.Run(() => !waveform() && loading()));
            Ui.Run(() => window.FinishRecognizing());
            Assert.True(Ui.Run(() => waveform() && !loading()));

            // Anchors the window at the bottom-right corner before it is resized.
            Ui.Run(() => window.SetPosition(AnchorPoint.BottomRight));
            var smallSize = Ui.Run(() => window.Size);
            Ui.Run(() => window.ToggleSize());
            Assert.True(Ui.WaitFor(() => window.Width > smallSize.Width + 50));
            // The bounds are read 500 ms after the width has grown past the small width plus 50.
            Thread.Sleep(500);
            var area = Ui.Run(() => Screen.FromControl(window).WorkingArea);
            var bounds = Ui.Run(() => window.Bounds);
            // The enlarged window keeps a 20-pixel margin from the right and bottom of the working
            // area.
            Assert.Equal(area.Right - 20, bounds.Right);
            Assert.Equal(area.Bottom - 20, bounds.Bottom);

            Ui.Run(() => window.ResetToInitialState());
            // Resetting returns the window to its small size.
            Assert.Equal(smallSize, Ui.Run(() => window.Size));
        }

        [Fact]
        public void TextAndOverOverKeysReachTheFocusedTextBox()
        {
            var box = Ui.Run(ShowTargetTextBox);
            try
            {
                Keys lastKey = Keys.None;
                // Records the last key combination so that simulated over-over keys can be
                // checked.
                Ui.Run(() => box.KeyDown += (s, e) => lastKey = e.KeyData);
                Thread.Sleep(300);

                var result = Ui.Await(() => TextInputManager.Shared.InputTextWithRetryAsync("耳语 input", 3, 100));
                // When a text box has focus, the text is pasted through the clipboard.
                Assert.Equal(TextInputMethod.Clipboard, result.Method);
                Assert.True(Ui.WaitFor(() => box.Text == "耳语 input"));

                Assert.True(Ui.Await(() => KeyboardSimulator.SimulateKeyPress("shift_enter", 3)));
                Assert.True(Ui.WaitFor(() => lastKey == (Keys.Shift | Keys.Enter)));
                // "space" is not accepted as an over-over key, so the simulation reports false.
                Assert.False(Ui.Await(() => KeyboardSimulator.SimulateKeyPress("space", 3)));
            }
            finally
            {
                Ui.Run(() => box.FindForm().Close());
            }
        }

        [Fact]
        public void TextInputIsUnknownWhenNoWindowTakesIt()
        {
            var display = XOpenDisplay(IntPtr.Zero);
            // Setting focus to None with RevertToNone leaves no window to receive keystrokes.
            XSetInputFocus(display, IntPtr.Zero, 0, IntPtr.Zero);
            XCloseDisplay(display);
            try
            {
                var result = Ui.Await(() => TextInputManager.Shared.InputTextWithRetryAsync("无处可去", 2, 50));
                Assert.Equal(TextInputMethod.Unknown, result.Method);
            }
            finally
            {
                display = XOpenDisplay(IntPtr.Zero);
                // Restores PointerRoot focus, so keys go to the window under the pointer, which
                // ShowTargetTextBox depends on.
                XSetInputFocus(display, (IntPtr)1, 1, IntPtr.Zero);
                XCloseDisplay(display);
            }
        }
    }
}
