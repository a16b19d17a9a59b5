/*
 * Draws six vertical rounded bars, centred horizontally and vertically in the control, with their
 * colours cycling through hues. Two UI-thread timers drive it: a 33 ms tick eases the drawn
 * heights (audioSamples) toward target heights (targetSamples), and a 50 ms tick advances the hue.
 * Targets come either from GenerateInternalAnimation or from UpdateAudioSamples, which resamples
 * caller data to six points and switches the tick off the synthetic source. Targets only reach the
 * screen through the tick, so bars move only between StartAnimation and StopAnimation, and
 * StopAnimation resets every height, the hue and the source flag.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace wisper.UI.FloatingWindow
{
    /// <summary>
    /// 音频波形可视化控件
    /// 使用6个竖起的胶囊形条形图
    /// </summary>
    public class AudioWaveformControl : Control
    {
        // 音频配置参数
        private const int SAMPLE_COUNT = 6;
        /// <summary>
        /// Bars are never drawn shorter than 10% of the control height; for example, a 40 px tall
        /// control shows 4 px bars even for zero samples.
        /// </summary>
        private const float MIN_HEIGHT_RATIO = 0.1f;  // 最小高度占控件高度比例
        private const float MAX_HEIGHT_RATIO = 1.0f;  // 最大高度占控件高度比例
        private const float BAR_WIDTH = 4.0f;         // 条形宽度
        private const float BAR_SPACING = 4.0f;       // 条形间距
        /// <summary>
        /// Each tick closes 15% of the remaining gap: a jump from 0 to 1 shows 0.15, then 0.2775,
        /// and reaches about 0.8 after ten ticks, roughly a third of a second.
        /// </summary>
        private const float SMOOTHING_FACTOR = 0.15f; // 动画平滑因子

        private Timer animationTimer;
        private Timer hueTimer;
        private bool isAnimating = false;

        // 音频样本数据
        private float[] audioSamples = new float[SAMPLE_COUNT];
        /// <summary>
        /// The targets are written by UpdateAudioSamples or GenerateInternalAnimation. audioSamples
        /// is changed only by the tick lerp and StopAnimation, and OnPaint reads only audioSamples.
        /// </summary>
        private float[] targetSamples = new float[SAMPLE_COUNT];
        private Random random = new Random();

        // 颜色动画参数
        private float hue = 0f;
        /// <summary>
        /// At 2 degrees per 50 ms tick, a full 360-degree cycle takes 180 ticks, about 9 seconds.
        /// </summary>
        private float hueAnimationSpeed = 2.0f; // 每次增加2度的色相值
        /// <summary>
        /// When true, the animation tick stops overwriting targetSamples with synthetic values.
        /// StartAnimation and StopAnimation set it back to false.
        /// </summary>
        private bool useExternalSamples = false; // 是否使用外部提供的样本数据

        public AudioWaveformControl()
        {
            InitializeControl();
            SetupAnimation();
        }

        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitializeControl()
        {
            // 启用双缓冲，减少闪烁
            SetStyle(ControlStyles.UserPaint |
                    ControlStyles.ResizeRedraw |
                    ControlStyles.SupportsTransparentBackColor |
                    ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.DoubleBuffer, true);
            
            // A transparent BackColor is accepted only because SupportsTransparentBackColor was
            // enabled just above.
            this.BackColor = Color.Transparent;
            
            // 初始化样本数组
            for (int i = 0; i < audioSamples.Length; i++)
            {
                audioSamples[i] = 0;
                targetSamples[i] = 0;
            }
        }

        /// <summary>
        /// 设置动画定时器
        /// </summary>
        private void SetupAnimation()
        {
            // 波形动画定时器 - 约30FPS
            animationTimer = new Timer()
            {
                Interval = 33
            };
            // These are System.Windows.Forms timers, so their ticks run on the UI thread and never
            // overlap OnPaint.
            animationTimer.Tick += AnimationTimer_Tick;
            
            // 颜色动画定时器 - 约20FPS
            hueTimer = new Timer()
            {
                Interval = 50
            };
            hueTimer.Tick += HueTimer_Tick;
        }

        /// <summary>
        /// 开始动画
        /// </summary>
        public void StartAnimation()
        {
            // The guard makes a repeated call a no-op, so calling it again while running does not
            // reset the hue or the external-sample flag.
            if (!isAnimating)
            {
                isAnimating = true;
                // Synthetic motion runs from here until the next UpdateAudioSamples call sets the
                // flag again.
                useExternalSamples = false; // 内部动画优先
                hue = 0f;
                animationTimer.Start();
                hueTimer.Start();
            }
        }

        /// <summary>
        /// 停止动画
        /// </summary>
        public void StopAnimation()
        {
            if (isAnimating)
            {
                isAnimating = false;
                useExternalSamples = false; // 重置外部样本标志
                animationTimer.Stop();
                hueTimer.Stop();
                
                // 目标值归零
                for (int i = 0; i < targetSamples.Length; i++)
                {
                    // The drawn heights are cleared too, because the lerp runs on the timer that
                    // was just stopped.
                    targetSamples[i] = 0;
                    audioSamples[i] = 0;
                }

                hue = 0f;
                Invalidate(); // 触发最终重绘
            }
        }

        /// <summary>
        /// 更新音频数据
        /// </summary>
        public void UpdateAudioSamples(float[] samples)
        {
            // Null or empty input is ignored, leaving the targets and the source flag as they
            // were.
            if (samples != null && samples.Length > 0)
            {
                useExternalSamples = true; // 标记使用外部数据
                
                // 将音频数据归一化到0-1范围
                var normalizedSamples = samples.Select(s => Math.Max(0, Math.Min(1, s))).ToArray();

                // 采样或插值到6个样本点
                if (normalizedSamples.Length == SAMPLE_COUNT)
                {
                    // 直接拷贝
                    Array.Copy(normalizedSamples, targetSamples, SAMPLE_COUNT);
                }
                else if (normalizedSamples.Length > SAMPLE_COUNT)
                {
                    // 下采样：取关键点
                    float step = (float)normalizedSamples.Length / SAMPLE_COUNT;
                    // Downsampling picks the input index floor(i * length / 6). For 12 samples the
                    // step is 2, giving indices 0, 2, 4, 6, 8, 10; for 8 samples the step is
                    // 1.333, giving 0, 1, 2, 4, 5, 6.
                    for (int i = 0; i < SAMPLE_COUNT; i++)
                    {
                        // The Math.Min keeps float rounding from producing an index equal to the
                        // array length.
                        int sourceIndex = Math.Min((int)(i * step), normalizedSamples.Length - 1);
                        targetSamples[i] = normalizedSamples[sourceIndex];
                    }
                }
                else
                {
                    // 上采样：用最后一个值补齐
                    Array.Copy(normalizedSamples, targetSamples, normalizedSamples.Length);
                    // For example, inputs [a, b, c, d] become [a, b, c, d, d, d]. The length is
                    // always above zero here because of the guard at the top.
                    float lastValue = normalizedSamples.Length > 0 ? normalizedSamples[normalizedSamples.Length - 1] : 0;
                    for (int i = normalizedSamples.Length; i < SAMPLE_COUNT; i++)
                    {
                        targetSamples[i] = lastValue;
                    }
                }

                // 确保在UI线程中更新
                if (this.InvokeRequired)
                {
                    // Invoke blocks the caller until the UI thread has queued the repaint. Only
                    // the Invalidate is marshalled; the array writes above run on the calling
                    // thread.
                    this.Invoke(new Action(() => Invalidate()));
                }
                else
                {
                    Invalidate(); // 触发重绘
                }
            }
        }

        /// <summary>
        /// 重写绘制方法
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            
            if (audioSamples == null || audioSamples.Length == 0)
                return;

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.CompositingQuality = CompositingQuality.HighQuality;

            // 计算布局参数
            int width = this.Width;
            int height = this.Height;
            float centerY = height / 2f;
            
            // With six 4 px bars and five 4 px gaps, the group is 44 px wide. A 100 px wide
            // control gives startX = 28, with bars at 28, 36, 44, 52, 60 and 68. A control
            // narrower than 44 px gives a negative start, and the outer bars are clipped.
            float totalBarsWidth = SAMPLE_COUNT * BAR_WIDTH + (SAMPLE_COUNT - 1) * BAR_SPACING;
            float startX = (width - totalBarsWidth) / 2f;

            // 绘制六个竖起的胶囊形条形图
            for (int i = 0; i < SAMPLE_COUNT; i++)
            {
                float x = startX + i * (BAR_WIDTH + BAR_SPACING);
                
                // 获取当前条形的音频强度值
                float intensity = Math.Max(MIN_HEIGHT_RATIO, Math.Min(MAX_HEIGHT_RATIO, audioSamples[i]));
                
                // 计算条形高度（以垂直中心为轴上下对称增长）
                float barHeight = intensity * height;
                
                // 计算以中心为基准的Y坐标
                float y = centerY - barHeight / 2f;

                // 创建动态颜色（基于强度的彩虹色效果）
                Color barColor = CreateDynamicColor(intensity, i);
                
                // 绘制胶囊形状的条形
                DrawRoundedBar(g, x, y, BAR_WIDTH, barHeight, barColor);
            }
        }

        /// <summary>
        /// 创建动态颜色（彩虹效果）
        /// </summary>
        private Color CreateDynamicColor(float intensity, int barIndex)
        {
            // 基于hue的色相动画以及条形的位置差异
            // Offsets are 0, 10, 20, 30, 40 and 50 degrees for the six bars. With hue below 360,
            // the modulo keeps the sum in 0..360.
            float hueOffset = barIndex * 10f % 60f; // 确保颜色在可控范围内
            float adjustedHue = (hue + hueOffset) % 360f;

            // 获取强度值，用于控制亮度和饱和度
            float saturation = 0.7f + intensity * 0.3f;      // 0.7-1.0范围
            float brightness = 0.5f + intensity * 0.5f;      // 0.5-1.0范围
            // Intensity arrives already clamped to at least 0.1, so saturation runs 0.73 to 1.0,
            // brightness 0.55 to 1.0, and alpha runs from 163 (255 * 0.64) up to 255.
            int alpha = (int)(255f * (0.6f + intensity * 0.4f)); // 0.6-1.0范围

            // 转换为RGB颜色
            Color color = HSBToRGB(adjustedHue, saturation, brightness);
            // Only the RGB channels from HSBToRGB are kept; they are recombined with the
            // intensity-based alpha.
            return Color.FromArgb(alpha, color.R, color.G, color.B);
        }

        /// <summary>
        /// 绘制带圆角的彩色条形
        /// </summary>
        private void DrawRoundedBar(Graphics g, float x, float y, float width, float height, Color color)
        {
            // Given the 10% minimum height, this rectangle path is taken only when the control is
            // under 20 px tall.
            if (height < 2f)
            {
                // 对于很小的高度，直接绘制矩形
                using (var brush = new SolidBrush(color))
                {
                    g.FillRectangle(brush, x, y, width, height);
                }
                return;
            }

            // 创建胶囊形状的圆角路径（较小的圆角半径）
            float radius = Math.Min(width / 2f, 2f);
            using (var path = CreateRoundedRectanglePath(x, y, width, height, radius))
            {
                using (var brush = new SolidBrush(color))
                {
                    g.FillPath(brush, path);
                }
            }
        }

        /// <summary>
        /// 创建圆角矩形路径
        /// </summary>
        private GraphicsPath CreateRoundedRectanglePath(float x, float y, float width, float height, float radius)
        {
            GraphicsPath path = new GraphicsPath();
            
            if (radius <= 0)
            {
                path.AddRectangle(new RectangleF(x, y, width, height));
                return path;
            }

            // The arcs are added clockwise (top-left, top-right, bottom-right, bottom-left) by
            // moving one reused rectangle. GraphicsPath joins consecutive arcs with straight
            // edges, and CloseFigure adds the final left edge.
            float diameter = radius * 2;
            RectangleF arc = new RectangleF(x, y, diameter, diameter);
            
            // 左上角
            path.AddArc(arc, 180, 90);
            
            // 右上角
            arc.X = x + width - diameter;
            path.AddArc(arc, 270, 90);
            
            // 右下角
            arc.Y = y + height - diameter;
            path.AddArc(arc, 0, 90);
            
            // 左下角
            arc.X = x;
            path.AddArc(arc, 90, 90);
            
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// HSB转RGB颜色空间
        /// </summary>
        private Color HSBToRGB(float hue, float saturation, float brightness)
        {
            // This is the standard HSV-to-RGB conversion: c is the chroma, x is the second-largest
            // channel and m is added to all three. For example, hue 30, saturation 1 and
            // brightness 1 give c = 1, x = 0.5 and m = 0, which becomes (255, 127, 0) because of
            // the int truncation.
            float c = brightness * saturation;
            float x = c * (1 - Math.Abs((hue / 60f) % 2 - 1));
            float m = brightness - c;
            
            float r, g, b;
            
            // A hue outside 0 to 360 falls through to the last branch; CreateDynamicColor keeps
            // its input within that range.
            if (hue >= 0 && hue < 60)
            {
                r = c; g = x; b = 0;
            }
            else if (hue >= 60 && hue < 120)
            {
                r = x; g = c; b = 0;
            }
            else if (hue >= 120 && hue < 180)
            {
                r = 0; g = c; b = x;
            }
            else if (hue >= 180 && hue < 240)
            {
                r = 0; g = x; b = c;
            }
            else if (hue >= 240 && hue < 300)
            {
                r = x; g = 0; b = c;
            }
            else
            {
                r = c; g = 0; b = x;
            }
            
            return Color.FromArgb(
                (int)((r + m) * 255),
                (int)((g + m) * 255),
                (int)((b + m) * 255)
            );
        }

        /// <summary>
        /// 线性插值函数
        /// </summary>
        private float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// 波形动画定时器事件
        /// </summary>
        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            if (isAnimating)
            {
                // 只有在没有外部音频数据时才使用内部动画
                if (!useExternalSamples)
                {
                    // 生成内部动画数据（模拟音频变化）
                    GenerateInternalAnimation();
                }

                // 平滑过渡到目标值
                for (int i = 0; i < audioSamples.Length; i++)
                {
                    // Easing runs on every tick whether targets are synthetic or external, which
                    // is how external samples become drawn heights.
                    audioSamples[i] = Lerp(audioSamples[i], targetSamples[i], SMOOTHING_FACTOR);
                }

                Invalidate(); // 触发重绘
            }
        }

        /// <summary>
        /// 颜色动画定时器事件
        /// </summary>
        private void HueTimer_Tick(object sender, EventArgs e)
        {
            if (isAnimating)
            {
                hue += hueAnimationSpeed;
                // Adding 2 to a float starting at 0 stays exact, so the hue steps 0, 2, ..., 358
                // and then wraps back to 0.
                if (hue >= 360f)
                {
                    hue = 0f;
                }
                Invalidate(); // 触发重绘以更新颜色
            }
        }

        /// <summary>
        /// 生成内部动画数据（模拟音频输入）
        /// </summary>
        private void GenerateInternalAnimation()
        {
            // 使用时间和随机性生成动态音频数据
            double time = DateTime.Now.Millisecond * 0.001;
            
            // The time value above is the current millisecond times 0.001, so it runs 0 to 0.999
            // and jumps back to 0 at every whole second, restarting the wave phase.
            for (int i = 0; i < SAMPLE_COUNT; i++)
            {
                // 使用正弦波和随机噪声的组合
                double phase = i * 0.3 + time * 2;
                double wave1 = Math.Sin(phase) * 0.4;
                double wave2 = Math.Sin(phase * 1.5 + time * 3) * 0.3;
                double wave3 = Math.Sin(phase * 0.7 + time * 1.5) * 0.2;
                double noise = (random.NextDouble() - 0.5) * 0.1;
                
                double value = wave1 + wave2 + wave3 + noise;
                // The three waves plus noise stay within ±0.95, so value * 0.5 + 0.5 lies between
                // 0.025 and 0.975. The clamp then raises anything below 0.1.
                targetSamples[i] = Math.Max(MIN_HEIGHT_RATIO, Math.Min(MAX_HEIGHT_RATIO, (float)(value * 0.5 + 0.5)));
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timers are stopped before disposal so that no tick arrives on a control that
                // is being torn down.
                animationTimer?.Stop();
                animationTimer?.Dispose();
                hueTimer?.Stop();
                hueTimer?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
