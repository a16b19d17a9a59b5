using System;
using System.Drawing;
using System.Windows.Forms;
using wisper.Utils.Logger;

namespace wisper.Utils.SystemIntegration
{
    /// <summary>
    /// 系统托盘管理
    /// </summary>
    public class SystemTrayManager
    {
        #region Singleton

        private static readonly Lazy<SystemTrayManager> _instance = new Lazy<SystemTrayManager>(() => new SystemTrayManager());

        /// <summary>
        /// 单例实例
        /// </summary>
        public static SystemTrayManager Instance => _instance.Value;

        private SystemTrayManager()
        {
            _logger = LoggerFactory.GetLogger("SystemTrayManager");
        }

        #endregion

        private readonly ILogger _logger;
        private NotifyIcon _notifyIcon;

        /// <summary>
        /// 请求显示主窗口
        /// </summary>
        public event EventHandler ShowMainWindow;

        /// <summary>
        /// 请求退出程序
        /// </summary>
        public event EventHandler ExitApplication;

        /// <summary>
        /// 显示托盘图标
        /// </summary>
        public void Show()
        {
            if (_notifyIcon == null)
            {
                var menu = new ContextMenuStrip();
                menu.Items.Add("显示主窗口", null, (s, e) => ShowMainWindow?.Invoke(this, EventArgs.Empty));
                menu.Items.Add("退出", null, (s, e) => ExitApplication?.Invoke(this, EventArgs.Empty));

                _notifyIcon = new NotifyIcon
                {
                    Text = "Wisper 耳语输入法",
                    Icon = IconHelper.CreateIconFromResource(Properties.Resources.AppIcon, new Size(16, 16)),
                    ContextMenuStrip = menu
                };
                _notifyIcon.DoubleClick += (s, e) => ShowMainWindow?.Invoke(this, EventArgs.Empty);
            }
            _notifyIcon.Visible = true;
            _logger.LogInfo("托盘图标已显示");
        }

        /// <summary>
        /// 显示托盘气泡通知
        /// </summary>
        public void ShowNotification(string title, string text, ToolTipIcon icon, int timeout)
        {
            _notifyIcon?.ShowBalloonTip(timeout, title, text, icon);
        }

        /// <summary>
        /// 释放托盘图标
        /// </summary>
        public void Dispose()
        {
            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
        }
    }
}
