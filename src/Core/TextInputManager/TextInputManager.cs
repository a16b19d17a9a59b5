using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using wisper.Utils.Logger;

namespace wisper.Core.TextInputManager
{
    /// <summary>
    /// 前台应用信息
    /// </summary>
    public class AppInfo
    {
        public string ProcessName { get; set; }
        public string WindowTitle { get; set; }
        public string BundleId { get; set; }
    }

    /// <summary>
    /// 文本输入结果
    /// </summary>
    public class TextInputResult
    {
        /// <summary>
        /// 实际输入文本所用的方式，全部失败时为 Unknown
        /// </summary>
        public TextInputMethod Method { get; set; }
    }

    /// <summary>
    /// 文本输入管理：把识别结果输入前台应用（剪贴板粘贴，失败时模拟键入）
    /// </summary>
    public class TextInputManager
    {
        #region Singleton

        private static readonly Lazy<TextInputManager> _instance = new Lazy<TextInputManager>(() => new TextInputManager());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static TextInputManager Shared => _instance.Value;

        private TextInputManager()
        {
            _logger = LoggerFactory.GetLogger("TextInputManager");
        }

        #endregion

        #region Native

        internal const byte VK_RETURN = 0x0D;
        internal const byte VK_SHIFT = 0x10;
        internal const byte VK_CONTROL = 0x11;
        private const byte VK_V = 0x56;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        /// <summary>
        /// 按下修饰键与主键后依次松开，例如 Ctrl+V
        /// </summary>
        internal static void PressKeys(params byte[] keys)
        {
            foreach (var key in keys)
            {
                keybd_event(key, 0, 0, UIntPtr.Zero);
            }
            for (int i = keys.Length - 1; i >= 0; i--)
            {
                keybd_event(keys[i], 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// 粘贴后等待目标应用取走剪贴板内容的时间
        /// </summary>
        private const int PasteSettleMs = 300;

        private readonly ILogger _logger;

        #endregion

        #region Public Methods

        /// <summary>
        /// 获取前台应用信息，没有前台窗口时返回 null
        /// </summary>
        public AppInfo GetForegroundAppInfo()
        {
            try
            {
                var hWnd = GetForegroundWindow();
                if (hWnd == IntPtr.Zero)
                {
                    return null;
                }

                var title = new StringBuilder(512);
                GetWindowText(hWnd, title, title.Capacity);
                GetWindowThreadProcessId(hWnd, out uint processId);

                var info = new AppInfo { WindowTitle = title.ToString(), ProcessName = "", BundleId = "" };
                if (processId != 0)
                {
                    using (var process = Process.GetProcessById((int)processId))
                    {
                        info.ProcessName = process.ProcessName;
                        info.BundleId = GetExecutablePath(process) ?? process.ProcessName;
                    }
                }
                return info;
            }
            catch (Exception ex)
            {
                _logger.LogError($"获取前台应用信息失败: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// 把文本输入前台应用，失败时重试
        /// </summary>
        /// <param name="text">要输入的文本</param>
        /// <param name="maxRetries">最多尝试次数</param>
        /// <param name="retryDelayMs">两次尝试之间的间隔（毫秒）</param>
        public async Task<TextInputResult> InputTextWithRetryAsync(string text, int maxRetries, int retryDelayMs)
        {
            for (int attempt = 1; attempt <= Math.Max(1, maxRetries); attempt++)
            {
                if (GetForegroundWindow() == IntPtr.Zero)
                {
                    _logger.LogWarning($"第{attempt}次输入：没有前台窗口可以接收文本");
                }
                else if (await TryPasteAsync(text))
                {
                    return new TextInputResult { Method = TextInputMethod.Clipboard };
                }
                else if (TrySendKeys(text))
                {
                    return new TextInputResult { Method = TextInputMethod.SendKeys };
                }

                if (attempt < maxRetries)
                {
                    await Task.Delay(retryDelayMs);
                }
            }

            _logger.LogError("文本输入失败，已用完重试次数");
            return new TextInputResult { Method = TextInputMethod.Unknown };
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 剪贴板粘贴：放入文本、发送 Ctrl+V，待粘贴完成后放回原来的剪贴板文本
        /// </summary>
        private async Task<bool> TryPasteAsync(string text)
        {
            try
            {
                string previousText = Clipboard.ContainsText() ? Clipboard.GetText() : null;
                Clipboard.SetText(text);
                PressKeys(VK_CONTROL, VK_V);
                await Task.Delay(PasteSettleMs);
                if (previousText != null)
                {
                    Clipboard.SetText(previousText);
                }
                _logger.LogInfo("已通过剪贴板粘贴文本");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"剪贴板粘贴失败: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 模拟键入
        /// </summary>
        private bool TrySendKeys(string text)
        {
            try
            {
                // SendKeys 的特殊字符需要用花括号转义
                SendKeys.SendWait(Regex.Replace(text, @"[+^%~(){}\[\]]", "{$0}"));
                _logger.LogInfo("已通过模拟键入输入文本");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"模拟键入失败: {ex.Message}");
                return false;
            }
        }

        private static string GetExecutablePath(Process process)
        {
            try
            {
                return process.MainModule?.FileName;
            }
            catch (Exception)
            {
                // 无权访问其他进程的模块信息
                return null;
            }
        }

        #endregion
    }
}
