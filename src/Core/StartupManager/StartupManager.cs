/*
 * Turns launch at sign-in on or off by writing or deleting a value named Wisper under the current
 * user's Run registry key, and reports whether that value exists.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using wisper.Utils.Logger;

namespace wisper.Core.StartupManager
{
    /// <summary>
    /// 开机自启动管理（当前用户的 Run 注册表项）
    /// </summary>
    public static class StartupManager
    {
        private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string AppName = "Wisper";
        private static readonly ILogger _logger = LoggerFactory.GetLogger("StartupManager");

        /// <summary>
        /// 启用或禁用开机自启动
        /// </summary>
        /// <param name="enable">是否启用</param>
        /// <returns>是否设置成功</returns>
        public static bool SetStartup(bool enable)
        {
            try
            {
                // CreateSubKey opens the key, or creates it if it is missing, so enabling works
                // even where no Run key exists yet.
                using (var key = Registry.CurrentUser.CreateSubKey(RunKeyPath))
                {
                    if (enable)
                    {
                        // The path is quoted so that a path containing spaces is read as one
                        // command.
                        key.SetValue(AppName, $"\"{Application.ExecutablePath}\"");
                    }
                    else
                    {
                        // With false as the second argument, deleting a value that is not there
                        // does nothing instead of throwing.
                        key.DeleteValue(AppName, false);
                    }
                }
                _logger.LogInfo($"开机自启动已{(enable ? "启用" : "禁用")}");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置开机自启动失败: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 是否已启用开机自启动
        /// </summary>
        public static bool IsStartupEnabled()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RunKeyPath))
                {
                    // Only the value's presence counts, so a value pointing to another path still
                    // reads as enabled. A missing Run key reads as disabled.
                    return key?.GetValue(AppName) != null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"读取开机自启动设置失败: {ex.Message}");
                return false;
            }
        }
    }
}
