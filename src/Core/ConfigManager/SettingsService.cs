/*
 * Keeps one SettingsModel that the whole program edits, and writes back only the properties that
 * changed. The constructor loads the model from ConfigManager and then starts collecting the name
 * of every property that raises PropertyChanged. SaveSettings maps those names to ConfigManager
 * setters. Every save, reset or import ends in ReloadSettings, which reloads the model in place
 * and forgets the collected names. Reset removes a fixed list of keys so that defaults apply on
 * reload, and export, import and backup pass straight to ConfigManager's file routines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using wisper.Models.ConfigModels;
using wisper.Utils.Logger;

namespace wisper.Core.ConfigManager
{
    /// <summary>
    /// 设置服务：持有当前设置，保存、重置、导入导出与备份都经由 ConfigManager
    /// </summary>
    public class SettingsService
    {
        #region Singleton

        private static readonly Lazy<SettingsService> _instance = new Lazy<SettingsService>(() => new SettingsService());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static SettingsService Shared => _instance.Value;

        private SettingsService()
        {
            _logger = LoggerFactory.GetLogger("SettingsService");
            _configManager = ConfigManager.Shared;
            // The model is created once and never replaced, and reloads update it in place.
            // References to it held elsewhere therefore stay valid.
            CurrentSettings = new SettingsModel();
            // Loaded before the handler is attached, so the initial values are not counted as
            // changes.
            CurrentSettings.LoadFromConfig();
            // Collected in a set, so a property changed many times is written only once.
            CurrentSettings.PropertyChanged += (sender, e) => _changedProperties.Add(e.PropertyName);
        }

        #endregion

        #region Fields

        private readonly ILogger _logger;
        private readonly ConfigManager _configManager;

        /// <summary>
        /// 自上次加载或保存以来经由 CurrentSettings 改动的属性
        /// </summary>
        private readonly HashSet<string> _changedProperties = new HashSet<string>();

        /// <summary>
        /// 各设置属性写入 ConfigManager 的方式（RecordingHotkeyType 经由 GlobalHotkey 保存）
        /// </summary>
        private static readonly Dictionary<string, Action<ConfigManager, SettingsModel>> _propertySavers = new Dictionary<string, Action<ConfigManager, SettingsModel>>
        {
            { nameof(SettingsModel.DeviceId), (config, settings) => config.SetDeviceId(settings.DeviceId) },
            { nameof(SettingsModel.LaunchAtLogin), (config, settings) => config.SetLaunchAtLogin(settings.LaunchAtLogin) },
            { nameof(SettingsModel.UserId), (config, settings) => config.SetUserId(settings.UserId) },
            { nameof(SettingsModel.UserName), (config, settings) => config.SetUserName(settings.UserName) },
            { nameof(SettingsModel.GlobalHotkey), (config, settings) => config.SetShotKeyStart(settings.GlobalHotkey) },
            { nameof(SettingsModel.FloatingWindowPosition), (config, settings) => config.SetFloatingWindowPosition(settings.FloatingWindowPosition) },
            { nameof(SettingsModel.EnableSoundEffects), (config, settings) => config.SetEnableSoundEffects(settings.EnableSoundEffects) },
            { nameof(SettingsModel.MaxRecordingDuration), (config, settings) => config.SetMaxRecordingDuration(settings.MaxRecordingDuration) },
            { nameof(SettingsModel.OutputLanguage), (config, settings) => config.SetOutputLanguage(settings.OutputLanguage) },
            { nameof(SettingsModel.RecognitionLanguageCode), (config, settings) => config.SetRecognitionLanguageCode(settings.RecognitionLanguageCode) },
            { nameof(SettingsModel.EnableDebugPopup), (config, settings) => config.SetEnableDebugPopup(settings.EnableDebugPopup) },
            { nameof(SettingsModel.CurrentQasrType), (config, settings) => config.SetCurrentQasrType(settings.CurrentQasrType) },
            { nameof(SettingsModel.EnableOverOver), (config, settings) => config.SetEnableOverOver(settings.EnableOverOver) },
            { nameof(SettingsModel.OverOverKeyType), (config, settings) => config.SetOverOverKeyType(settings.OverOverKeyType) }
        };

        /// <summary>
        /// 重置时清除的设置项（用户与设备信息不在其中）
        /// </summary>
        private static readonly string[] _resettableKeys =
        {
            ConfigManager.SettingsKeys.LaunchAtLogin,
            ConfigManager.SettingsKeys.ShotkeyStart,
            ConfigManager.SettingsKeys.FloatingWindowPosition,
            ConfigManager.SettingsKeys.EnableSoundEffects,
            ConfigManager.SettingsKeys.MaxRecordingDuration,
            ConfigManager.SettingsKeys.OutputLanguage,
            ConfigManager.SettingsKeys.Language.RECOGNITION_LANGUAGE_CODE,
            ConfigManager.SettingsKeys.DebugPopupAlertAfterTextInput,
            ConfigManager.SettingsKeys.CurrentQASRType,
            ConfigManager.SettingsKeys.OverOver.ENABLE_OVER_OVER,
            ConfigManager.SettingsKeys.OverOver.OVER_OVER_KEY_TYPE
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// 当前设置（整个程序共用同一个实例）
        /// </summary>
        public SettingsModel CurrentSettings { get; }

        /// <summary>
        /// 保存当前设置：只写入自上次加载或保存以来改动的设置，其余设置项保持 ConfigManager 中的现值，然后重新加载
        /// </summary>
        public bool SaveSettings()
        {
            // If a setter throws, the setters before it have already written and no reload
            // happens. The changed names are kept, so the next save writes all of them again.
            try
            {
                foreach (var name in _changedProperties)
                {
                    // Names with no entry in _propertySavers are skipped, so such a property is
                    // never persisted by this method.
                    if (_propertySavers.TryGetValue(name, out var save))
                    {
                        save(_configManager, CurrentSettings);
                    }
                }
                // The reload reads back what ConfigManager now holds and empties the change
                // record.
                ReloadSettings();
                _logger.LogInfo("设置已保存");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"保存设置失败: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 获取支持的识别语言
        /// </summary>
        public List<LanguageOption> GetSupportedLanguages()
        {
            return LanguageConfigManager.GetAllLanguages();
        }

        /// <summary>
        /// 重置为默认设置：清除各设置项后重新加载，未保存的项取 ConfigManager 的默认值
        /// </summary>
        public bool ResetToDefaults()
        {
            try
            {
                // If a removal throws, the keys removed before it stay removed and the model is
                // not reloaded.
                foreach (var key in _resettableKeys)
                {
                    _configManager.RemoveValue(key);
                }
                // Removed keys read back as ConfigManager's defaults. Any unsaved edits in the
                // model are discarded along with the change record.
                ReloadSettings();
                _logger.LogInfo("设置已重置为默认值");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"重置设置失败: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 导出设置到文件
        /// </summary>
        /// <param name="filePath">导出文件路径</param>
        public bool ExportSettings(string filePath)
        {
            // Export and the timestamped backup use the same ConfigManager routine, and only the
            // target path differs.
            return _configManager.BackupSettings(filePath);
        }

        /// <summary>
        /// 从文件导入设置，成功后当前设置重新加载
        /// </summary>
        /// <param name="filePath">导入文件路径</param>
        public bool ImportSettings(string filePath)
        {
            // On failure the model and its change record are left unchanged.
            if (!_configManager.RestoreSettings(filePath))
            {
                return false;
            }
            // The imported values replace the model's, and this also drops any unsaved edits.
            ReloadSettings();
            return true;
        }

        /// <summary>
        /// 备份设置到 app.json 旁的带时间戳文件
        /// </summary>
        /// <returns>备份文件路径，失败时为空字符串</returns>
        public string BackupSettings()
        {
            // The timestamp is to the second, so two backups made within the same second get the
            // same path.
            var backupPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Storage", "Config", $"app_backup_{DateTime.Now:yyyyMMdd_HHmmss}.json");
            return _configManager.BackupSettings(backupPath) ? backupPath : string.Empty;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 从 ConfigManager 重新加载当前设置，并清空改动记录
        /// </summary>
        private void ReloadSettings()
        {
            // Clearing comes after the load, so any change notifications raised while loading are
            // not treated as edits to save.
            CurrentSettings.LoadFromConfig();
            _changedProperties.Clear();
        }

        #endregion
    }
}
