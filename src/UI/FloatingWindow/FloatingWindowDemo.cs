/*
 * Builds a fixed-size control panel whose buttons call methods on the shared
 * FloatingWindow.Instance: show or hide, anchor position, reset, recording, recognizing and size
 * toggling. Controls are laid out top to bottom by advancing yPos. A 100 ms timer sends 12
 * synthetic samples to the floating window, but only while both isRecording is true and the
 * "chkAudio" checkbox is checked. Either the record button or the checkbox can start or stop that
 * timer, and each one checks the other condition first. Closing the form stops the timer and hides
 * the shared window, which outlives this form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace wisper.UI.FloatingWindow
{
    /// <summary>
    /// 悬浮窗演示类
    /// 用于测试和演示悬浮窗的各种功能
    /// </summary>
    public class FloatingWindowDemo : Form
    {
        private Timer audioSimulationTimer;
        private bool isRecording;
        private Random random = new Random();

        public FloatingWindowDemo()
        {
            InitializeComponent();
            SetupAudioSimulation();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Text = "悬浮窗演示控制面板";
            this.Size = new Size(400, 500);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;

            CreateControls();
            this.ResumeLayout(false);
        }

        private void CreateControls()
        {
            int yPos = 20;
            int spacing = 40;

            // 标题标签
            Label titleLabel = new Label()
            {
                Text = "悬浮窗功能演示",
                Font = new Font("Microsoft YaHei", 12, FontStyle.Bold),
                Location = new Point(20, yPos),
                Size = new Size(300, 30)
            };
            this.Controls.Add(titleLabel);
            // yPos is the running top edge for the next row; each section adds the height it used
            // plus a gap.
            yPos += spacing;

            // 显示/隐藏按钮
            Button btnToggle = new Button()
            {
                Text = "显示悬浮窗",
                Location = new Point(20, yPos),
                Size = new Size(120, 30),
                Name = "btnToggle"
            };
            // The handler reads the button from sender, so the Name given above is not used for
            // the lookup.
            btnToggle.Click += ToggleButton_Click;
            this.Controls.Add(btnToggle);

            // 重置按钮
            Button btnReset = new Button()
            {
                Text = "重置状态",
                Location = new Point(150, yPos),
                Size = new Size(100, 30)
            };
            btnReset.Click += (s, e) => FloatingWindow.Instance.ResetToInitialState();
            this.Controls.Add(btnReset);
            yPos += spacing;

            // 位置控制
            Label posLabel = new Label()
            {
                Text = "窗口位置:",
                Location = new Point(20, yPos),
                Size = new Size(80, 25)
            };
            this.Controls.Add(posLabel);
            yPos += 30;

            // 位置按钮
            var positions = new[]
            {
                ("左上", AnchorPoint.TopLeft),
                ("上中", AnchorPoint.TopCenter),
                ("右上", AnchorPoint.TopRight),
                ("左下", AnchorPoint.BottomLeft),
                ("下中", AnchorPoint.BottomCenter),
                ("右下", AnchorPoint.BottomRight)
            };

            int buttonWidth = 60;
            int buttonHeight = 25;

            // Six buttons fill a 3-by-2 grid, where row = i / 3 and col = i % 3. For example, i =
            // 4 ("下中") lands at row 1, col 1, which is x = 20 + 70 = 90 and y = yPos + 30.
            for (int i = 0; i < positions.Length; i++)
            {
                int row = i / 3;
                int col = i % 3;

                Button posButton = new Button()
                {
                    Text = positions[i].Item1,
                    Location = new Point(20 + col * (buttonWidth + 10), yPos + row * (buttonHeight + 5)),
                    Size = new Size(buttonWidth, buttonHeight),
                    Tag = positions[i].Item2
                };
                posButton.Click += PositionButton_Click;
                this.Controls.Add(posButton);
            }
            // A step of 70 covers the two 25 px rows plus the 5 px gap between them (55 px) and
            // leaves room before the next label.
            yPos += 70;

            // 状态控制
            Label stateLabel = new Label()
            {
                Text = "状态控制:",
                Location = new Point(20, yPos),
                Size = new Size(80, 25)
            };
            this.Controls.Add(stateLabel);
            yPos += 30;

            // 录音按钮
            Button btnRecord = new Button()
            {
                Text = "开始录音",
                Location = new Point(20, yPos),
                Size = new Size(80, 30)
            };
            btnRecord.Click += RecordButton_Click;
            this.Controls.Add(btnRecord);

            // 识别按钮
            Button btnRecognize = new Button()
            {
                Text = "开始识别",
                Location = new Point(110, yPos),
                Size = new Size(80, 30)
            };
            btnRecognize.Click += (s, e) => FloatingWindow.Instance.StartRecognizing();
            this.Controls.Add(btnRecognize);

            // 完成按钮
            Button btnFinish = new Button()
            {
                Text = "完成识别",
                Location = new Point(200, yPos),
                Size = new Size(80, 30)
            };
            btnFinish.Click += (s, e) => FloatingWindow.Instance.FinishRecognizing();
            this.Controls.Add(btnFinish);
            yPos += spacing;

            // 大小切换按钮
            Button btnToggleSize = new Button()
            {
                Text = "切换大小",
                Location = new Point(20, yPos),
                Size = new Size(100, 30)
            };
            btnToggleSize.Click += (s, e) => FloatingWindow.Instance.ToggleSize();
            this.Controls.Add(btnToggleSize);
            yPos += spacing;

            // 音频模拟控制
            Label audioLabel = new Label()
            {
                Text = "音频模拟:",
                Location = new Point(20, yPos),
                Size = new Size(80, 25)
            };
            this.Controls.Add(audioLabel);
            yPos += 30;

            CheckBox chkAudio = new CheckBox()
            {
                Text = "模拟音频输入",
                Location = new Point(20, yPos),
                Size = new Size(120, 25),
                Name = "chkAudio"
            };
            chkAudio.CheckedChanged += AudioCheckBox_CheckedChanged;
            this.Controls.Add(chkAudio);
            yPos += 40;

            // 帮助文本
            Label helpLabel = new Label()
            {
                Text = "说明:\n• 悬浮窗支持多种位置锚点\n• 具有录音和识别两种状态\n• 支持平滑的大小切换动画\n• 音频波形实时可视化\n• 识别状态呼吸灯效果",
                Location = new Point(20, yPos),
                Size = new Size(350, 100),
                Font = new Font("Microsoft YaHei", 9)
            };
            this.Controls.Add(helpLabel);
        }

        private void SetupAudioSimulation()
        {
            audioSimulationTimer = new Timer()
            {
                Interval = 100 // 10Hz 更新频率
            };
            // The timer is created stopped; only the record button or the checkbox starts it.
            audioSimulationTimer.Tick += AudioSimulationTimer_Tick;
        }

        private void ToggleButton_Click(object sender, EventArgs e)
        {
            var btn = sender as Button;
            if (FloatingWindow.Instance.Visible)
            {
                FloatingWindow.Instance.Hide();
                btn.Text = "显示悬浮窗";
            }
            else
            {
                // Show comes before EnsureVisible so the window is placed within the screen once
                // it is actually visible.
                FloatingWindow.Instance.Show();
                // 确保悬浮窗在可见区域内
                FloatingWindow.Instance.EnsureVisible();
                // The button text always names the next action, the opposite of the state just
                // applied.
                btn.Text = "隐藏悬浮窗";
            }
        }

        private void PositionButton_Click(object sender, EventArgs e)
        {
            var btn = sender as Button;
            var anchor = (AnchorPoint)btn.Tag;
            FloatingWindow.Instance.SetPosition(anchor);
        }

        private void RecordButton_Click(object sender, EventArgs e)
        {
            var btn = sender as Button;
            // The stop branch changes only this form's flag, label and timer; the floating window
            // is called only when recording starts.
            if (isRecording)
            {
                isRecording = false;
                btn.Text = "开始录音";
                audioSimulationTimer.Stop();
            }
            else
            {
                isRecording = true;
                btn.Text = "停止录音";
                FloatingWindow.Instance.StartRecording();
                
                // 如果开启了音频模拟，启动模拟定时器
                var chkAudio = this.Controls.Find("chkAudio", true)[0] as CheckBox;
                if (chkAudio.Checked)
                {
                    audioSimulationTimer.Start();
                }
            }
        }

        private void AudioCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            var checkbox = sender as CheckBox;
            if (checkbox.Checked)
            {
                // Checking the box while not recording does nothing here; the record button starts
                // the timer later.
                if (isRecording)
                {
                    audioSimulationTimer.Start();
                }
            }
            else
            {
                audioSimulationTimer.Stop();
            }
        }

        private void AudioSimulationTimer_Tick(object sender, EventArgs e)
        {
            // This repeats the recording check, so a tick already queued after recording stops
            // sends nothing.
            if (isRecording)
            {
                // 模拟音频波形数据
                float[] samples = new float[12];
                for (int i = 0; i < samples.Length; i++)
                {
                    // 生成模拟的音频数据，产生有规律的波形
                    float baseValue = (float)(0.3 + 0.4 * Math.Sin(DateTime.Now.Millisecond * 0.01 + i * 0.5));
                    float noise = (float)(random.NextDouble() - 0.5) * 0.3f;
                    samples[i] = Math.Max(0.1f, Math.Min(1.0f, baseValue + noise));
                }

                // Twelve samples are sent; the waveform control downsamples them to six, using
                // every second value.
                FloatingWindow.Instance.UpdateAudioSamples(samples);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            audioSimulationTimer?.Stop();
            audioSimulationTimer?.Dispose();
            
            // The floating window is a shared instance that outlives this form, so it is hidden
            // rather than disposed.
            if (FloatingWindow.Instance.Visible)
            {
                FloatingWindow.Instance.Hide();
            }
            
            base.OnFormClosed(e);
        }
    }
}
