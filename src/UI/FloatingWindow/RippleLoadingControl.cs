/*
 * Draws a loading indicator: three horizontally spaced dots that pulse in size and opacity with
 * staggered phases, a faint glow around brighter dots, and a slowly breathing ring centred in the
 * control. One 50 ms UI timer advances animationProgress (the dot cycle) and frameCount (the ring
 * cycle) and requests a repaint. OnPaint draws nothing while not animating, so StopAnimation's
 * final Invalidate clears the control. StartAnimation restarts both counters from zero.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace wisper.UI.FloatingWindow
{
    /// <summary>
    /// 水波荡漾加载指示器控件
    /// 实现三个圆点的淡入淡出动画效果
    /// </summary>
    public class RippleLoadingControl : Control
    {
        private Timer animationTimer;
        private bool isAnimating = false;
        private float animationProgress = 0f;
        /// <summary>
        /// frameCount only grows while animating and is reset by StartAnimation; it drives the
        /// breathing ring, not the dots.
        /// </summary>
        private int frameCount = 0;

        // 配置属性
        private readonly int dotCount = 3;
        private readonly float maxDotSize = 8f;
        private readonly float minDotSize = 3f;
        /// <summary>
        /// With 3 dots spaced 12 px apart, the row spans 24 px, so dot centres sit at centreX - 12,
        /// centreX and centreX + 12.
        /// </summary>
        private readonly float dotSpacing = 12f;
        /// <summary>
        /// Progress advances 0.05 per 50 ms tick, so one dot cycle takes about 20 ticks, roughly
        /// one second.
        /// </summary>
        private readonly float animationSpeed = 0.05f;
        /// <summary>
        /// frameCount * 0.03 radians gives a breathing period of 2π / 0.03, about 209 ticks or 10.5
        /// seconds.
        /// </summary>
        private readonly float breathingSpeed = 0.03f;

        // 颜色配置
        private readonly Color primaryColor = Color.FromArgb(100, 150, 255);
        private readonly Color secondaryColor = Color.FromArgb(80, 120, 200);

        public RippleLoadingControl()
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

            this.BackColor = Color.Transparent;
        }

        /// <summary>
        /// 设置动画定时器
        /// </summary>
        private void SetupAnimation()
        {
            animationTimer = new Timer()
            {
                Interval = 50 // 20 FPS
            };
            animationTimer.Tick += AnimationTimer_Tick;
        }

        /// <summary>
        /// 开始动画
        /// </summary>
        public void StartAnimation()
        {
            // The guard makes repeated calls no-ops, so a running animation is not restarted from
            // zero.
            if (!isAnimating)
            {
                isAnimating = true;
                animationProgress = 0f;
                frameCount = 0;
                animationTimer.Start();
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
                animationTimer.Stop();
                // Because OnPaint returns early when not animating, this repaint leaves the
                // control showing only its background.
                Invalidate(); // 触发最终重绘
            }
        }

        /// <summary>
        /// 重写绘制方法
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (!isAnimating)
                return;

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // 计算中心位置
            var rect = this.ClientRectangle;
            float centerX = rect.Width / 2f;
            float centerY = rect.Height / 2f;

            // 绘制三个圆点，每个圆点有不同的动画相位
            DrawDots(g, centerX, centerY);

            // 绘制呼吸效果
            DrawBreathingEffect(g, centerX, centerY);
        }

        /// <summary>
        /// 绘制水波荡漾的圆点
        /// </summary>
        private void DrawDots(Graphics g, float centerX, float centerY)
        {
            // 计算圆点的起始位置
            float totalWidth = (dotCount - 1) * dotSpacing;
            float startX = centerX - totalWidth / 2f;

            // 绘制每个圆点
            for (int i = 0; i < dotCount; i++)
            {
                // 计算圆点位置
                float dotX = startX + i * dotSpacing;

                // 每个点有不同的动画相位，创造波浪效果
                float phase = i * 0.2f; // 相位偏移
                // The phase offsets are 0, 0.2 and 0.4 of a cycle, so each dot trails the previous
                // one by a fifth of a cycle. For example, at progress 0.9 the third dot is at (0.9
                // + 0.4) % 1 = 0.3.
                float progress = (animationProgress + phase) % 1f;

                // 计算圆点大小和透明度
                float dotSize = CalculateDotSize(progress);
                float alpha = CalculateDotAlpha(progress);

                // 绘制主圆点
                Color dotColor = Color.FromArgb((int)(alpha * 255), primaryColor);
                DrawDot(g, dotX, centerY, dotSize, dotColor);
            }
        }

        /// <summary>
        /// 绘制呼吸效果
        /// </summary>
        private void DrawBreathingEffect(Graphics g, float centerX, float centerY)
        {
            // The sine is mapped to 0 to 1, giving a ring radius of 15 to 25 px and an alpha
            // factor of 0.3 down to 0. The ring is therefore faintest when largest and skipped
            // entirely at full size, where the alpha is 0.
            float breathingValue = (float)Math.Sin(frameCount * breathingSpeed) * 0.5f + 0.5f;
            float breathingSize = 15f + breathingValue * 10f;
            float breathingAlpha = (1 - breathingValue) * 0.3f;

            if (breathingAlpha > 0)
            {
                // 绘制光环效果（使用一个很淡的环形）
                using (var breathPen = new Pen(Color.FromArgb((int)(breathingAlpha * 255), secondaryColor), 2f))
                {
                    var breathingRect = new RectangleF(
                        centerX - breathingSize,
                        centerY - breathingSize,
                        breathingSize * 2,
                        breathingSize * 2
                    );
                    g.DrawEllipse(breathPen, breathingRect);
                }
            }
        }

        /// <summary>
        /// 绘制单个圆点
        /// </summary>
        private void DrawDot(Graphics g, float x, float y, float size, Color color)
        {
            // 绘制主圆点
            using (var brush = new SolidBrush(color))
            {
                // The rectangle is centred on (x, y), so size is the diameter.
                var rect = new RectangleF(x - size / 2, y - size / 2, size, size);
                g.FillEllipse(brush, rect);
            }

            // 绘制外圈高光效果
            if (color.A > 100)
            {
                DrawGlowEffect(g, x, y, size, color);
            }
        }

        /// <summary>
        /// 绘制发光效果
        /// </summary>
        private void DrawGlowEffect(Graphics g, float x, float y, float size, Color color)
        {
            // 外层光晕
            float glowSize = size * 1.5f;
            // The glow is 1.5 times the dot diameter, starts at 30% of the dot's alpha in the
            // centre and fades to transparent at its edge.
            float glowAlpha = color.A * 0.3f;

            using (var path = new GraphicsPath())
            {
                path.AddEllipse(x - glowSize / 2, y - glowSize / 2, glowSize, glowSize);
                using (var brush = new PathGradientBrush(path))
                {
                    brush.CenterPoint = new PointF(x, y);
                    brush.CenterColor = Color.FromArgb((int)glowAlpha, color);
                    brush.SurroundColors = new Color[] { Color.Transparent };
                    g.FillPath(brush, path);
                }
            }
        }

        /// <summary>
        /// 计算圆点大小（循环动画）
        /// </summary>
        private float CalculateDotSize(float progress)
        {
            // 使用正弦函数创建大小变化
            float scaleFactor = (float)Math.Sin(progress * Math.PI * 2) * 0.5f + 0.5f;
            // The size runs 3 to 8 px. Progress 0 gives 5.5, progress 0.25 gives 8 and progress
            // 0.75 gives 3.
            return minDotSize + (maxDotSize - minDotSize) * scaleFactor;
        }

        /// <summary>
        /// 计算圆点透明度（循环动画）
        /// </summary>
        private float CalculateDotAlpha(float progress)
        {
            // 使用正弦函数创建透明度变化
            float alphaFactor = (float)Math.Sin(progress * Math.PI * 2) * 0.5f + 0.5f;
            // The alpha follows the same sine as the size but is floored at 0.3. Progress 0.25
            // gives 1.0, while 0.75 would give 0 and is raised to 0.3, so a dot never fully
            // disappears.
            return Math.Max(0.3f, alphaFactor); // 最低透明度为0.3
        }

        /// <summary>
        /// 正弦缓入缓出函数
        /// </summary>
        private float EaseInOutSine(float t)
        {
            return (float)(-(Math.Cos(Math.PI * t) - 1) / 2);
        }

        /// <summary>
        /// 动画定时器事件处理
        /// </summary>
        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            if (isAnimating)
            {
                frameCount++;
                animationProgress += animationSpeed;

                // 保持动画进度在合理范围内
                if (animationProgress >= 1f)
                {
                    // Progress is reset to 0 instead of subtracting 1, so any overshoot past 1 is
                    // dropped and each cycle starts exactly at 0.
                    animationProgress = 0f;
                }

                Invalidate(); // 触发重绘
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                animationTimer?.Stop();
                animationTimer?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
