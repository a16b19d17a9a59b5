/*
 * Holds a bindable copy of user settings. Each property setter stores a new value and raises
 * PropertyChanged only when the value differs, so bindings refresh without redundant events. Two
 * method pairs move values in and out of persistence: LoadFromConfig/SaveToConfig through the
 * ConfigManager singleton, and LoadFromStorage/SaveToStorage through StorageManager with the key
 * strings written out literally. GlobalHotkey and RecordingHotkeyType are linked one way only:
 * setting the string also sets the enum, but not the reverse. Some properties, such as
 * FloatingWindowOpacity and ShowFloatingWindow, are handled by neither pair and keep their field
 * defaults unless set directly.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using wisper.Utils.Logger;

namespace wisper.Core.ConfigManager
{
    /// <summary>
    /// 用户设置模型
    /// 支持数据绑定和序列化
    /// </summary>
    public class SettingsModel : INotifyPropertyChanged
    {
        // 私有字段
        private bool _enableSoundEffects = true;
        private string _recognitionLanguage = "default";
        /// <summary>
        /// These initial values hold until a load method runs. Several differ from the
        /// ConfigManager getter defaults, for example 30 here against 50 for the recording
        /// duration.
        /// </summary>
        private int _maxRecordingDuration = 30;
        private bool _enableVoiceActivityDetection = true;
        /// <summary>
        /// Kept in step with _globalHotkey by the GlobalHotkey setter, which writes this field
        /// directly.
        /// </summary>
        private HotkeyType _recordingHotkeyType = HotkeyType.RightCtrl;
        private string _globalHotkey = "RightCtrl";
        private bool _launchAtLogin = false;
        private string _floatingWindowPosition = "TopRight";
        private bool _showFloatingWindow = true;
        private double _floatingWindowOpacity = 0.9;
        private string _userId = "";
        private string _userName = "";
        private bool _enableDebugPopup = false;
        private string _deviceId = "";
        private string _outputLanguage = "default";
        private string _recognitionLanguageCode = "default";
        private bool _enableOverOver = false;
        private string _overOverKeyType = "enter";
        /// <summary>
        /// Empty until loaded, whereas ConfigManager reports "whisper" for an unset key.
        /// </summary>
        private string _currentQasrType = "";

        #region INotifyPropertyChanged

        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 触发属性变更通知
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The ?. operator skips the call when nothing is subscribed. CallerMemberName fills
            // propertyName with the calling property's name, so setters call this without
            // arguments.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region 语音识别设置

        /// <summary>
        /// 启用声音效果
        /// </summary>
        public bool EnableSoundEffects
        {
            get => _enableSoundEffects;
            set
            {
                // The equality check suppresses events on repeated assignments, so a load that
                // reapplies unchanged values notifies nothing.
                if (_enableSoundEffects != value)
                {
                    _enableSoundEffects = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 识别语言
        /// </summary>
        public string RecognitionLanguage
        {
            get => _recognitionLanguage;
            set
            {
                // String != compares by value, so assigning an equal string raises no event; null
                // and empty count as different.
                if (_recognitionLanguage != value)
                {
                    _recognitionLanguage = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 最大录音时长（秒）
        /// </summary>
        public int MaxRecordingDuration
        {
            get => _maxRecordingDuration;
            set
            {
                if (_maxRecordingDuration != value)
                {
                    _maxRecordingDuration = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 启用语音活动检测
        /// </summary>
        public bool EnableVoiceActivityDetection
        {
            get => _enableVoiceActivityDetection;
            set
            {
                if (_enableVoiceActivityDetection != value)
                {
                    _enableVoiceActivityDetection = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 录音快捷键
        /// </summary>
        public HotkeyType RecordingHotkeyType
        {
            get => _recordingHotkeyType;
            set
            {
                // Setting this property alone does not update GlobalHotkey. Both save methods
                // write GlobalHotkey, so a change made only here is not persisted by them.
                if (_recordingHotkeyType != value)
                {
                    _recordingHotkeyType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 全局快捷键（兼容性属性）
        /// </summary>
        public string GlobalHotkey
        {
            get => _globalHotkey;
            set
            {
                if (_globalHotkey != value)
                {
                    // The string is kept verbatim even when it names no hotkey; for example "F1"
                    // stays "F1" while the enum becomes RightCtrl.
                    _globalHotkey = value;
                    // 尝试解析为HotkeyType
                    _recordingHotkeyType = ParseHotkeyType(value);
                    OnPropertyChanged();
                    // Raised explicitly because the enum field was written directly, bypassing its
                    // own setter and its notification. It fires even when the parsed value did not
                    // change.
                    OnPropertyChanged(nameof(RecordingHotkeyType));
                }
            }
        }

        /// <summary>
        /// 解析快捷键类型
        /// </summary>
        private HotkeyType ParseHotkeyType(string hotkeyString)
        {
            // This match is case-sensitive, unlike ConfigManager's parser. "rightalt" yields
            // RightCtrl here, while ConfigManager lowercases it and maps it to RightAlt. A null
            // string takes the default branch.
            switch (hotkeyString)
            {
                case "Fn": return HotkeyType.Fn;
                case "RightCtrl": return HotkeyType.RightCtrl;
                case "LeftCtrl": return HotkeyType.LeftCtrl;
                case "CapsLock": return HotkeyType.CapsLock;
                case "LeftAlt": return HotkeyType.LeftAlt;
                case "RightAlt": return HotkeyType.RightAlt;
                default: return HotkeyType.RightCtrl;
            }
        }

        /// <summary>
        /// 获取快捷键字符串
        /// </summary>
        public string GetHotkeyString(HotkeyType hotkeyType)
        {
            // Produces the exact names ParseHotkeyType accepts, so converting an enum to a string
            // and back returns the same value.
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

        #endregion

        #region 应用程序设置

        /// <summary>
        /// 开机自动启动
        /// </summary>
        public bool LaunchAtLogin
        {
            get => _launchAtLogin;
            set
            {
                if (_launchAtLogin != value)
                {
                    _launchAtLogin = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 悬浮窗位置
        /// </summary>
        public string FloatingWindowPosition
        {
            get => _floatingWindowPosition;
            set
            {
                if (_floatingWindowPosition != value)
                {
                    _floatingWindowPosition = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 显示悬浮窗
        /// </summary>
        public bool ShowFloatingWindow
        {
            get => _showFloatingWindow;
            set
            {
                if (_showFloatingWindow != value)
                {
                    _showFloatingWindow = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 悬浮窗透明度
        /// </summary>
        public double FloatingWindowOpacity
        {
            get => _floatingWindowOpacity;
            set
            {
                // Uses a 0.01 tolerance instead of exact equality. Moving from 0.9 to 0.905
                // differs by 0.005, so the value stays 0.9 and no event is raised; only changes
                // larger than 0.01 are stored.
                if (Math.Abs(_floatingWindowOpacity - value) > 0.01)
                {
                    _floatingWindowOpacity = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region 用户设置

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserId
        {
            get => _userId;
            set
            {
                if (_userId != value)
                {
                    _userId = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get => _userName;
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 启用调试弹窗
        /// </summary>
        public bool EnableDebugPopup
        {
            get => _enableDebugPopup;
            set
            {
                if (_enableDebugPopup != value)
                {
                    _enableDebugPopup = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 设备ID
        /// </summary>
        public string DeviceId
        {
            get => _deviceId;
            set
            {
                if (_deviceId != value)
                {
                    _deviceId = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 输入语言（输入法直接输出的语言）
        /// </summary>
        public string OutputLanguage
        {
            get => _outputLanguage;
            set
            {
                if (_outputLanguage != value)
                {
                    _outputLanguage = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 识别语言（语音识别的源语言）
        /// </summary>
        public string RecognitionLanguageCode
        {
            get => _recognitionLanguageCode;
            set
            {
                if (_recognitionLanguageCode != value)
                {
                    _recognitionLanguageCode = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 启用回车连击
        /// </summary>
        public bool EnableOverOver
        {
            get => _enableOverOver;
            set
            {
                if (_enableOverOver != value)
                {
                    _enableOverOver = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 回车连击按键类型
        /// </summary>
        public string OverOverKeyType
        {
            get => _overOverKeyType;
            set
            {
                if (_overOverKeyType != value)
                {
                    _overOverKeyType = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// 当前QASR类型（语音识别类型）
        /// </summary>
        public string CurrentQasrType
        {
            get => _currentQasrType;
            set
            {
                if (_currentQasrType != value)
                {
                    _currentQasrType = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region 兼容性方法

        /// <summary>
        ///从ConfigManager加载设置
        /// </summary>
        public void LoadFromConfig()
        {
            // Each assignment goes through a property setter, so only values that differ from the
            // current ones raise PropertyChanged.
            var config = ConfigManager.Shared;
            DeviceId = config.GetDeviceId();
            LaunchAtLogin = config.GetLaunchAtLogin();
            UserId = config.GetUserId();
            UserName = config.GetUserName();
            // GetShotKeyStart returns "F1" when unset. After loading a fresh config, GlobalHotkey
            // is therefore "F1" and RecordingHotkeyType is RightCtrl.
            GlobalHotkey = config.GetShotKeyStart();
            FloatingWindowPosition = config.GetFloatingWindowPosition();
            EnableSoundEffects = config.GetEnableSoundEffects();
            MaxRecordingDuration = config.GetMaxRecordingDuration();
            OutputLanguage = config.GetOutputLanguage();
            RecognitionLanguageCode = config.GetRecognitionLanguageCode();
            EnableDebugPopup = config.GetEnableDebugPopup();
            CurrentQasrType = config.GetCurrentQasrType();
            EnableOverOver = config.GetEnableOverOver();
            OverOverKeyType = config.GetOverOverKeyType();
        }

        /// <summary>
        /// 保存设置到ConfigManager
        /// </summary>
        public void SaveToConfig()
        {
            // Each call below reaches ConfigManager.SetValue separately, so saving writes the
            // config file fourteen times, whether or not any value changed.
            var config = ConfigManager.Shared;
            config.SetDeviceId(DeviceId);
            config.SetLaunchAtLogin(LaunchAtLogin);
            config.SetUserId(UserId);
            config.SetUserName(UserName);
            // Persists GlobalHotkey, not RecordingHotkeyType.
            config.SetShotKeyStart(GlobalHotkey);
            config.SetFloatingWindowPosition(FloatingWindowPosition);
            config.SetEnableSoundEffects(EnableSoundEffects);
            config.SetMaxRecordingDuration(MaxRecordingDuration);
            config.SetOutputLanguage(OutputLanguage);
            config.SetRecognitionLanguageCode(RecognitionLanguageCode);
            config.SetEnableDebugPopup(EnableDebugPopup);
            config.SetCurrentQasrType(CurrentQasrType);
            config.SetEnableOverOver(EnableOverOver);
            config.SetOverOverKeyType(OverOverKeyType);
        }

        /// <summary>
        /// 从StorageManager加载设置 - 使用标准化配置管理
        /// </summary>
        public void LoadFromStorage()
        {
            // Only Count, ContainsKey and the indexer of the returned collection are used; an
            // empty result leaves every property unchanged.
            var config = StorageManager.Shared.ReadAppConfig();
            if (config.Count > 0)
            {
                // Each key is applied only when present, so a key missing from storage leaves the
                // model's current value. The ?? fallbacks apply only when a present key holds
                // null.
                if (config.ContainsKey("/wisper/device/id"))
                    DeviceId = config["/wisper/device/id"]?.ToString() ?? "";
                
                // Convert.ToBoolean maps null to false but throws on text other than true or
                // false. Nothing here catches that, so one bad value aborts the load after earlier
                // properties were already assigned.
                if (config.ContainsKey("/wisper/launch_at_login"))
                    LaunchAtLogin = Convert.ToBoolean(config["/wisper/launch_at_login"]);
                
                if (config.ContainsKey("/user/id"))
                    UserId = config["/user/id"]?.ToString() ?? "";
                
                if (config.ContainsKey("/user/name"))
                    UserName = config["/user/name"]?.ToString() ?? "";
                
                // 全局快捷键设置
                if (config.ContainsKey("/wisper/hotkey/start"))
                    GlobalHotkey = config["/wisper/hotkey/start"]?.ToString() ?? "Ctrl+Shift+R";
                
                if (config.ContainsKey("/wisper/floating_window/position"))
                    FloatingWindowPosition = config["/wisper/floating_window/position"]?.ToString() ?? "TopRight";
                
                // 音频设置
                if (config.ContainsKey("/audio/enable_sound_effects"))
                    EnableSoundEffects = Convert.ToBoolean(config["/audio/enable_sound_effects"]);
                
                // Convert.ToInt32 turns null into 0 and accepts a long. It throws
                // OverflowException beyond the int range and FormatException for non-numeric text.
                if (config.ContainsKey("/wisper/audio/max_recording_duration"))
                    MaxRecordingDuration = Convert.ToInt32(config["/wisper/audio/max_recording_duration"]);
                
                // 语言设置
                if (config.ContainsKey("/wisper/output/language"))
                    OutputLanguage = config["/wisper/output/language"]?.ToString() ?? "default";
                
                // Same string as the nested RECOGNITION_LANGUAGE_CODE constant, written out
                // literally. The OverOver keys are not read anywhere in this method.
                if (config.ContainsKey("/wisper/recognition/language_code"))
                    RecognitionLanguageCode = config["/wisper/recognition/language_code"]?.ToString() ?? "default";
                
                // 调试设置
                if (config.ContainsKey("/debug/popup-after-textinput"))
                    EnableDebugPopup = Convert.ToBoolean(config["/debug/popup-after-textinput"]);
                
                // QASR类型设置
                if (config.ContainsKey("/wisper/current_qasr_type"))
                    CurrentQasrType = config["/wisper/current_qasr_type"]?.ToString() ?? "";
            }
        }

        /// <summary>
        /// 保存设置到StorageManager - 使用标准化配置管理
        /// </summary>
        public void SaveToStorage()
        {
            var storage = StorageManager.Shared;
            // Starts from the stored contents, so entries not assigned below are handed back to
            // WriteAppConfig together with the new values.
            var config = storage.ReadAppConfig(); // 先读取现有配置
            
            config["/wisper/device/id"] = DeviceId;
            // Booleans and ints are stored as boxed values, which the Convert calls in
            // LoadFromStorage read back.
            config["/wisper/launch_at_login"] = LaunchAtLogin;
            config["/user/id"] = UserId;
            config["/user/name"] = UserName;
            
            // 全局快捷键设置
            config["/wisper/hotkey/start"] = GlobalHotkey;
            config["/wisper/floating_window/position"] = FloatingWindowPosition;
            
            // 音频设置
            config["/audio/enable_sound_effects"] = EnableSoundEffects;
            config["/wisper/audio/max_recording_duration"] = MaxRecordingDuration;
            
            // 语言设置
            config["/wisper/output/language"] = OutputLanguage;
            config["/wisper/recognition/language_code"] = RecognitionLanguageCode;
            
            // 调试设置
            config["/debug/popup-after-textinput"] = EnableDebugPopup;
            
            // QASR类型设置
            config["/wisper/current_qasr_type"] = CurrentQasrType;
            
            // A single write after all assignments, unlike SaveToConfig, which writes once per
            // setting.
            storage.WriteAppConfig(config);
        }

        #endregion
    }
}
