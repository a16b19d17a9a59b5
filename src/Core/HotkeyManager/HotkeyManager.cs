/*
 * Registers system-wide hotkeys against the main window and remembers each one by id so it can be
 * registered again. Requests are stored in _hotkeys under _lock. If the window handle is not known
 * yet, they wait there, and SetWindowHandle registers every stored hotkey once a handle arrives.
 * ProcessMessage receives the window's messages and only logs WM_HOTKEY for known ids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using wisper.Utils.Logger;

namespace wisper.Core.HotkeyManager
{
    /// <summary>
    /// 系统热键管理：在主窗口上注册热键（RegisterHotKey），并处理 WM_HOTKEY 消息
    /// 窗口句柄尚未创建时，注册请求先保存，拿到句柄后再注册
    /// </summary>
    public class HotkeyManager
    {
        #region Singleton

        private static readonly Lazy<HotkeyManager> _instance = new Lazy<HotkeyManager>(() => new HotkeyManager());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static HotkeyManager Shared => _instance.Value;

        private HotkeyManager()
        {
            _logger = LoggerFactory.GetLogger("HotkeyManager");
        }

        #endregion

        #region Native

        /// <summary>
        /// The message the system posts when a registered hotkey is pressed. Its wParam is the
        /// hotkey id.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        #endregion

        #region Fields

        private readonly ILogger _logger;
        private readonly object _lock = new object();
        /// <summary>
        /// Requested hotkeys by id. An entry stays here even if its native registration failed.
        /// </summary>
        private readonly Dictionary<int, (KeyModifiers modifiers, uint vk)> _hotkeys = new Dictionary<int, (KeyModifiers, uint)>();
        private IntPtr _windowHandle = IntPtr.Zero;

        #endregion

        #region Public Methods

        /// <summary>
        /// 设置接收热键消息的窗口句柄，句柄变化时把已登记的热键注册到新窗口
        /// </summary>
        public void SetWindowHandle(IntPtr handle)
        {
            lock (_lock)
            {
                // The same handle again does nothing, so repeated calls do not register twice.
                if (handle == _windowHandle)
                {
                    return;
                }
                _windowHandle = handle;
                foreach (var hotkey in _hotkeys)
                {
                    // Each stored hotkey is registered against the new handle. The results are
                    // only logged inside Register, not returned.
                    Register(hotkey.Key, hotkey.Value.modifiers, hotkey.Value.vk);
                }
            }
        }

        /// <summary>
        /// 登记并注册热键
        /// </summary>
        /// <param name="id">热键ID</param>
        /// <param name="modifiers">修饰键</param>
        /// <param name="vk">虚拟键码</param>
        /// <returns>是否成功（窗口句柄未创建时登记即算成功）</returns>
        public bool RegisterHotKey(int id, KeyModifiers modifiers, uint vk)
        {
            lock (_lock)
            {
                // Removing the previous entry first lets the same id be registered again with a
                // new key. The lock is re-entrant, so this nested call is allowed.
                UnregisterHotKey(id);
                _hotkeys[id] = (modifiers, vk);
                // A zero handle means the window is not created yet. The entry waits for
                // SetWindowHandle, and the call reports success.
                if (_windowHandle == IntPtr.Zero)
                {
                    _logger.LogInfo($"窗口句柄尚未创建，热键 {id} 已登记，稍后注册");
                    return true;
                }
                return Register(id, modifiers, vk);
            }
        }

        /// <summary>
        /// 注销热键
        /// </summary>
        public void UnregisterHotKey(int id)
        {
            lock (_lock)
            {
                // The native call is made only for ids this class holds, and only once a handle
                // exists.
                if (_hotkeys.Remove(id) && _windowHandle != IntPtr.Zero)
                {
                    // The two-argument call resolves to the native user32 function, not to this
                    // method.
                    UnregisterHotKey(_windowHandle, id);
                    _logger.LogInfo($"热键已注销: {id}");
                }
            }
        }

        /// <summary>
        /// 处理窗口消息：记录属于已登记热键的 WM_HOTKEY
        /// </summary>
        public void ProcessMessage(ref Message m)
        {
            if (m.Msg != WM_HOTKEY)
            {
                return;
            }
            // The hotkey id comes from wParam. Ids not in _hotkeys are ignored.
            int id = m.WParam.ToInt32();
            lock (_lock)
            {
                if (_hotkeys.ContainsKey(id))
                {
                    _logger.LogDebug($"收到热键消息: {id}");
                }
            }
        }

        #endregion

        #region Private Methods

        private bool Register(int id, KeyModifiers modifiers, uint vk)
        {
            try
            {
                // The four-argument call resolves to the native function. A false return is logged
                // and passed back to the caller.
                bool result = RegisterHotKey(_windowHandle, id, (uint)modifiers, vk);
                _logger.LogInfo($"注册热键 {id} (修饰键: {modifiers}, 键码: 0x{vk:X2}): {(result ? "成功" : "失败")}");
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError($"注册热键失败: {ex.Message}");
                return false;
            }
        }

        #endregion
    }
}
