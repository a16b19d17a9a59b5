/*
 * Keeps application settings as a string-keyed dictionary of objects, owned by a single lazily
 * created instance and persisted as indented UTF-8 JSON in Storage/Config/app.json under the
 * application base directory. The constructor loads the file once. After that, SetValue, Clear,
 * ImportSettings, and RemoveValue (when the key existed) each rewrite the whole file while holding
 * the shared lock. Reads go through GetValue, which converts the stored value to the requested
 * type or falls back to a default. The typed getters and setters are thin wrappers that pair a
 * SettingsKeys key with a default, so each key's default lives in its getter rather than in the
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using wisper.Utils.Logger;

namespace wisper.Core.ConfigManager
{
    /// <summary>
    /// 配置管理类
    /// 负责应用程序配置的读取、保存和管理
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// Lazy defers construction until the first read of Shared. In its default thread-safe mode
        /// it runs the constructor only once, even under concurrent first access. If the
        /// constructor throws, that exception is cached and rethrown on every later access.
        /// </summary>
        private static readonly Lazy<ConfigManager> _instance = new Lazy<ConfigManager>(() => new ConfigManager());
        /// <summary>
        /// Guards _settings. SaveSettings takes no lock of its own and relies on its callers
        /// already holding this one.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Fixed at construction. Only the backup and restore methods touch other files, and their
        /// paths come from the caller.
        /// </summary>
        private readonly string _configPath;
        private readonly ILogger _logger;

        /// <summary>
        /// LoadSettings replaces this wholesale; afterwards it is mutated in place. A value keeps
        /// the runtime type it was stored with until the next load. After a load it carries
        /// whatever type JSON deserialization produced, for example a whole number comes back as
        /// long.
        /// </summary>
        private Dictionary<string, object> _settings;

        /// <summary>
        /// 单例实例
        /// </summary>
        public static ConfigManager Shared
        {
            // The first access runs the constructor, so directory creation and the file load
            // happen on whichever thread reads Shared first.
            get { return _instance.Value; }
        }
        
        /// <summary>
        /// Private so that Shared is the only way to obtain an instance. The directory must exist
        /// before any save. The load runs last because LoadSettings logs through _logger.
        /// </summary>
        private ConfigManager()
        {
            // Resolves to <base directory>/Storage/Config/app.json, so the file location follows
            // the executable's folder rather than the working directory.
            _configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Storage", "Config", "app.json");
            _logger = LoggerFactory.GetLogger("ConfigManager");
            // Assigned before LoadSettings so the dictionary is never null, although LoadSettings
            // replaces it on every path.
            _settings = new Dictionary<string, object>();
            
            // 确保目录存在
            Directory.CreateDirectory(Path.GetDirectoryName(_configPath));
            
            // 加载配置
            LoadSettings();
        }
        /// <summary>
        /// 获取值
        /// </summary>
        /// <typeparam name="T">返回值类型</typeparam>
        /// <param name="key">配置键</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns>配置值</returns>
        public T GetValue<T>(string key, T defaultValue = default(T))
        {
            // The lookup and the conversion both run under the lock, so a concurrent SetValue or
            // Clear cannot change the entry mid-read.
            lock (_lock)
            {
                // A null key makes TryGetValue throw ArgumentNullException here, outside the try
                // block, so the caller gets the exception instead of the default.
                if (_settings.TryGetValue(key, out object value))
                {
                    try
                    {
                        // Fast path for a value that still has its original runtime type, such as
                        // a boxed int stored by SetInt during this session.
                        if (value is T)
                        {
                            return (T)value;
                        }
                        else
                        {
                            // Handles values whose type changed through the JSON round trip: after
                            // a restart a stored 50 comes back as long, and ChangeType(50L,
                            // typeof(int)) yields 50. A stored null also lands here. For a
                            // reference type such as string, ChangeType returns null, so GetString
                            // returns null rather than its default. For a value type it throws.
                            return (T)Convert.ChangeType(value, typeof(T));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed conversion is logged and replaced by defaultValue. Examples are
                        // the string "abc" read as int (FormatException) and a nested JSON object,
                        // which is not IConvertible. The entry itself stays in the dictionary
                        // unchanged.
                        _logger.LogError($"配置值类型转换失败: {key} - {ex.Message}");
                        return defaultValue;
                    }
                }
                // An absent key is not logged. When the caller omits defaultValue, the result is
                // default(T): null for string, 0 for int.
                return defaultValue;
            }
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="key">配置键</param>
        /// <param name="value">配置值</param>
        public void SetValue(string key, object value)
        {
            lock (_lock)
            {
                // Overwrites any existing entry regardless of its previous type and stores the
                // object reference as given.
                _settings[key] = value;
                // Saves the whole dictionary on every call, even when the value did not change, so
                // a run of setters rewrites the file once per setter. A failed write is only
                // logged, and the in-memory change remains.
                SaveSettings();
            }
        }

        /// <summary>
        /// 删除配置项
        /// </summary>
        /// <param name="key">配置键</param>
        public void RemoveValue(string key)
        {
            lock (_lock)
            {
                // Remove returns false for an absent key, so removing a missing key causes no file
                // write.
                if (_settings.Remove(key))
                {
                    SaveSettings();
                }
            }
        }

        /// <summary>
        /// 检查是否存在指定键
        /// </summary>
        /// <param name="key">配置键</param>
        /// <returns>是否存在</returns>
        public bool ContainsKey(string key)
        {
            lock (_lock)
            {
                // Also true when the stored value is null.
                return _settings.ContainsKey(key);
            }
        }

        /// <summary>
        /// 清空所有配置
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                _settings.Clear();
                // Persists an empty JSON object, so earlier contents survive only in a backup made
                // beforehand with BackupSettings.
                SaveSettings();
            }
        }

        /// <summary>
        /// 加载配置文件
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                // A missing file is the normal first-run case. It yields an empty dictionary and
                // is logged as info, not as an error.
                if (File.Exists(_configPath))
                {
                    string jsonContent = File.ReadAllText(_configPath, System.Text.Encoding.UTF8);
                    // The ?? guard covers content that deserializes to null, such as the JSON
                    // literal null. Malformed JSON throws instead and is handled by the catch.
                    _settings = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonContent) 
                               ?? new Dictionary<string, object>();
                    
                    _logger.LogInfo($"配置加载成功，共 {_settings.Count} 项配置");
                }
                else
                {
                    _settings = new Dictionary<string, object>();
                    _logger.LogInfo("配置文件不存在，使用默认配置");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"配置加载失败: {ex.Message}");
                // On any read or parse failure the settings start empty, and the file is left
                // untouched. The next save then writes only what is in memory, replacing the
                // unreadable contents.
                _settings = new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                // Serializes the complete dictionary each time; there is no partial update.
                string jsonContent = JsonConvert.SerializeObject(_settings, Formatting.Indented);
                // WriteAllText truncates and rewrites the file in place.
                File.WriteAllText(_configPath, jsonContent, System.Text.Encoding.UTF8);
                _logger.LogDebug("配置保存成功");
            }
            catch (Exception ex)
            {
                // Swallowed so that setters never throw on I/O errors. Callers cannot tell whether
                // a value reached disk.
                _logger.LogError($"配置保存失败: {ex.Message}");
            }
        }



        /// <summary>
        /// 获取JWT Token
        /// </summary>
        /// <returns>JWT Token</returns>
        public string GetJWTToken()
        {
            // Returns null, not an empty string, when no token is stored, because GetValue's
            // default for string is null.
            return GetValue<string>("/user/jwt");
        }

        /// <summary>
        /// 设置JWT Token
        /// </summary>
        /// <param name="token">JWT Token</param>
        public void SetJWTToken(string token)
        {
            // Null and empty both remove the key rather than storing an empty string, so
            // GetJWTToken afterwards returns null.
            if (string.IsNullOrEmpty(token))
            {
                RemoveValue("/user/jwt");
            }
            else
            {
                SetValue("/user/jwt", token);
            }
        }



        /// <summary>
        /// 清空用户设置
        /// </summary>
        public void ClearUserSettings()
        {
            // Each RemoveValue takes the lock and saves separately, so up to four file writes
            // happen, and another thread may see a partly cleared set between them.
            // /user/last_login_time is not among the keys removed.
            RemoveValue("/user/jwt");
            RemoveValue("/user/id");
            RemoveValue("/user/name");
            RemoveValue("/user/phone");
            _logger.LogInfo("用户配置已清除");
        }

        /// <summary>
        /// 获取字符串值（便捷方法）
        /// </summary>
        public string GetString(string key, string defaultValue = "")
        {
            return GetValue<string>(key, defaultValue);
        }

        /// <summary>
        /// 获取整数值（便捷方法）
        /// </summary>
        public int GetInt(string key, int defaultValue = 0)
        {
            // The same default covers both an absent key and a stored value that cannot be
            // converted to int.
            return GetValue<int>(key, defaultValue);
        }

        /// <summary>
        /// 获取布尔值（便捷方法）
        /// </summary>
        public bool GetBool(string key, bool defaultValue = false)
        {
            return GetValue<bool>(key, defaultValue);
        }

        /// <summary>
        /// 获取浮点数值（便捷方法）
        /// </summary>
        public float GetFloat(string key, float defaultValue = 0.0f)
        {
            return GetValue<float>(key, defaultValue);
        }

        /// <summary>
        /// 获取双精度浮点数值（便捷方法）
        /// </summary>
        public double GetDouble(string key, double defaultValue = 0.0)
        {
            return GetValue<double>(key, defaultValue);
        }

        /// <summary>
        /// 设置字符串值（便捷方法）
        /// </summary>
        public void SetString(string key, string value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// 设置整数值（便捷方法）
        /// </summary>
        public void SetInt(string key, int value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// 设置布尔值（便捷方法）
        /// </summary>
        public void SetBool(string key, bool value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// 设置浮点数值（便捷方法）
        /// </summary>
        public void SetFloat(string key, float value)
        {
            SetValue(key, value);
        }

        /// <summary>
        /// 设置双精度浮点数值（便捷方法）
        /// </summary>
        public void SetDouble(string key, double value)
        {
            SetValue(key, value);
        }

        // 配置键常量
        public static class SettingsKeys
        {
            // 设备相关
            public const string DeviceId = "/wisper/device/id";
            public const string LaunchAtLogin = "/wisper/launch_at_login";
            
            // 用户认证相关
            public const string UserId = "/user/id";
            public const string UserName = "/user/name";
            public const string UserPhone = "/user/phone";
            public const string JWT = "/user/jwt";
            public const string LastLoginTime = "/user/last_login_time";
            
            // 快捷键相关
            public const string ShotkeyStart = "/wisper/hotkey/start";
            
            // 语音识别相关
            public const string CurrentQASRType = "/wisper/current_qasr_type";
            
            // 悬浮窗相关
            public const string FloatingWindowPosition = "/wisper/floating_window/position";
            public const string FloatingWindowStyle = "/wisper/floating_window/style";
            
            // 音频配置相关
            public const string AudioBitRate = "/audio/bit_rate";
            public const string AudioFileType = "/audio/file_type";
            public const string EnableSoundEffects = "/audio/enable_sound_effects";
            public const string MaxRecordingDuration = "/wisper/audio/max_recording_duration";
            public const string SelectedAudioInputId = "/wisper/audio/selected_input_device_id";
            
            // 键盘相关
            public const string SelectedKeyboardId = "/wisper/keyboard/selected_device_id";
            
            // 语言设置相关
            public const string OutputLanguage = "/wisper/output/language";

            // 调试相关
            public const string DebugPopupAlertAfterTextInput = "/debug/popup-after-textinput";

            /// <summary>
            /// 设备配置相关
            /// </summary>
            public static class Device
            {
                /// <summary>
                /// The nested classes repeat many of the flat constants with identical strings; for
                /// example Device.DEVICEID equals DeviceId. Both forms address the same dictionary
                /// entry, so editing one string without its twin would split a setting across two
                /// keys.
                /// </summary>
                public const string DEVICEID = "/wisper/device/id";
                public const string SELECTED_KEYBOARD_ID = "/wisper/keyboard/selected_device_id";
            }

            /// <summary>
            /// 系统配置相关
            /// </summary>
            public static class System
            {
                public const string LAUNCH_AT_LOGIN = "/wisper/launch_at_login";
            }

            /// <summary>
            /// 快捷键配置相关
            /// </summary>
            public static class Hotkey
            {
                public const string SHOTKEY_START = "/wisper/hotkey/start";
            }

            /// <summary>
            /// 悬浮窗配置相关
            /// </summary>
            public static class FloatingWindow
            {
                public const string POSITION = "/wisper/floating_window/position";
                public const string STYLE = "/wisper/floating_window/style";
            }

            /// <summary>
            /// 音频配置相关
            /// </summary>
            public static class Audio
            {
                public const string BITRATE = "/audio/bit_rate";
                public const string FILE_TYPE = "/audio/file_type";
                public const string ENABLE_SOUND_EFFECTS = "/audio/enable_sound_effects";
                public const string MAX_RECORDING_DURATION = "/wisper/audio/max_recording_duration";
                public const string SELECTED_AUDIO_INPUT_ID = "/wisper/audio/selected_input_device_id";
                public const string CURRENT_QASR_TYPE = "/wisper/current_qasr_type";
            }

            /// <summary>
            /// 语言配置相关
            /// </summary>
            public static class Language
            {
                public const string OUTPUT_LANGUAGE = "/wisper/output/language";
                /// <summary>
                /// Has no flat counterpart; GetRecognitionLanguageCode and SettingsModel both refer
                /// to this string.
                /// </summary>
                public const string RECOGNITION_LANGUAGE_CODE = "/wisper/recognition/language_code";
            }

            /// <summary>
            /// 回车连击配置相关
            /// </summary>
            public static class OverOver
            {
                /// <summary>
                /// These keys exist only in nested form. GetEnableOverOver, GetOverOverKeyType and
                /// their setters read and write them.
                /// </summary>
                public const string ENABLE_OVER_OVER = "/wisper/over_over/enable";
                public const string OVER_OVER_KEY_TYPE = "/wisper/over_over/key_type";
            }

            /// <summary>
            /// 用户认证配置相关
            /// </summary>
            public static class UserAuth
            {
                public const string USERID = "/user/id";
                public const string USERNAME = "/user/name";
                public const string USERPHONE = "/user/phone";
                public const string JWT = "/user/jwt";
            }

            /// <summary>
            /// 调试配置相关
            /// </summary>
            public static class Debug
            {
                public const string ENABLE_DEBUG_POPUP = "/debug/popup-after-textinput";
            }

            /// <summary>
            /// 腾讯云API配置相关
            /// </summary>
            public static class TencentCloud
            {
                /// <summary>
                /// Stored in the same JSON file as every other setting; their getters default to an
                /// empty string.
                /// </summary>
                public const string APP_ID = "/tencent_cloud/app_id";
                public const string SECRET_ID = "/tencent_cloud/secret_id";
                public const string SECRET_KEY = "/tencent_cloud/secret_key";
            }

            // 旧键名常量（向后兼容）
            [Obsolete("Use JWT instead")]
            public const string JwtToken = "jwt_token";
            
            /// <summary>
            /// The legacy constants use key strings different from their replacements, so code
            /// using them addresses separate entries. Obsolete only makes each use produce a
            /// compiler warning.
            /// </summary>
            [Obsolete("Use UserId instead")]
            public const string UserIdLegacy = "user_id";
            
            [Obsolete("Use UserPhone instead")]
            public const string PhoneNumber = "phone_number";
        }

        /// <summary>
        /// 设置用户名
        /// </summary>
        /// <param name="userName">用户名</param>
        public void SetUserName(string userName)
        {
            SetString(SettingsKeys.UserName, userName);
        }

        /// <summary>
        /// 获取用户手机号
        /// </summary>
        /// <returns>手机号</returns>
        public string GetUserPhone()
        {
            return GetString(SettingsKeys.UserPhone, "");
        }

        /// <summary>
        /// 设置用户手机号
        /// </summary>
        /// <param name="phone">手机号</param>
        public void SetUserPhone(string phone)
        {
            SetString(SettingsKeys.UserPhone, phone);
        }

        /// <summary>
        /// 获取开始录音快捷键
        /// </summary>
        /// <returns>快捷键</returns>
        public string GetShotkeyStart()
        {
            // Defaults to "F1", while GetRecordingHotkeyType reads the same key with default
            // "RightCtrl". "F1" matches no HotkeyType name, so when the key is absent the enum
            // reading is RightCtrl either way.
            return GetString(SettingsKeys.ShotkeyStart, "F1");
        }

        /// <summary>
        /// 设置开始录音快捷键
        /// </summary>
        /// <param name="hotkey">快捷键</param>
        public void SetShotkeyStart(string hotkey)
        {
            SetString(SettingsKeys.ShotkeyStart, hotkey);
        }

        /// <summary>
        /// 获取当前QASR类型
        /// </summary>
        /// <returns>QASR类型</returns>
        public string GetCurrentQASRType()
        {
            // Defaults to "whisper" when unset, whereas SettingsModel starts its own copy as an
            // empty string until it loads.
            return GetString(SettingsKeys.CurrentQASRType, "whisper");
        }

        /// <summary>
        /// 设置当前QASR类型
        /// </summary>
        /// <param name="qasrType">QASR类型</param>
        public void SetCurrentQASRType(string qasrType)
        {
            SetString(SettingsKeys.CurrentQASRType, qasrType);
        }

        /// <summary>
        /// 获取悬浮窗位置
        /// </summary>
        /// <returns>悬浮窗位置</returns>
        public string GetFloatingWindowPosition()
        {
            // Defaults to "center", so SettingsModel.LoadFromConfig replaces that model's
            // "TopRight" field default with "center" when the key is absent.
            return GetString(SettingsKeys.FloatingWindowPosition, "center");
        }

        /// <summary>
        /// 设置悬浮窗位置
        /// </summary>
        /// <param name="position">悬浮窗位置</param>
        public void SetFloatingWindowPosition(string position)
        {
            SetString(SettingsKeys.FloatingWindowPosition, position);
        }

        /// <summary>
        /// 获取悬浮窗样式
        /// </summary>
        /// <returns>悬浮窗样式</returns>
        public string GetFloatingWindowStyle()
        {
            return GetString(SettingsKeys.FloatingWindowStyle, "default");
        }

        /// <summary>
        /// 设置悬浮窗样式
        /// </summary>
        /// <param name="style">悬浮窗样式</param>
        public void SetFloatingWindowStyle(string style)
        {
            SetString(SettingsKeys.FloatingWindowStyle, style);
        }

        /// <summary>
        /// 获取当前识别语言代码
        /// </summary>
        /// <returns>语言代码</returns>
        public string GetRecognitionLanguageCode()
        {
            // Uses the nested constant because the flat SettingsKeys list has no entry for this
            // key.
            return GetString(SettingsKeys.Language.RECOGNITION_LANGUAGE_CODE, "default");
        }

        /// <summary>
        /// 设置识别语言代码
        /// </summary>
        /// <param name="languageCode">语言代码</param>
        public void SetRecognitionLanguageCode(string languageCode)
        {
            SetString(SettingsKeys.Language.RECOGNITION_LANGUAGE_CODE, languageCode);
        }

        /// <summary>
        /// 获取调试弹窗设置
        /// </summary>
        /// <returns>是否启用调试弹窗</returns>
        public bool GetDebugPopupAlertAfterTextInput()
        {
            return GetBool(SettingsKeys.DebugPopupAlertAfterTextInput, false);
        }

        /// <summary>
        /// 设置调试弹窗
        /// </summary>
        /// <param name="enabled">是否启用调试弹窗</param>
        public void SetDebugPopupAlertAfterTextInput(bool enabled)
        {
            SetBool(SettingsKeys.DebugPopupAlertAfterTextInput, enabled);
        }

        // 快捷键类型枚举
        public enum HotkeyType
        {
            /// <summary>
            /// Only the names, produced by GetHotkeyString, are written to the config, not these
            /// numbers.
            /// </summary>
            Fn = 0,
            RightCtrl = 1,
            LeftCtrl = 2,
            CapsLock = 3,
            LeftAlt = 4,
            RightAlt = 5
        }

        /// <summary>
        /// 获取当前录音快捷键类型
        /// </summary>
        /// <returns>快捷键类型</returns>
        public HotkeyType GetRecordingHotkeyType()
        {
            // Reads the same key as GetShotkeyStart but parses it, so any unrecognised text,
            // including "F1", becomes RightCtrl.
            string hotkeyString = GetString(SettingsKeys.ShotkeyStart, "RightCtrl");
            return ParseHotkeyType(hotkeyString);
        }

        /// <summary>
        /// 设置录音快捷键类型
        /// </summary>
        /// <param name="hotkeyType">快捷键类型</param>
        public void SetRecordingHotkeyType(HotkeyType hotkeyType)
        {
            // Stores the mixed-case name; for example LeftAlt becomes "LeftAlt", which
            // ParseHotkeyType lowercases back to LeftAlt on read.
            string hotkeyString = GetHotkeyString(hotkeyType);
            SetString(SettingsKeys.ShotkeyStart, hotkeyString);
        }

        /// <summary>
        /// 解析快捷键类型
        /// </summary>
        private HotkeyType ParseHotkeyType(string hotkeyString)
        {
            // Matching is case-insensitive because the input is lowercased first. A null string
            // takes the default branch, as does any other text, yielding RightCtrl.
            switch (hotkeyString?.ToLower())
            {
                case "fn": return HotkeyType.Fn;
                case "rightctrl": return HotkeyType.RightCtrl;
                case "leftctrl": return HotkeyType.LeftCtrl;
                case "capslock": return HotkeyType.CapsLock;
                case "leftalt": return HotkeyType.LeftAlt;
                case "rightalt": return HotkeyType.RightAlt;
                default: return HotkeyType.RightCtrl;
            }
        }

        /// <summary>
        /// 获取快捷键字符串
        /// </summary>
        private string GetHotkeyString(HotkeyType hotkeyType)
        {
            // An undefined enum value, such as (HotkeyType)9, falls to the default and is stored
            // as "RightCtrl".
            switch (hotkeyType)
            {
                case HotkeyType.Fn: return "Fn";
                case HotkeyType.RightCtrl: return "RightCtrl";
                case HotkeyType.LeftCtrl: return "LeftCtrl";
                case HotkeyType.CapsLock: return "CapsLock";
                case HotkeyType.LeftAlt: return "LeftAlt";
                case HotkeyType.RightAlt: return "RightAlt";
                default: return "RightCtrl";
            }
        }

        /// <summary>
        /// 获取回车连击功能开关
        /// </summary>
        /// <returns>是否启用回车连击</returns>
        public bool GetEnableOverOver()
        {
            // Defaults to false when the key is unset or its value cannot be converted to bool.
            return GetBool(SettingsKeys.OverOver.ENABLE_OVER_OVER, false);
        }

        /// <summary>
        /// 设置回车连击功能开关
        /// </summary>
        /// <param name="enabled">是否启用回车连击</param>
        public void SetEnableOverOver(bool enabled)
        {
            SetBool(SettingsKeys.OverOver.ENABLE_OVER_OVER, enabled);
        }

        /// <summary>
        /// 获取回车连击按键类型
        /// </summary>
        /// <returns>按键类型</returns>
        public string GetOverOverKeyType()
        {
            // Defaults to "enter" when unset.
            return GetString(SettingsKeys.OverOver.OVER_OVER_KEY_TYPE, "enter");
        }

        /// <summary>
        /// 设置回车连击按键类型
        /// </summary>
        /// <param name="keyType">按键类型</param>
        public void SetOverOverKeyType(string keyType)
        {
            SetString(SettingsKeys.OverOver.OVER_OVER_KEY_TYPE, keyType);
        }

        /// <summary>
        /// 导出配置为JSON字符串
        /// </summary>
        /// <returns>配置JSON字符串</returns>
        public string ExportSettings()
        {
            // Serializing under the lock gives a snapshot of one consistent state of the
            // dictionary.
            lock (_lock)
            {
                try
                {
                    return JsonConvert.SerializeObject(_settings, Formatting.Indented);
                }
                catch (Exception ex)
                {
                    _logger.LogError("配置导出失败: " + ex.Message);
                    // Returns an empty object rather than null on failure, so BackupSettings still
                    // writes valid JSON.
                    return "{}";
                }
            }
        }

        /// <summary>
        /// 从JSON字符串导入配置
        /// </summary>
        /// <param name="json">配置JSON字符串</param>
        /// <returns>是否导入成功</returns>
        public bool ImportSettings(string json)
        {
            try
            {
                // Parsing happens before the lock is taken, so a malformed string throws here
                // without touching the settings.
                var importedSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                if (importedSettings != null)
                {
                    lock (_lock)
                    {
                        // Merges rather than replaces. Imported keys overwrite existing ones, and
                        // keys absent from the JSON keep their values. For example, importing
                        // {"a":1} into {"a":0,"b":2} gives {"a":1,"b":2}, with the 1 held as a
                        // long.
                        foreach (var setting in importedSettings)
                        {
                            _settings[setting.Key] = setting.Value;
                        }
                        // One save after the whole merge, so an import costs a single file write.
                        SaveSettings();
                    }
                    _logger.LogInfo($"配置导入成功，共导入 {importedSettings.Count} 项配置");
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("配置导入失败: " + ex.Message);
            }
            // Reached when the JSON is the literal null or when parsing throws.
            return false;
        }

        /// <summary>
        /// 备份配置到文件
        /// </summary>
        /// <param name="backupPath">备份文件路径</param>
        /// <returns>是否备份成功</returns>
        public bool BackupSettings(string backupPath)
        {
            try
            {
                // ExportSettings returns "{}" on serialization failure, so the backup can hold an
                // empty object while this method still reports success.
                string jsonContent = ExportSettings();
                // Overwrites any existing file at backupPath. A missing directory or an access
                // error lands in the catch and returns false.
                File.WriteAllText(backupPath, jsonContent, System.Text.Encoding.UTF8);
                _logger.LogInfo($"配置备份成功: {backupPath}");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("配置备份失败: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 从备份文件恢复配置
        /// </summary>
        /// <param name="backupPath">备份文件路径</param>
        /// <returns>是否恢复成功</returns>
        public bool RestoreSettings(string backupPath)
        {
            try
            {
                if (File.Exists(backupPath))
                {
                    string jsonContent = File.ReadAllText(backupPath, System.Text.Encoding.UTF8);
                    // Restoring merges through ImportSettings, so keys added since the backup was
                    // taken survive the restore.
                    bool success = ImportSettings(jsonContent);
                    if (success)
                    {
                        _logger.LogInfo($"配置恢复成功: {backupPath}");
                    }
                    return success;
                }
                else
                {
                    _logger.LogError($"备份文件不存在: {backupPath}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("配置恢复失败: " + ex.Message);
                return false;
            }
        }

        // ========== 兼容性方法 ==========
        
        /// <summary>
        /// 导出配置（兼容性方法）
        /// </summary>
        /// <returns>配置JSON字符串</returns>
        public string ExportConfig()
        {
            return ExportSettings();
        }

        /// <summary>
        /// 导入配置（兼容性方法）
        /// </summary>
        /// <param name="json">配置JSON字符串</param>
        /// <returns>是否导入成功</returns>
        public bool ImportConfig(string json)
        {
            return ImportSettings(json);
        }

        /// <summary>
        /// 获取用户ID（兼容性方法）
        /// </summary>
        /// <returns>用户ID</returns>
        public string GetUserId()
        {
            // Uses GetString's empty-string default, so an unset ID reads as "" rather than null.
            return GetString(SettingsKeys.UserId);
        }

        /// <summary>
        /// 设置用户ID（兼容性方法）
        /// </summary>
        /// <param name="userId">用户ID</param>
        public void SetUserId(string userId)
        {
            SetString(SettingsKeys.UserId, userId);
        }

        /// <summary>
        /// 获取用户名（兼容性方法）
        /// </summary>
        /// <returns>用户名</returns>
        public string GetUserName()
        {
            return GetString(SettingsKeys.UserName);
        }

        /// <summary>
        /// 获取设备ID（兼容性方法）
        /// </summary>
        /// <returns>设备ID</returns>
        public string GetDeviceId()
        {
            return GetString(SettingsKeys.DeviceId);
        }

        /// <summary>
        /// 设置设备ID（兼容性方法）
        /// </summary>
        /// <param name="deviceId">设备ID</param>
        public void SetDeviceId(string deviceId)
        {
            SetString(SettingsKeys.DeviceId, deviceId);
        }

        /// <summary>
        /// 获取开机自动启动设置（兼容性方法）
        /// </summary>
        /// <returns>是否开机自动启动</returns>
        public bool GetLaunchAtLogin()
        {
            // Defaults to false when unset.
            return GetBool(SettingsKeys.LaunchAtLogin, false);
        }

        /// <summary>
        /// 设置开机自动启动（兼容性方法）
        /// </summary>
        /// <param name="enabled">是否开机自动启动</param>
        public void SetLaunchAtLogin(bool enabled)
        {
            SetBool(SettingsKeys.LaunchAtLogin, enabled);
        }

        /// <summary>
        /// 获取快捷键设置（兼容性方法）
        /// </summary>
        /// <returns>快捷键</returns>
        public string GetShotKeyStart()
        {
            return GetShotkeyStart();
        }

        /// <summary>
        /// 设置快捷键（兼容性方法）
        /// </summary>
        /// <param name="hotkey">快捷键</param>
        public void SetShotKeyStart(string hotkey)
        {
            SetShotkeyStart(hotkey);
        }

        /// <summary>
        /// 获取调试弹窗设置（兼容性方法）
        /// </summary>
        /// <returns>是否启用调试弹窗</returns>
        public bool GetEnableDebugPopup()
        {
            return GetDebugPopupAlertAfterTextInput();
        }

        /// <summary>
        /// 设置调试弹窗（兼容性方法）
        /// </summary>
        /// <param name="enabled">是否启用调试弹窗</param>
        public void SetEnableDebugPopup(bool enabled)
        {
            SetDebugPopupAlertAfterTextInput(enabled);
        }

        /// <summary>
        /// 获取当前QASR类型（兼容性方法）
        /// </summary>
        /// <returns>QASR类型</returns>
        public string GetCurrentQasrType()
        {
            return GetCurrentQASRType();
        }

        /// <summary>
        /// 设置当前QASR类型（兼容性方法）
        /// </summary>
        /// <param name="qasrType">QASR类型</param>
        public void SetCurrentQasrType(string qasrType)
        {
            SetCurrentQASRType(qasrType);
        }
        
        /// <summary>
        /// 获取当前输入语言设置
        /// </summary>
        /// <returns>输入语言</returns>
        public string GetOutputLanguage()
        {
            return GetString(SettingsKeys.OutputLanguage, "default");
        }

        /// <summary>
        /// 设置当前输入语言
        /// </summary>
        /// <param name="language">输入语言</param>
        public void SetOutputLanguage(string language)
        {
            SetString(SettingsKeys.OutputLanguage, language);
        }

        /// <summary>
        /// 获取音频比特率
        /// </summary>
        /// <returns>音频比特率</returns>
        public int GetAudioBitRate()
        {
            // Defaults to 16000 when the key is unset or its value cannot be converted to int.
            return GetInt(SettingsKeys.AudioBitRate, 16000);
        }

        /// <summary>
        /// 设置音频比特率
        /// </summary>
        /// <param name="bitRate">音频比特率</param>
        public void SetAudioBitRate(int bitRate)
        {
            SetInt(SettingsKeys.AudioBitRate, bitRate);
        }

        /// <summary>
        /// 获取音频文件类型
        /// </summary>
        /// <returns>音频文件类型</returns>
        public string GetAudioFileType()
        {
            return GetString(SettingsKeys.AudioFileType, "wav");
        }

        /// <summary>
        /// 设置音频文件类型
        /// </summary>
        /// <param name="fileType">音频文件类型</param>
        public void SetAudioFileType(string fileType)
        {
            SetString(SettingsKeys.AudioFileType, fileType);
        }

        /// <summary>
        /// 获取启用声音效果
        /// </summary>
        /// <returns>是否启用声音效果</returns>
        public bool GetEnableSoundEffects()
        {
            // The only boolean getter here whose default is true.
            return GetBool(SettingsKeys.EnableSoundEffects, true);
        }

        /// <summary>
        /// 设置启用声音效果
        /// </summary>
        /// <param name="enabled">是否启用声音效果</param>
        public void SetEnableSoundEffects(bool enabled)
        {
            SetBool(SettingsKeys.EnableSoundEffects, enabled);
        }

        /// <summary>
        /// 获取最大录音时长
        /// </summary>
        /// <returns>最大录音时长（秒）</returns>
        public int GetMaxRecordingDuration()
        {
            // Defaults to 50, whereas SettingsModel's field starts at 30, so LoadFromConfig sets
            // the model to 50 when nothing is stored.
            return GetInt(SettingsKeys.MaxRecordingDuration, 50);
        }

        /// <summary>
        /// 设置最大录音时长
        /// </summary>
        /// <param name="duration">最大录音时长（秒）</param>
        public void SetMaxRecordingDuration(int duration)
        {
            SetInt(SettingsKeys.MaxRecordingDuration, duration);
        }

        /// <summary>
        /// 获取选中的音频输入设备ID
        /// </summary>
        /// <returns>音频输入设备ID</returns>
        public string GetSelectedAudioInputId()
        {
            // An empty string stands for no stored device selection.
            return GetString(SettingsKeys.SelectedAudioInputId, "");
        }

        /// <summary>
        /// 设置选中的音频输入设备ID
        /// </summary>
        /// <param name="deviceId">音频输入设备ID</param>
        public void SetSelectedAudioInputId(string deviceId)
        {
            SetString(SettingsKeys.SelectedAudioInputId, deviceId);
        }

        /// <summary>
        /// 获取选中的键盘设备ID
        /// </summary>
        /// <returns>键盘设备ID</returns>
        public string GetSelectedKeyboardId()
        {
            return GetString(SettingsKeys.SelectedKeyboardId, "");
        }

        /// <summary>
        /// 设置选中的键盘设备ID
        /// </summary>
        /// <param name="deviceId">键盘设备ID</param>
        public void SetSelectedKeyboardId(string deviceId)
        {
            SetString(SettingsKeys.SelectedKeyboardId, deviceId);
        }

        // ========== 腾讯云API相关方法 ==========

        /// <summary>
        /// 获取腾讯云 APP ID
        /// </summary>
        /// <returns>APP ID</returns>
        public string GetTencentCloudAppId()
        {
            return GetString(SettingsKeys.TencentCloud.APP_ID, "");
        }

        /// <summary>
        /// 设置腾讯云 APP ID
        /// </summary>
        /// <param name="appId">APP ID</param>
        public void SetTencentCloudAppId(string appId)
        {
            SetString(SettingsKeys.TencentCloud.APP_ID, appId);
        }

        /// <summary>
        /// 获取腾讯云 Secret ID
        /// </summary>
        /// <returns>Secret ID</returns>
        public string GetTencentCloudSecretId()
        {
            return GetString(SettingsKeys.TencentCloud.SECRET_ID, "");
        }

        /// <summary>
        /// 设置腾讯云 Secret ID
        /// </summary>
        /// <param name="secretId">Secret ID</param>
        public void SetTencentCloudSecretId(string secretId)
        {
            SetString(SettingsKeys.TencentCloud.SECRET_ID, secretId);
        }

        /// <summary>
        /// 获取腾讯云 Secret Key
        /// </summary>
        /// <returns>Secret Key</returns>
        public string GetTencentCloudSecretKey()
        {
            return GetString(SettingsKeys.TencentCloud.SECRET_KEY, "");
        }

        /// <summary>
        /// 设置腾讯云 Secret Key
        /// </summary>
        /// <param name="secretKey">Secret Key</param>
        public void SetTencentCloudSecretKey(string secretKey)
        {
            SetString(SettingsKeys.TencentCloud.SECRET_KEY, secretKey);
        }
    }
}
