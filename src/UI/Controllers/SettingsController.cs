/*
 * Connects the settings UI to the shared SettingsService. Each getter reads one field of a cached
 * SettingsModel. Each setter may first validate its input, then writes the field on that model,
 * calls SaveSettings and returns its result. Every method that calls the service catches
 * exceptions, logs only the message and returns false or an empty string, so callers get a result
 * instead of a throw. Reset and import first ask the user in a modal message box, and import and
 * backup also report their outcome in one, so these methods block until the user answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using wisper.Core.ConfigManager;
using wisper.Utils.Logger;

namespace wisper.UI.Controllers
{
    /// <summary>
    /// 设置界面控制器
    /// </summary>
    public class SettingsController
    {
        #region 私有字段
        
        /// <summary>
        /// Taken from the static Shared instance, so every controller works through one service
        /// object.
        /// </summary>
        private readonly SettingsService _settingsService;
        private readonly ILogger _logger;
        /// <summary>
        /// Cached model that all getters read and all setters write. It is replaced only after a
        /// successful import.
        /// </summary>
        private SettingsModel _settings;
        
        #endregion
        
        #region 构造函数
        
        /// <summary>
        /// Takes the logger with the category name used in every message below, and reads the
        /// current settings once, here.
        /// </summary>
        public SettingsController()
        {
            _settingsService = SettingsService.Shared;
            _logger = LoggerFactory.GetLogger("SettingsController");
            // Setters change this object and then ask the service to save, so the model must exist
            // before any getter or setter runs.
            _settings = _settingsService.CurrentSettings;
        }
        
        #endregion
        
        #region 语音识别设置
        
        /// <summary>
        /// 获取当前识别语言
        /// </summary>
        public string GetRecognitionLanguage()
        {
            return _settings.RecognitionLanguageCode;
        }
        
        /// <summary>
        /// 设置识别语言
        /// </summary>
        /// <param name="language">语言代码</param>
        /// <returns>是否设置成功</returns>
        public bool SetRecognitionLanguage(string language)
        {
            try
            {
                // The code is written as given, with no check, so any string, including null or
                // empty, reaches the model and SaveSettings.
                _settings.RecognitionLanguageCode = language;
                return _settingsService.SaveSettings();
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置识别语言失败: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// 获取支持的语言列表
        /// </summary>
        public List<LanguageOption> GetSupportedLanguages()
        {
            return _settingsService.GetSupportedLanguages();
        }
        
        /// <summary>
        /// 获取最大录音时长
        /// </summary>
        public int GetMaxRecordingDuration()
        {
            return _settings.MaxRecordingDuration;
        }
        
        /// <summary>
        /// 设置最大录音时长
        /// </summary>
        /// <param name="duration">时长（秒）</param>
        /// <returns>是否设置成功</returns>
        public bool SetMaxRecordingDuration(int duration)
        {
            // Accepts 1 to 300 inclusive. For example, 300 is stored, 0 and 301 are rejected, and
            // a negative value fails the first test. A rejected value leaves the model untouched
            // and skips saving.
            if (duration <= 0 || duration > 300) // 最大5分钟
            {
                _logger.LogWarning($"无效的录音时长: {duration}");
                return false;
            }
            
            try
            {
                // The new value goes into the model before SaveSettings runs, so if saving returns
                // false or throws, the cached model still holds the new value.
                _settings.MaxRecordingDuration = duration;
                return _settingsService.SaveSettings();
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置录音时长失败: {ex.Message}");
                return false;
            }
        }
        
        #endregion
        
        #region 音频设置
        
        /// <summary>
        /// 获取音效是否启用
        /// </summary>
        public bool GetSoundEffectsEnabled()
        {
            return _settings.EnableSoundEffects;
        }
        
        /// <summary>
        /// 设置音效是否启用
        /// </summary>
        /// <param name="enabled">是否启用</param>
        /// <returns>是否设置成功</returns>
        public bool SetSoundEffectsEnabled(bool enabled)
        {
            try
            {
                // If SaveSettings returns false or throws, the flag stays set on the cached model.
                _settings.EnableSoundEffects = enabled;
                return _settingsService.SaveSettings();
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置音效状态失败: {ex.Message}");
                return false;
            }
        }
        
        #endregion
        
        #region 快捷键设置
        
        /// <summary>
        /// 获取录音热键类型
        /// </summary>
        public HotkeyType GetRecordingHotkeyType()
        {
            return _settings.RecordingHotkeyType;
        }
        
        /// <summary>
        /// 设置录音热键类型
        /// </summary>
        /// <param name="hotkeyType">热键类型</param>
        /// <returns>是否设置成功</returns>
        public bool SetRecordingHotkeyType(HotkeyType hotkeyType)
        {
            try
            {
                // The enum and the GlobalHotkey string are both written before the single
                // SaveSettings call, so one save carries both values.
                _settings.RecordingHotkeyType = hotkeyType;
                
                // 同时更新 GlobalHotkey 字段以保持兼容性
                _settings.GlobalHotkey = _settings.GetHotkeyString(hotkeyType);
                
                // The success message is logged only when the save reports true. A false result is
                // returned without any log entry.
                var result = _settingsService.SaveSettings();
                if (result)
                {
                    _logger.LogInfo($"录音热键已设置为: {_settings.GetHotkeyString(hotkeyType)}");
                }
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置录音热键失败: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// 获取全局热键
        /// </summary>
        public string GetGlobalHotkey()
        {
            return _settings.GlobalHotkey;
        }
        
        /// <summary>
        /// 设置全局热键
        /// </summary>
        /// <param name="hotkey">热键字符串</param>
        /// <returns>是否设置成功</returns>
        public bool SetGlobalHotkey(string hotkey)
        {
            // Rejection happens before the try block, so an invalid string is only logged as a
            // warning and never touches the model.
            if (!ValidateHotkeyString(hotkey))
            {
                _logger.LogWarning($"无效的热键格式: {hotkey}");
                return false;
            }
            
            try
            {
                _settings.GlobalHotkey = hotkey;
                return _settingsService.SaveSettings();
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置全局热键失败: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// 验证热键格式
        /// </summary>
        private bool ValidateHotkeyString(string hotkey)
        {
            // Exact, case-sensitive match using default string equality. For example, "rightctrl"
            // and null both return false. This list must stay in step with GetAvailableHotkeys.
            return new[] { "Fn", "RightCtrl" }.Contains(hotkey);
        }
        
        /// <summary>
        /// 获取可用的热键选项
        /// </summary>
        public List<string> GetAvailableHotkeys()
        {
            // A new list is built on each call, so callers may change it freely. It holds the same
            // two values that ValidateHotkeyString accepts.
            return new List<string>
            {
                "Fn",
                "RightCtrl"
            };
        }
        
        #endregion
        
        #region 启动设置
        
        /// <summary>
        /// 获取开机启动设置
        /// </summary>
        public bool GetLaunchAtLogin()
        {
            return _settings.LaunchAtLogin;
        }
        
        /// <summary>
        /// 设置开机启动
        /// </summary>
        /// <param name="enabled">是否启用</param>
        /// <returns>是否设置成功</returns>
        public bool SetLaunchAtLogin(bool enabled)
        {
            try
            {
                _settings.LaunchAtLogin = enabled;
                return _settingsService.SaveSettings();
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置开机启动失败: {ex.Message}");
                return false;
            }
        }
        
        #endregion
        
        #region 设置管理
        
        /// <summary>
        /// 重置所有设置为默认值
        /// </summary>
        public bool ResetAllSettings()
        {
            try
            {
                // The dialog is modal and blocks until the user chooses. Any answer other than Yes
                // returns false and leaves the settings unchanged.
                var result = MessageBox.Show(
                    "确定要重置所有设置为默认值吗？此操作不可撤销。",
                    "确认重置",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                    
                if (result == DialogResult.Yes)
                {
                    // The result of ResetToDefaults is returned as is. The cached model is not
                    // re-read here.
                    return _settingsService.ResetToDefaults();
                }
                
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError($"重置设置失败: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// 导出设置
        /// </summary>
        /// <param name="filePath">导出文件路径</param>
        /// <returns>是否导出成功</returns>
        public bool ExportSettings(string filePath)
        {
            try
            {
                // Passes the path straight to the service with no confirmation. Only an exception
                // from the service is turned into false and logged.
                return _settingsService.ExportSettings(filePath);
            }
            catch (Exception ex)
            {
                _logger.LogError($"导出设置失败: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// 导入设置
        /// </summary>
        /// <param name="filePath">导入文件路径</param>
        /// <returns>是否导入成功</returns>
        public bool ImportSettings(string filePath)
        {
            try
            {
                var result = MessageBox.Show(
                    "导入设置将覆盖当前所有设置，确定要继续吗？",
                    "确认导入",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
                    
                if (result == DialogResult.Yes)
                {
                    // The service is called only after the user confirms. A false result returns
                    // false with no message box.
                    var success = _settingsService.ImportSettings(filePath);
                    if (success)
                    {
                        // 重新获取设置
                        _settings = _settingsService.CurrentSettings;
                        // The success box appears after the cached model has been refreshed, and
                        // the method returns only once the user closes it.
                        MessageBox.Show("设置导入成功！", "导入完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    return success;
                }
                
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError($"导入设置失败: {ex.Message}");
                // Unlike the setters, an import failure is also shown to the user, with the
                // exception message.
                MessageBox.Show($"导入设置失败: {ex.Message}", "导入错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        
        /// <summary>
        /// 备份当前设置
        /// </summary>
        /// <returns>备份文件路径</returns>
        public string BackupSettings()
        {
            try
            {
                // A non-empty path is treated as success and shown to the user. A null or empty
                // result is returned unchanged with no message.
                var backupPath = _settingsService.BackupSettings();
                if (!string.IsNullOrEmpty(backupPath))
                {
                    MessageBox.Show($"设置备份成功！\n备份文件: {backupPath}", "备份完成", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return backupPath;
            }
            catch (Exception ex)
            {
                _logger.LogError($"备份设置失败: {ex.Message}");
                MessageBox.Show($"备份设置失败: {ex.Message}", "备份错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // An exception turns into an empty string, so callers should test the result with
                // string.IsNullOrEmpty rather than for null.
                return string.Empty;
            }
        }
        
        #endregion
        
        #region 事件
        
        /// <summary>
        /// 设置变更事件
        /// </summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;
        
        /// <summary>
        /// 触发设置变更事件
        /// </summary>
        protected virtual void OnSettingChanged(string settingName, object oldValue, object newValue)
        {
            // The null-conditional call means that with no subscribers nothing is raised and no
            // event arguments are created.
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(settingName, oldValue, newValue));
        }
        
        #endregion
    }
    
    /// <summary>
    /// 设置变更事件参数
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 设置名称
        /// </summary>
        public string SettingName { get; }
        
        /// <summary>
        /// 旧值
        /// </summary>
        public object OldValue { get; }
        
        /// <summary>
        /// 新值
        /// </summary>
        public object NewValue { get; }
        
        /// <summary>
        /// Values are stored as object, so value types such as int or bool arrive boxed. Every
        /// property is get-only and set only here.
        /// </summary>
        public SettingChangedEventArgs(string settingName, object oldValue, object newValue)
        {
            SettingName = settingName;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
