/*
 * Turns one configurable key into press and release events for recording by polling its physical
 * state every 20 ms. Initialize reads the configured key and starts a WinForms timer. Each tick
 * compares the key's state with the last one seen and raises OnFnKeyDown or OnFnKeyUp only when it
 * changes. The same key can also be registered through HotkeyManager, and RefreshHotkeyConfig
 * keeps that registration in step when the key changes. Stop halts polling, and Dispose also
 * releases the timer and the registration.
 */
using System;
using System.Runtime.InteropServices;
using wisper.Utils.Logger;
using wisper.Core.ConfigManager;

namespace wisper.Core.HotkeyManager
{
    /// <summary>
    /// 录音热键监听：用 UI 线程上的定时器轮询 GetAsyncKeyState，
    /// 按下、松开事件因此都在 UI 线程触发
    /// </summary>
    public class ExtendedHotkeyManager
    {
        #region Singleton

        private static readonly Lazy<ExtendedHotkeyManager> _instance = new Lazy<ExtendedHotkeyManager>(() => new ExtendedHotkeyManager());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static ExtendedHotkeyManager Shared => _instance.Value;

        private ExtendedHotkeyManager()
        {
            _logger = LoggerFactory.GetLogger("ExtendedHotkeyManager");
        }

        #endregion

        #region Native

        /// <summary>
        /// The id under which this key is registered with HotkeyManager. Register and unregister
        /// must use the same value.
        /// </summary>
        private const int RecordingHotkeyId = 0x5750;
        private const int VK_CAPITAL = 0x14;
        private const int VK_APPS = 0x5D;
        private const int VK_LCONTROL = 0xA2;
        private const int VK_RCONTROL = 0xA3;
        private const int VK_LMENU = 0xA4;
        private const int VK_RMENU = 0xA5;

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        #endregion

        #region Fields

        private readonly ILogger _logger;
        private System.Windows.Forms.Timer _pollTimer;
        /// <summary>
        /// Starts as right Ctrl, the same key GetVirtualKey returns for unlisted types.
        /// </summary>
        private int _virtualKey = VK_RCONTROL;
        /// <summary>
        /// The last observed state. Events fire only when a tick reads a different value.
        /// </summary>
        private bool _isKeyDown;
        /// <summary>
        /// True only after a registration succeeded. It decides whether a key change or Dispose has
        /// to touch HotkeyManager.
        /// </summary>
        private bool _isRegistered;

        #endregion

        #region Events

        /// <summary>
        /// 录音热键按下
        /// </summary>
        public event Action OnFnKeyDown;

        /// <summary>
        /// 录音热键松开
        /// </summary>
        public event Action OnFnKeyUp;

        #endregion

        #region Public Methods

        /// <summary>
        /// 读取热键配置并开始监听（须在UI线程调用）
        /// </summary>
        /// <returns>系统调用不可用时返回 false</returns>
        public bool Initialize()
        {
            try
            {
                RefreshHotkeyConfig();
                // A probe call: if the user32 function cannot be used, the exception is raised
                // here and Initialize returns false, rather than failing on every tick.
                GetAsyncKeyState(_virtualKey);

                // The timer is created once, so calling Initialize again after Stop only restarts
                // it.
                if (_pollTimer == null)
                {
                    // A WinForms timer ticks on the thread whose message loop created it, which is
                    // why both events arrive on the UI thread.
                    _pollTimer = new System.Windows.Forms.Timer { Interval = 20 };
                    _pollTimer.Tick += PollTimer_Tick;
                }
                _pollTimer.Start();
                _logger.LogInfo($"热键监听已启动，键码: 0x{_virtualKey:X2}");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"热键监听初始化失败: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 把录音热键注册到主窗口，使按键不再传给前台应用
        /// </summary>
        public bool RegisterFnAsRecordingHotkey()
        {
            // This succeeds even before the main window handle exists, because HotkeyManager
            // stores the request and registers it later.
            _isRegistered = HotkeyManager.Shared.RegisterHotKey(RecordingHotkeyId, KeyModifiers.None, (uint)_virtualKey);
            return _isRegistered;
        }

        /// <summary>
        /// 重新读取热键配置，新热键立即生效
        /// </summary>
        public void RefreshHotkeyConfig()
        {
            // If the key is unchanged there is nothing to do. An Initialize call with the default
            // right Ctrl configuration therefore keeps the current state.
            int virtualKey = GetVirtualKey(ConfigManager.ConfigManager.Shared.GetRecordingHotkeyType());
            if (virtualKey == _virtualKey)
            {
                return;
            }
            _virtualKey = virtualKey;
            // Reset so that a key held at switch time produces no release event for the old key.
            // The new key is measured from "up" on the next tick.
            _isKeyDown = false;
            if (_isRegistered)
            {
                // HotkeyManager replaces the entry with the same id, so the old key leaves the
                // system registration.
                RegisterFnAsRecordingHotkey();
            }
            _logger.LogInfo($"录音热键已更新，键码: 0x{_virtualKey:X2}");
        }

        /// <summary>
        /// 停止监听
        /// </summary>
        public void Stop()
        {
            _pollTimer?.Stop();
            _isKeyDown = false;
            _logger.LogInfo("热键监听已停止");
        }

        /// <summary>
        /// 释放资源并注销热键
        /// </summary>
        public void Dispose()
        {
            // Stop runs first so that no tick fires on a disposed timer.
            Stop();
            _pollTimer?.Dispose();
            _pollTimer = null;
            if (_isRegistered)
            {
                HotkeyManager.Shared.UnregisterHotKey(RecordingHotkeyId);
                _isRegistered = false;
            }
        }

        #endregion

        #region Private Methods

        private void PollTimer_Tick(object sender, EventArgs e)
        {
            bool isDown;
            try
            {
                // The high bit of the returned short is set while the key is physically down. The
                // low bit is ignored.
                isDown = (GetAsyncKeyState(_virtualKey) & 0x8000) != 0;
            }
            catch (Exception ex)
            {
                _logger.LogError($"读取按键状态失败: {ex.Message}");
                return;
            }

            // Example: a key held across five ticks gives one down event. One up event follows on
            // the first tick that reads it as released.
            if (isDown == _isKeyDown)
            {
                return;
            }
            _isKeyDown = isDown;
            if (isDown)
            {
                OnFnKeyDown?.Invoke();
            }
            else
            {
                OnFnKeyUp?.Invoke();
            }
        }

        /// <summary>
        /// 热键类型对应的虚拟键码，Fn 键由 Apps 键代替
        /// </summary>
        private static int GetVirtualKey(ConfigManager.ConfigManager.HotkeyType hotkeyType)
        {
            switch (hotkeyType)
            {
                case ConfigManager.ConfigManager.HotkeyType.Fn: return VK_APPS;
                case ConfigManager.ConfigManager.HotkeyType.LeftCtrl: return VK_LCONTROL;
                case ConfigManager.ConfigManager.HotkeyType.CapsLock: return VK_CAPITAL;
                case ConfigManager.ConfigManager.HotkeyType.LeftAlt: return VK_LMENU;
                case ConfigManager.ConfigManager.HotkeyType.RightAlt: return VK_RMENU;
                // Any type not listed falls back to right Ctrl.
                default: return VK_RCONTROL;
            }
        }

        #endregion
    }
}
