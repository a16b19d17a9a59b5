/*
 * Main settings and status window, and the hub of the push-to-talk dictation flow. A left sidebar
 * switches one of three docked panels into view: a dashboard of account data loaded from
 * AuthService, a hotword list kept through HotwordService, and a settings page that writes each
 * change straight to ConfigManager. After the UI is built, InitializeCoreComponents wires the
 * shared recorder, recognizer, text input, hotkey and floating-window singletons. From then on,
 * hotkey down calls StartRecording, and hotkey up calls StopRecording and then StartRecognition,
 * which uploads the recorded file, types the returned text and may press a follow-up key.
 * _isRecording and _currentRecordingPath carry the state between these steps. Closing the window
 * hides it to the tray; only the tray's exit command sets _isReallyClosing and lets the process
 * end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using wisper.Utils.Logger;
using wisper.Core.ConfigManager;
using wisper.Services.AuthService;
using wisper.Utils.SystemIntegration;
using wisper.Core.HotkeyManager;
using wisper.Core.AudioManager;
using wisper.Services.QASRService;
using wisper.Core.TextInputManager;
using wisper.UI.FloatingWindow;
using wisper.UI.LoginDialog;
using wisper.UI;
using wisper.Models.APIModels;
using wisper.Models.ConfigModels;
using wisper.Services.HotwordService;
using wisper.Core.StartupManager;
using wisper.Services.UpdateService;
using wisper.Utils;
using wisper.Properties;
using wisper.UI.Controllers;

namespace wisper.UI.MainWindow
{
    /// <summary>
    /// 主窗口 - 窗口化设计，左侧边栏菜单 + 右侧内容区域
    /// 简洁大气的设计风格，参考现代化应用界面
    /// </summary>
    public class MainWindow : Form
    {
        #region 私有字段

        /// <summary>
        /// Obtained first in the constructor, before any other member is set, so every later step,
        /// including the catch blocks of each initializer, can log.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Shared configuration store. Every setting this window shows is read from it on load and
        /// written back to it immediately when a control changes; nothing is cached locally.
        /// </summary>
        private readonly ConfigManager _configManager;
        private readonly AuthService _authService;
        /// <summary>
        /// Tray singleton. Its ShowMainWindow and ExitApplication events are subscribed in
        /// InitializeSystemTray, and it is disposed only on the tray exit path.
        /// </summary>
        private readonly SystemTrayManager _trayManager;
        /// <summary>
        /// Used here only to read and write the sound-effect toggle on the settings page.
        /// </summary>
        private readonly SettingsController _settingsController;

        // 用户数据
        private ulong wordsTotal = 0; // 累计转写字数
        /// <summary>
        /// Filled from user.Invite by RefreshDashboardData and reset to null by ClearDashboardData
        /// when the user logs out or is not logged in.
        /// </summary>
        private string inviteCode = null; // 邀请码
        /// <summary>
        /// Invite count from the same response, defaulting to 0 when the server sends no invite
        /// block.
        /// </summary>
        private ulong inviteCodeInviteTotals = 0; // 邀请总数

        // 订阅信息
        private string subscriptionEndTime = null; // 订阅到期时间
        /// <summary>
        /// Raw status string from the server, such as "active", "expired" or "cancelled";
        /// GetSubscriptionStatusText and GetSubscriptionStatusColor map it case-insensitively, and
        /// null means no subscription data.
        /// </summary>
        private string subscriptionStatus = null; // 订阅状态
        /// <summary>
        /// True only when subscriptionStatus equals "active" ignoring case; it gates whether the
        /// end-time label is shown.
        /// </summary>
        private bool isSubscriptionActive = false; // 是否有有效订阅

        // 核心功能组件
        private FloatingWindow.FloatingWindow _floatingWindow;
        /// <summary>
        /// Null until InitializeCoreComponents runs, which is after InitializeSettingsUI; for that
        /// reason the hotkey selection handler checks it before calling RefreshHotkeyConfig.
        /// </summary>
        private ExtendedHotkeyManager _hotkeyManager;
        /// <summary>
        /// Shared recorder. StartRecording writes to a file path, StopRecording returns a non-empty
        /// string on success, and its sample callback feeds OnAudioSamplesReceived.
        /// </summary>
        private AudioRecorder _audioRecorder;
        private QASRService _qasrService;
        /// <summary>
        /// Types recognized text into the foreground application and reports which application that
        /// is; both StartRecognition and HandleOverOverAsync query it.
        /// </summary>
        private TextInputManager _textInputManager;
        /// <summary>
        /// Always called with ?. so a missing player only silences feedback sounds and never stops
        /// recording.
        /// </summary>
        private SoundEffectPlayer _soundEffectPlayer;

        // 录音状态
        private bool _isRecording = false;
        /// <summary>
        /// Set true only after the recorded audio passes the 1 KB size check, and cleared in
        /// StartRecognition's finally block on every exit path.
        /// </summary>
        private bool _isRecognizing = false;
        /// <summary>
        /// Set by StartRecording and cleared when starting or stopping fails or when the
        /// recognition of that recording finishes. StartRecognition does nothing while it is null
        /// or empty.
        /// </summary>
        private string _currentRecordingPath = null;

        // 登录状态
        private bool _isLoginDialogShowing = false;
        // 下拉控件状态
        private bool _isComboBoxDroppedDown = false;

        // 时长数据
        private ulong totalTime = 0;
        /// <summary>
        /// Like totalTime and remainingTime, reset to 0 in ClearDashboardData; RefreshDashboardData
        /// does not assign these three.
        /// </summary>
        private ulong usedTime = 0;
        private ulong remainingTime = 0;
        /// <summary>
        /// Fraction of the ring to fill, from 0 to 1, read by circularProgressPanel_Paint. At 0 no
        /// arc or glow is drawn; 0.5 draws a half ring.
        /// </summary>
        private float progressValue = 0f; // 圆环进度

        // 是否真正退出程序
        private bool _isReallyClosing = false;

        #endregion

        // 热词配置
        private const int MAX_HOTWORDS = 50; // 热词数量上限

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindow()
        {
            // Order matters here: the logger and services must exist before InitializeComponent,
            // and InitializeUI needs the designer controls created by InitializeComponent.
            try
            {
                // 先初始化日志器
                _logger = LoggerFactory.GetLogger("MainWindow");

                // 初始化服务
                _configManager = ConfigManager.Shared;
                // Singletons are fetched rather than created, so this window shares login state
                // and settings with the rest of the program.
                _authService = AuthService.Shared;
                _trayManager = SystemTrayManager.Instance;
                // The only object the window constructs itself; it holds no state this window
                // depends on beyond the sound-effect flag.
                _settingsController = new SettingsController();

                // 初始化UI组件
                InitializeComponent();

                // 最后初始化UI样式
                InitializeUI();

            }
            catch (Exception ex)
            {
                // Shows the full exception text, including inner exceptions and stack, because the
                // window may be unusable and the log may not exist yet.
                MessageBox.Show($"MainWindow初始化失败: {ex.Message}\n\n详细信息: {ex.ToString()}", "MainWindow错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A bare throw keeps the original stack trace and still fails construction, so the
                // caller never receives a half-built window.
                throw;
            }
        }

        /// <summary>
        /// 初始化UI样式和事件
        /// </summary>
        private void InitializeUI()
        {
            // 设置窗口图标
            SetApplicationIcon();

            // 设置菜单栏图标
            SetMenuBarIcon();

            // 设置窗口样式
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // 设置按钮悬停效果
            SetupButtonHoverEffects();

            // 设置按钮事件
            btnSettings.Click += btnSettings_Click;
            // Each menu button only calls ShowPanel with its own panel; the designer also attaches
            // these same handler methods.
            btnDashboard.Click += btnDashboard_Click;
            btnHotwords.Click += btnHotwords_Click;

            // 设置用户信息点击事件
            lblUserInfo.Click += lblUserInfo_Click;
            // The label acts as the login/logout entry point, so the hand cursor shows that it can
            // be clicked.
            lblUserInfo.Cursor = Cursors.Hand; // 设置鼠标悬停时显示手型光标

            // 初始化设置界面
            InitializeSettingsUI();

            // 初始化版本信息显示
            SetCurrentVersionDisplay();

            // 初始化热词界面
            InitializeHotwordsUI();

            // 热词输入框占位符处理
            txtHotword.Enter += txtHotword_Enter;
            // Leave restores the grey placeholder when the box is left blank and re-evaluates
            // whether the Add button is enabled.
            txtHotword.Leave += txtHotword_Leave;

            // ListView事件处理
            lvHotwords.OwnerDraw = true;
            // DrawItem, DrawSubItem and DrawColumnHeader are raised only when OwnerDraw is true;
            // without it the red delete cells in column 2 would not be painted.
            lvHotwords.DrawItem += lvHotwords_DrawItem; 
            lvHotwords.DrawSubItem += lvHotwords_DrawSubItem;
            // The header is drawn by default, though the designer sets HeaderStyle to None so no
            // header row appears.
            lvHotwords.DrawColumnHeader += lvHotwords_DrawColumnHeader;

            // 默认显示仪表盘
            ShowPanel(pnlDashboard);

            // 更新用户信息显示
            UpdateUserInfo();

            // 异步刷新仪表盘数据
            Task.Run(async () =>
            {
                // Runs on a thread-pool thread so the network call does not block window creation;
                // RefreshDashboardData posts its label updates back to the UI thread itself.
                try
                {
                    await RefreshDashboardData();
                }
                catch (Exception ex)
                {
                    // Errors here are only logged: the window still opens, showing zero or the
                    // previous values.
                    _logger.LogError("初始化时刷新仪表盘数据失败: " + ex.Message);
                }
            });

            // 初始化核心功能组件
            InitializeCoreComponents();

            // 初始化系统托盘
            InitializeSystemTray();
        }

        /// <summary>
        /// Hover colouring applies only to buttons whose background is Transparent, meaning the
        /// inactive ones. The active button keeps its (50,57,72) highlight because neither handler
        /// touches it.
        /// </summary>
        private void SetupButtonHoverEffects()
        {
            // Walks only the direct children of sidePanel; the labels and picture box are skipped
            // by the type test, so only the three menu buttons get handlers.
            foreach (Control control in sidePanel.Controls)
            {
                if (control is Button btn)
                {
                    btn.MouseEnter += (s, e) => {
                        // Example: hovering the active Dashboard button, whose colour is
                        // (50,57,72), changes nothing; hovering the Transparent Settings button
                        // turns it (60,67,82) and white.
                        if (btn.BackColor == Color.Transparent) {
                            btn.BackColor = Color.FromArgb(60, 67, 82);
                            btn.ForeColor = Color.White;
                        }
                    };

                    // The leave handler reverts only if the colour is still the hover colour. If a
                    // click made the button active in the meantime, UpdateMenuButtonStates' active
                    // colour survives.
                    btn.MouseLeave += (s, e) => {
                        if (btn.BackColor == Color.FromArgb(60, 67, 82)) {
                            btn.BackColor = Color.Transparent;
                            // Restores the same inactive text colour that UpdateMenuButtonStates
                            // uses, so both paths leave inactive buttons looking identical.
                            btn.ForeColor = Color.FromArgb(200, 200, 200);
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Settings content is loaded once in InitializeSettingsUI; switching to the panel does not
        /// reload it.
        /// </summary>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            ShowPanel(pnlSettings);
        }

        private void btnDashboard_Click(object sender, EventArgs e)
        {
            ShowPanel(pnlDashboard);
        }

        private void btnHotwords_Click(object sender, EventArgs e)
        {
            // Shows the hotword panel without reloading; the list is refreshed only by
            // LoadHotwords after startup, an add or a delete.
            ShowPanel(pnlHotwords);
        }

        // 切换面板显示
        private void ShowPanel(Panel targetPanel)
        {
            // 隐藏所有面板
            pnlDashboard.Visible = false;
            // All three panels are docked Fill in mainPanel and overlap; hiding all of them first
            // guarantees exactly one is visible.
            pnlHotwords.Visible = false;
            pnlSettings.Visible = false;
            
            // 显示目标面板
            targetPanel.Visible = true;
            
            // 更新菜单按钮状态
            UpdateMenuButtonStates(targetPanel);

            // 如果是显示仪表盘，异步刷新数据
            if (targetPanel == pnlDashboard && this.IsHandleCreated && !this.IsDisposed)
            {
                // BeginInvoke needs a window handle, hence the checks. During construction the
                // handle may not exist yet, so the call from InitializeUI can skip this and rely
                // on RefreshDashboardData instead.
                this.BeginInvoke(new Action(() => {
                    UpdateDashboardUI();
                }));
            }
        }


        // 更新菜单按钮状态
        private void UpdateMenuButtonStates(Panel activePanel)
        {
            // 定义颜色
            var activeColor = Color.FromArgb(50, 57, 72);
            // Transparent is also the marker that SetupButtonHoverEffects tests for, so inactive
            // buttons must get exactly this colour for hover to work.
            var inactiveColor = Color.Transparent;
            var activeTextColor = Color.White;
            var inactiveTextColor = Color.FromArgb(200, 200, 200);
            
            // 重置所有按钮状态
            btnDashboard.BackColor = inactiveColor;
            // All three buttons are reset before one is highlighted, so the previously active one
            // loses its highlight.
            btnDashboard.ForeColor = inactiveTextColor;
            btnHotwords.BackColor = inactiveColor;
            btnHotwords.ForeColor = inactiveTextColor;
            btnSettings.BackColor = inactiveColor;
            btnSettings.ForeColor = inactiveTextColor;
            
            // 设置当前活跃按钮状态
            if (activePanel == pnlDashboard)
            {
                // A panel other than these three leaves every button inactive.
                btnDashboard.BackColor = activeColor;
                btnDashboard.ForeColor = activeTextColor;
            }
            else if (activePanel == pnlHotwords)
            {
                btnHotwords.BackColor = activeColor;
                btnHotwords.ForeColor = activeTextColor;
            }
            else if (activePanel == pnlSettings)
            {
                btnSettings.BackColor = activeColor;
                btnSettings.ForeColor = activeTextColor;
            }
        }

        #endregion

        #region 设置界面方法
        
        /// <summary>
        /// 初始化设置界面
        /// </summary>
        private void InitializeSettingsUI()
        {
            // Each step catches and logs its own failure, and this outer catch also logs, so one
            // broken setting does not stop the window from opening.
            try
            {
                // 初始化热键下拉框
                UpdateHotkeyComboBoxItems();
                
                // 初始化语音识别语言下拉框
                InitializeRecognitionLanguageComboBox();
                
                // 绑定热键下拉框选择变化事件
                cmbGlobalHotkey.SelectedIndexChanged += CmbGlobalHotkey_SelectedIndexChanged;
                // DropDown and DropDownClosed maintain _isComboBoxDroppedDown; the same flag is
                // shared by the other combo boxes through BindComboBoxProtectionEvents.
                cmbGlobalHotkey.DropDown += CmbGlobalHotkey_DropDown;
                cmbGlobalHotkey.DropDownClosed += CmbGlobalHotkey_DropDownClosed;
                cmbGlobalHotkey.Enter += CmbGlobalHotkey_Enter;
                // Enter and Leave on the hotkey box only write log lines.
                cmbGlobalHotkey.Leave += CmbGlobalHotkey_Leave;
                
                // 绑定语音识别语言下拉框选择变化事件
                cmbRecognitionLanguage.SelectedIndexChanged += CmbRecognitionLanguage_SelectedIndexChanged;
                
                // 语音识别语言下拉框鼠标滚轮事件
                cmbRecognitionLanguage.MouseWheel += (sender, e) => {
                };
                
                // 初始化悬浮窗位置下拉框
                InitializeFloatingPositionComboBox();
                
                // 绑定悬浮窗位置下拉框选择变化事件
                cmbFloatingPosition.SelectedIndexChanged += CmbFloatingPosition_SelectedIndexChanged;
                
                // 绑定语音识别语言下拉框事件
                BindComboBoxProtectionEvents(cmbRecognitionLanguage);
                
                // 绑定悬浮窗位置下拉框事件
                BindComboBoxProtectionEvents(cmbFloatingPosition);
                
                // 加载当前热键设置
                LoadCurrentHotkeySettings();
                
                // 加载当前语音识别语言设置
                LoadCurrentRecognitionLanguageSettings();
                
                // 加载当前悬浮窗位置设置
                LoadCurrentFloatingPositionSettings();
                
                // 绑定开机自启动复选框事件
                chkLaunchAtLogin.CheckedChanged += ChkLaunchAtLogin_CheckedChanged;
                
                // 加载当前开机自启动设置
                LoadCurrentStartupSettings();
                
                // 加载并绑定音效复选框
                chkEnableSoundEffects.Checked = _settingsController.GetSoundEffectsEnabled();
                // Checked is assigned before this handler is attached, so loading the saved value
                // does not write it back; every later toggle is saved at once.
                chkEnableSoundEffects.CheckedChanged += (sender, e) => _settingsController.SetSoundEffectsEnabled(chkEnableSoundEffects.Checked);
                
                // 绑定检查更新按钮
                btnCheckUpdate.Click += async (sender, e) => await UpdateService.Shared.CheckForUpdatesAsync(true);
                
                // 初始化 Over Over 设置
                InitializeOverOverSettings();
                
                // Logged even if some inner steps failed, because those steps swallow their own
                // exceptions.
                _logger.LogInfo("设置界面初始化完成");
            }
            catch (Exception ex)
            {
                _logger.LogError($"初始化设置界面失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 更新热键下拉框选项
        /// </summary>
        private void UpdateHotkeyComboBoxItems()
        {
            // Selection handlers are attached after this runs, so clearing and refilling raises no
            // selection events.
            try
            {
                cmbGlobalHotkey.Items.Clear();
                // These strings must match GetHotkeyDisplayString and ParseHotkeyDisplayString
                // exactly; the combo box stores strings, and both conversions go through this
                // text.
                cmbGlobalHotkey.Items.AddRange(new object[] { "Fn", "RightCtrl", "LeftCtrl", "CapsLock", "LeftAlt", "RightAlt" });
                _logger.LogInfo("热键下拉框选项已更新");
            }
            catch (Exception ex)
            {
                _logger.LogError($"更新热键下拉框选项失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 初始化语音识别语言下拉框
        /// </summary>
        private void InitializeRecognitionLanguageComboBox()
        {
            // Combo item i and GetAllLanguages()[i] must stay aligned.
            // LoadCurrentRecognitionLanguageSettings and
            // CmbRecognitionLanguage_SelectedIndexChanged both index the list by SelectedIndex.
            try
            {
                cmbRecognitionLanguage.Items.Clear();
                
                // 获取所有支持的语言并显示在下拉框中
                var allLanguages = LanguageConfigManager.GetAllLanguages();
                foreach (var language in allLanguages)
                {
                    // Only DisplayText is stored; the language code is recovered later by
                    // position, not by text.
                    cmbRecognitionLanguage.Items.Add(language.DisplayText);
                }
                
                // The count comes from the list, which equals the number of items just added.
                _logger.LogInfo($"语音识别语言下拉框选项已更新，共 {allLanguages.Count} 种语言");
            }
            catch (Exception ex)
            {
                _logger.LogError($"初始化语音识别语言下拉框失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 获取热键的显示字符串
        /// </summary>
        private string GetHotkeyDisplayString(ConfigManager.HotkeyType hotkeyType)
        {
            // An enum value not listed falls back to "RightCtrl", so the combo always finds a
            // matching item.
            switch (hotkeyType)
            {
                case ConfigManager.HotkeyType.Fn:
                    return "Fn";
                case ConfigManager.HotkeyType.RightCtrl:
                    return "RightCtrl";
                case ConfigManager.HotkeyType.LeftCtrl:
                    return "LeftCtrl";
                case ConfigManager.HotkeyType.CapsLock:
                    return "CapsLock";
                case ConfigManager.HotkeyType.LeftAlt:
                    return "LeftAlt";
                case ConfigManager.HotkeyType.RightAlt:
                    return "RightAlt";
                default:
                    return "RightCtrl";
            }
        }
        
        /// <summary>
        /// 根据显示字符串获取热键类型
        /// </summary>
        private ConfigManager.HotkeyType ParseHotkeyDisplayString(string displayString)
        {
            // Unknown text maps to RightCtrl, mirroring the fallback in GetHotkeyDisplayString.
            switch (displayString)
            {
                case "Fn":
                    return ConfigManager.HotkeyType.Fn;
                case "RightCtrl":
                    return ConfigManager.HotkeyType.RightCtrl;
                case "LeftCtrl":
                    return ConfigManager.HotkeyType.LeftCtrl;
                case "CapsLock":
                    return ConfigManager.HotkeyType.CapsLock;
                case "LeftAlt":
                    return ConfigManager.HotkeyType.LeftAlt;
                case "RightAlt":
                    return ConfigManager.HotkeyType.RightAlt;
                default:
                    return ConfigManager.HotkeyType.RightCtrl;
            }
        }
        
        /// <summary>
        /// 加载当前热键设置
        /// </summary>
        private void LoadCurrentHotkeySettings()
        {
            try
            {
                // Example: a saved RightAlt becomes "RightAlt", and the loop below finds it at
                // index 5.
                var currentHotkeyType = _configManager.GetRecordingHotkeyType();
                var displayString = GetHotkeyDisplayString(currentHotkeyType);
                
                // 找到对应的索引并选中
                for (int i = 0; i < cmbGlobalHotkey.Items.Count; i++)
                {
                    // Compares by item text, so the order of the items in
                    // UpdateHotkeyComboBoxItems does not matter here.
                    if (cmbGlobalHotkey.Items[i].ToString() == displayString)
                    {
                        // Setting SelectedIndex here raises CmbGlobalHotkey_SelectedIndexChanged,
                        // which is already attached. That handler saves the same value back and
                        // shows the green confirmation note.
                        cmbGlobalHotkey.SelectedIndex = i;
                        break;
                    }
                }
                
                // 如果没有找到匹配项，默认选择第一个
                if (cmbGlobalHotkey.SelectedIndex == -1 && cmbGlobalHotkey.Items.Count > 0)
                {
                    // Reached only when the list has no matching text, for example if the items
                    // are changed without updating GetHotkeyDisplayString; index 0 is "Fn".
                    cmbGlobalHotkey.SelectedIndex = 0;
                }
                
                _logger.LogInfo($"当前热键设置已加载: {displayString} (类型: {currentHotkeyType})");
            }
            catch (Exception ex)
            {
                _logger.LogError($"加载热键设置失败: {ex.Message}");
                // 加载失败时默认选择第一个选项
                if (cmbGlobalHotkey.Items.Count > 0)
                {
                    // The fallback also raises the selection handler, so "Fn" is then written to
                    // the configuration.
                    cmbGlobalHotkey.SelectedIndex = 0;
                }
            }
        }
        
        /// <summary>
        /// 加载当前语音识别语言设置
        /// </summary>
        private void LoadCurrentRecognitionLanguageSettings()
        {
            try
            {
                // Matching is by language code against the full list, then the index is applied to
                // the combo box, relying on the two being in the same order.
                var currentLanguageCode = _configManager.GetRecognitionLanguageCode();
                var allLanguages = LanguageConfigManager.GetAllLanguages();
                
                // 找到对应的索引并选中
                for (int i = 0; i < allLanguages.Count; i++)
                {
                    if (allLanguages[i].Code == currentLanguageCode)
                    {
                        // This also raises CmbRecognitionLanguage_SelectedIndexChanged, which
                        // writes the same code back to the configuration.
                        cmbRecognitionLanguage.SelectedIndex = i;
                        break;
                    }
                }
                
                // 如果没有找到匹配项，默认选择第一个
                if (cmbRecognitionLanguage.SelectedIndex == -1 && cmbRecognitionLanguage.Items.Count > 0)
                {
                    // A saved code that is not in the list selects the first language, and the
                    // handler saves that language's code.
                    cmbRecognitionLanguage.SelectedIndex = 0;
                }
                
                _logger.LogInfo($"当前语音识别语言设置已加载: {currentLanguageCode}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"加载语音识别语言设置失败: {ex.Message}");
                // 加载失败时默认选择第一个选项
                if (cmbRecognitionLanguage.Items.Count > 0)
                {
                    // Only applied when items exist; if the combo box is empty, SelectedIndex
                    // stays -1.
                    cmbRecognitionLanguage.SelectedIndex = 0;
                }
            }
        }
        
        /// <summary>
        /// 初始化悬浮窗位置下拉框
        /// </summary>
        private void InitializeFloatingPositionComboBox()
        {
            try
            {
                // Clear discards whatever items the designer added. These six entries define the
                // index order that both position mappings below depend on.
                cmbFloatingPosition.Items.Clear();
                cmbFloatingPosition.Items.AddRange(new object[] { "左上", "上中", "右上", "左下", "下中", "右下" });
                _logger.LogInfo("悬浮窗位置下拉框选项已更新");
            }
            catch (Exception ex)
            {
                _logger.LogError($"初始化悬浮窗位置下拉框失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 加载当前悬浮窗位置设置
        /// </summary>
        private void LoadCurrentFloatingPositionSettings()
        {
            try
            {
                // Example: a saved "TopRight" maps to index 2, the third item "右上". Any string not
                // among the six keys selects index 4.
                var currentPosition = _configManager.GetFloatingWindowPosition();
                
                // 映射位置字符串到下拉框索引
                var positionMapping = new Dictionary<string, int>
                {
                    { "TopLeft", 0 },     // 左上
                    { "TopCenter", 1 },   // 上中
                    { "TopRight", 2 },    // 右上
                    { "BottomLeft", 3 },  // 左下
                    { "BottomCenter", 4 }, // 下中
                    { "BottomRight", 5 }  // 右下
                };
                
                // The selection handler is already attached, so this assignment saves the position
                // again and moves the floating window if it already exists; at startup it does not
                // yet exist.
                if (positionMapping.ContainsKey(currentPosition))
                {
                    cmbFloatingPosition.SelectedIndex = positionMapping[currentPosition];
                }
                else
                {
                    // 找不到匹配项时默认选择下中（中央底部）
                    cmbFloatingPosition.SelectedIndex = 4;
                }
                
                // The log shows the raw config string, even when it was unknown and index 4 was
                // used.
                _logger.LogInfo($"当前悬浮窗位置设置已加载: {currentPosition}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"加载悬浮窗位置设置失败: {ex.Message}");
                // 加载失败时默认选择下中（中央底部）
                if (cmbFloatingPosition.Items.Count > 0)
                {
                    // The fallback is index 4, BottomCenter, the same default used by
                    // InitializeFloatingWindowPosition.
                    cmbFloatingPosition.SelectedIndex = 4;
                }
            }
        }
        
        /// <summary>
        /// 初始化悬浮窗位置 - 应用程序启动时读取配置并设置悬浮窗位置
        /// </summary>
        private void InitializeFloatingWindowPosition()
        {
            // Called from InitializeCoreComponents after the floating window is shown. It applies
            // the saved anchor to the window itself, while LoadCurrentFloatingPositionSettings
            // only sets the combo box.
            try
            {
                _logger.LogInfo("===== 开始初始化悬浮窗位置 =====");
                // The size and location logs before and after let the log show whether SetPosition
                // moved or resized the window.
                _logger.LogInfo($"初始化前悬浮窗状态 - 大小: {_floatingWindow.Size}, 位置: {_floatingWindow.Location}");
                
                // 从配置读取悬浮窗位置
                var currentPosition = _configManager.GetFloatingWindowPosition();
                _logger.LogInfo($"从配置获取的位置: {currentPosition}");
                
                // 映射位置字符串到锚点枚举
                var positionMapping = new Dictionary<string, FloatingWindow.AnchorPoint>
                {
                    { "TopLeft", FloatingWindow.AnchorPoint.TopLeft },
                    { "TopCenter", FloatingWindow.AnchorPoint.TopCenter },
                    { "TopRight", FloatingWindow.AnchorPoint.TopRight },
                    { "BottomLeft", FloatingWindow.AnchorPoint.BottomLeft },
                    { "BottomCenter", FloatingWindow.AnchorPoint.BottomCenter },
                    { "BottomRight", FloatingWindow.AnchorPoint.BottomRight }
                };
                
                // The keys are the same six config strings used in
                // LoadCurrentFloatingPositionSettings and
                // CmbFloatingPosition_SelectedIndexChanged.
                if (positionMapping.ContainsKey(currentPosition))
                {
                    _logger.LogInfo($"找到匹配的锚点: {positionMapping[currentPosition]}");
                    // 设置悬浮窗位置
                    _floatingWindow.SetPosition(positionMapping[currentPosition]);
                    _logger.LogInfo($"悬浮窗位置已设置为: {currentPosition}");
                }
                else
                {
                    // An unknown or empty saved value falls through to BottomCenter but is not
                    // written back, so the config keeps its old value.
                    _logger.LogInfo($"未找到匹配的位置配置，使用默认位置: BottomCenter");
                    // 默认使用下中（中央底部）
                    _floatingWindow.SetPosition(FloatingWindow.AnchorPoint.BottomCenter);
                    _logger.LogInfo("悬浮窗位置已设置为默认值: BottomCenter");
                }
                
                _logger.LogInfo($"===== 悬浮窗位置初始化完成 ===== 最终状态 - 大小: {_floatingWindow.Size}, 位置: {_floatingWindow.Location}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"初始化悬浮窗位置失败: {ex.Message}");
                _logger.LogError($"错误堆栈: {ex.StackTrace}");
                // 出现异常时也使用默认位置
                _logger.LogInfo("使用默认位置: BottomCenter");
                // ?. is used because the exception may have come from _floatingWindow itself being
                // null.
                _floatingWindow?.SetPosition(FloatingWindow.AnchorPoint.BottomCenter);
            }
        }
        
        /// <summary>
        /// 热键选择变化事件处理
        /// </summary>
        private void CmbGlobalHotkey_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo box string is parsed to a HotkeyType, saved, and the hotkey manager is
            // told to reload. No restart is needed because the manager rereads the configuration.
            try
            {
                if (cmbGlobalHotkey.SelectedItem != null)
                {
                    var selectedDisplayString = cmbGlobalHotkey.SelectedItem.ToString();
                    var newHotkeyType = ParseHotkeyDisplayString(selectedDisplayString);
                    
                    // 保存到配置
                    _configManager.SetRecordingHotkeyType(newHotkeyType);
                    
                    // 立即生效 - 刷新热键管理器配置
                    if (_hotkeyManager != null)
                    {
                        // Skipped during settings load, because the manager is assigned later; the
                        // manager then reads the saved type when it initializes.
                        _hotkeyManager.RefreshHotkeyConfig();
                    }
                    
                    _logger.LogInfo($"热键设置已更新并立即生效: {selectedDisplayString}");
                    
                    // 显示成功提示
                    lblHotkeyNote.Text = $"热键已设置为: {selectedDisplayString}，立即生效！";
                    // Green means success; the orange restore colour and text below must match the
                    // designer's default note text.
                    lblHotkeyNote.ForeColor = Color.FromArgb(100, 200, 100); // 绿色表示成功
                    
                    // 3秒后恢复原始提示文本
                    var timer = new System.Windows.Forms.Timer();
                    timer.Interval = 3000;
                    timer.Tick += (s, args) => {
                        lblHotkeyNote.Text = "热键设置可以实时切换，无需重启应用程序。";
                        lblHotkeyNote.ForeColor = Color.FromArgb(255, 165, 0); // 恢复橙色
                        timer.Stop();
                        timer.Dispose();
                    };
                    timer.Start();
                }
            }
            catch (Exception ex)
            {
                // Save errors are shown in red in the note label rather than in a dialog, and the
                // label reverts after the same 3 seconds.
                _logger.LogError($"保存热键设置失败: {ex.Message}");
                
                // 显示错误提示
                lblHotkeyNote.Text = $"保存热键设置失败: {ex.Message}";
                lblHotkeyNote.ForeColor = Color.FromArgb(255, 100, 100); // 红色表示错误
                
                // 3秒后恢复原始提示文本
                var timer = new System.Windows.Forms.Timer();
                timer.Interval = 3000;
                timer.Tick += (s, args) => {
                    lblHotkeyNote.Text = "热键设置可以实时切换，无需重启应用程序。";
                    lblHotkeyNote.ForeColor = Color.FromArgb(255, 165, 0); // 恢复橙色
                    timer.Stop();
                    timer.Dispose();
                };
                timer.Start();
            }
        }
        
        /// <summary>
        /// 语音识别语言选择变化事件处理
        /// </summary>
        private void CmbRecognitionLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 while nothing is selected, for example right after
                // Items.Clear, and that case is ignored.
                if (cmbRecognitionLanguage.SelectedIndex >= 0)
                {
                    var allLanguages = LanguageConfigManager.GetAllLanguages();
                    // Guards against the combo box and the language list disagreeing in length; an
                    // index past the list's end is ignored without saving.
                    if (cmbRecognitionLanguage.SelectedIndex < allLanguages.Count)
                    {
                        var selectedLanguage = allLanguages[cmbRecognitionLanguage.SelectedIndex];
                        
                        // 保存到配置
                        _configManager.SetRecognitionLanguageCode(selectedLanguage.Code);
                        
                        _logger.LogInfo($"语音识别语言设置已更新: {selectedLanguage.Code} ({selectedLanguage.Title})");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"保存语音识别语言设置失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 悬浮窗位置选择变化事件处理
        /// </summary>
        private void CmbFloatingPosition_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Each index maps to both the config string that is saved and the anchor that is
                // applied at once; indices must follow the item order set in
                // InitializeFloatingPositionComboBox.
                if (cmbFloatingPosition.SelectedIndex >= 0)
                {
                    // 映射选择索引到位置值
                    var positionMapping = new Dictionary<int, (string config, FloatingWindow.AnchorPoint anchor)>
                    {
                        { 0, ("TopLeft", FloatingWindow.AnchorPoint.TopLeft) },     // 左上
                        { 1, ("TopCenter", FloatingWindow.AnchorPoint.TopCenter) },   // 上中
                        { 2, ("TopRight", FloatingWindow.AnchorPoint.TopRight) },   // 右上
                        { 3, ("BottomLeft", FloatingWindow.AnchorPoint.BottomLeft) }, // 左下
                        { 4, ("BottomCenter", FloatingWindow.AnchorPoint.BottomCenter) }, // 下中
                        { 5, ("BottomRight", FloatingWindow.AnchorPoint.BottomRight) }  // 右下
                    };
                    
                    // Indices above 5 have no entry and are ignored.
                    if (positionMapping.ContainsKey(cmbFloatingPosition.SelectedIndex))
                    {
                        var selectedPosition = positionMapping[cmbFloatingPosition.SelectedIndex];
                        
                        // 保存到配置
                        _configManager.SetFloatingWindowPosition(selectedPosition.config);
                        
                        // 立即更新悬浮窗位置
                        if (_floatingWindow != null)
                        {
                            // Moves the live window only after it exists; during settings load the
                            // value is only saved.
                            _floatingWindow.SetPosition(selectedPosition.anchor);
                        }
                        
                        _logger.LogInfo($"悬浮窗位置设置已更新: {selectedPosition.config}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"保存悬浮窗位置设置失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 热键下拉框展开事件处理
        /// </summary>
        private void CmbGlobalHotkey_DropDown(object sender, EventArgs e)
        {
            // The hotkey box sets the same shared flag as the boxes bound through
            // BindComboBoxProtectionEvents.
            _isComboBoxDroppedDown = true;
            _logger.LogInfo("热键下拉框已打开");
        }
        
        /// <summary>
        /// 热键下拉框关闭事件处理
        /// </summary>
        private void CmbGlobalHotkey_DropDownClosed(object sender, EventArgs e)
        {
            // Closing any one of these combo boxes clears the flag, whichever one opened it.
            _isComboBoxDroppedDown = false;
            _logger.LogInfo("热键下拉框已关闭");
        }
        
        /// <summary>
        /// 热键下拉框获得焦点事件处理
        /// </summary>
        private void CmbGlobalHotkey_Enter(object sender, EventArgs e)
        {
            // 获得焦点时记录日志
            _logger.LogInfo("热键下拉框获得焦点");
        }
        
        /// <summary>
        /// 热键下拉框失去焦点事件处理
        /// </summary>
        private void CmbGlobalHotkey_Leave(object sender, EventArgs e)
        {
            // 失去焦点时记录日志
            _logger.LogInfo("热键下拉框失去焦点");
        }
        
        /// <summary>
        /// 绑定下拉框保护事件
        /// </summary>
        private void BindComboBoxProtectionEvents(ComboBox comboBox)
        {
            // Used for the language and floating-position boxes; a null argument leaves nothing
            // bound.
            if (comboBox != null)
            {
                // 绑定下拉框展开/关闭事件
                comboBox.DropDown += (sender, e) => 
                {
                    // The box's Name is logged so the log shows which of the boxes sharing the
                    // flag changed it.
                    _isComboBoxDroppedDown = true;
                    _logger.LogInfo($"下拉控件 {comboBox.Name} 已打开");
                };
                
                comboBox.DropDownClosed += (sender, e) => 
                {
                    _isComboBoxDroppedDown = false;
                    _logger.LogInfo($"下拉控件 {comboBox.Name} 已关闭");
                };
            }
        }

        /// <summary>
        /// 绘制圆环进度条
        /// </summary>
        private void circularProgressPanel_Paint(object sender, PaintEventArgs e)
        {
            // The geometry is fixed: centre (150,150), radius 75, pen width 12, so the ring's
            // bounding rectangle is (75,75,150,150) inside the painted control.
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            
            // 圆环中心点和半径
            int centerX = 150;
            int centerY = 150;
            int radius = 75;
            // Pen width 12 is centred on the circle line, so the ring covers radii 69 to 81.
            int thickness = 12;
            
            // 绘制外圆环 - 背景圆环（带阴影效果）
            Rectangle outerCircleRect = new Rectangle(
                centerX - radius,
                centerY - radius,
                radius * 2,
                radius * 2
            );
            
            // 绘制阴影（稍微偏移的灰色圆环）
            using (Pen shadowPen = new Pen(Color.FromArgb(20, 0, 0, 0), thickness + 2))
            {
                shadowPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                shadowPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                // Same size as the ring, shifted 2 px right and down and drawn 2 px wider, with
                // alpha 20, so it shows as a faint shadow under the background ring.
                Rectangle shadowRect = new Rectangle(
                    centerX - radius + 2,
                    centerY - radius + 2,
                    radius * 2,
                    radius * 2
                );
                // Drawn before the background ring so the ring covers most of it.
                g.DrawEllipse(shadowPen, shadowRect);
            }
            
            // 绘制背景圆环（深色）
            using (Pen backgroundPen = new Pen(Color.FromArgb(45, 52, 67), thickness))
            {
                backgroundPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                backgroundPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                // The full dark track is always drawn, so the ring is visible even when
                // progressValue is 0.
                g.DrawEllipse(backgroundPen, outerCircleRect);
            }
            
            // 绘制进度圆环 - 根据进度计算角度（带渐变效果）
            if (progressValue > 0)
            {
                using (System.Drawing.Drawing2D.GraphicsPath progressPath = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    // 从12点钟方向开始，顺时针绘制
                    float sweepAngle = 360f * progressValue;
                    progressPath.AddArc(outerCircleRect, -90, sweepAngle);
                    
                    // 绘制主进度圆环（渐变蓝色）
                    using (System.Drawing.Drawing2D.LinearGradientBrush progressBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                        new Point(centerX - radius, centerY - radius),
                        new Point(centerX + radius, centerY + radius),
                        Color.FromArgb(74, 144, 226),
                        Color.FromArgb(116, 185, 255)
                    ))
                    using (Pen progressPen = new Pen(progressBrush, thickness))
                    {
                        // Round caps make both ends of the arc rounded rather than square.
                        progressPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                        progressPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                        // The gradient runs diagonally from (75,75) to (225,225), so the arc
                        // lightens toward the lower right whatever its length.
                        g.DrawArc(progressPen, outerCircleRect, -90, sweepAngle);
                    }
                }
                
                // 绘制进度端点的光效
                float endAngle = -90f + 360f * progressValue;
                float endX = centerX + (float)(radius * Math.Cos(endAngle * Math.PI / 180));
                float endY = centerY + (float)(radius * Math.Sin(endAngle * Math.PI / 180));
                
                using (var path = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    // A 12 px circle centred on the arc's end point, the same diameter as the
                    // ring's thickness.
                    path.AddEllipse(endX - 6, endY - 6, 12, 12);
                    
                    using (System.Drawing.Drawing2D.PathGradientBrush glowBrush = new System.Drawing.Drawing2D.PathGradientBrush(path))
                    {
                        // The centre is semi-transparent light blue fading to Transparent at the
                        // edge, giving a soft glow at the tip.
                        glowBrush.CenterColor = Color.FromArgb(120, 116, 185, 255);
                        glowBrush.SurroundColors = new Color[] { Color.Transparent };
                        g.FillEllipse(glowBrush, endX - 6, endY - 6, 12, 12);
                    }
                }
            }
        }

        #endregion

        #region 用户信息相关方法

        /// <summary>
        /// 用户信息点击事件处理
        /// </summary>
        private void lblUserInfo_Click(object sender, EventArgs e)
        {
            // The stored phone number is the login marker: if one is present, the click offers
            // logout; if not, it opens the login dialog.
            try
            {
                // 获取当前登录状态
                var currentPhone = _configManager.GetUserPhone();
                
                // An empty string counts as logged out, which is exactly what LogoutUser stores.
                if (!string.IsNullOrEmpty(currentPhone))
                {
                    // 用户已登录，显示退出登录选项
                    var result = MessageBox.Show($"当前已登录用户: {currentPhone}\n\n是否要退出登录？", 
                        "用户信息", 
                        MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Question);
                    
                    // Only an explicit Yes logs out; No or closing the box leaves the session
                    // untouched.
                    if (result == DialogResult.Yes)
                    {
                        // 退出登录
                        LogoutUser();
                    }
                }
                else
                {
                    // 用户未登录，显示登录对话框
                    _isLoginDialogShowing = true;
                    try
                    {
                        // ShowDialog(this) is modal and owned by this window. The using block
                        // disposes the dialog after it closes.
                        using (var loginDialog = new LoginDialog.LoginDialog())
                        {
                            // Both conditions are required: the dialog must return OK and must
                            // report success through LoginSuccessful.
                            if (loginDialog.ShowDialog(this) == DialogResult.OK && loginDialog.LoginSuccessful)
                            {
                                // 登录成功，更新用户信息显示
                                UpdateUserInfo();
                                // 刷新仪表盘数据
                                RefreshDashboardData();
                            }
                        }
                    }
                    finally
                    {
                        // The finally block resets the flag even if the dialog throws.
                        _isLoginDialogShowing = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from either path reach the user as a dialog, not just the log.
                _logger.LogError($"处理用户信息点击事件失败: {ex.Message}");
                MessageBox.Show($"操作失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 更新用户信息显示
        /// </summary>
        private void UpdateUserInfo()
        {
            try
            {
                // The label shows the masked number in green when logged in, and grey "未登录"
                // otherwise or on error.
                var currentPhone = _configManager.GetUserPhone();
                if (!string.IsNullOrEmpty(currentPhone))
                {
                    // 显示脱敏后的手机号
                    var maskedPhone = MaskPhoneNumber(currentPhone);
                    lblUserInfo.Text = $"用户: {maskedPhone}";
                    lblUserInfo.ForeColor = Color.FromArgb(100, 200, 100); // 绿色表示已登录
                }
                else
                {
                    lblUserInfo.Text = "用户: 未登录";
                    lblUserInfo.ForeColor = Color.FromArgb(150, 150, 150); // 灰色表示未登录
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"更新用户信息显示失败: {ex.Message}");
                // The fallback matches the logged-out display, so a config read error looks like
                // being logged out.
                lblUserInfo.Text = "用户: 未登录";
                lblUserInfo.ForeColor = Color.FromArgb(150, 150, 150);
            }
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        private void LogoutUser()
        {
            // The stored login data is cleared to empty strings rather than removed.
            // UpdateUserInfo and RefreshDashboardData treat empty as logged out.
            try
            {
                // 清除登录信息
                _configManager.SetUserPhone("");
                _configManager.SetJWTToken("");
                // The last-login time is cleared by its raw config path, since it has no typed
                // setter.
                _configManager.SetValue("/user/last_login_time", "");
                
                // 更新UI
                UpdateUserInfo();
                // Resets every dashboard field and redraws, so no account data stays on screen
                // after logout.
                ClearDashboardData();
            }
            catch (Exception ex)
            {
                _logger.LogError($"退出登录失败: {ex.Message}");
                MessageBox.Show($"退出登录失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 手机号脱敏显示
        /// </summary>
        private string MaskPhoneNumber(string phoneNumber)
        {
            // Numbers shorter than 7 characters are shown unmasked. Example: "12345678901" becomes
            // "123****8901"; a 7-character "1234567" becomes "123****4567", since the first 3 and
            // last 4 characters do not overlap.
            if (string.IsNullOrEmpty(phoneNumber) || phoneNumber.Length < 7)
                return phoneNumber;
                
            // 保留前3位和后4位，中间用*替代
            return phoneNumber.Substring(0, 3) + "****" + phoneNumber.Substring(phoneNumber.Length - 4);
        }

        #endregion
        
        #region 数据刷新和UI更新方法
        
        /// <summary>
        /// 刷新仪表盘数据
        /// </summary>
        private async Task RefreshDashboardData()
        {
            // This method may run on the UI thread (refresh button) or on a thread-pool thread
            // (startup), so every control update below is marshalled through BeginInvoke or
            // Invoke.
            try
            {
                var currentPhone = _configManager.GetUserPhone();
                // Without a stored phone number no request is made and the dashboard is zeroed.
                if (string.IsNullOrEmpty(currentPhone))
                {
                    // 未登录，清空数据
                    ClearDashboardData();
                    return;
                }

                _logger.LogInfo("开始获取用户信息...");
                // 获取用户信息（包含转写字数和邀请信息）
                var user = await _authService.GetUserInfoV2Async();
                // A null user changes nothing, so the previous values stay displayed.
                if (user != null)
                {
                    // 更新数据
                    wordsTotal = user.GenerateWordsTotal ?? 0;
                    
                    // 更新邀请码信息
                    inviteCode = user.Invite?.Code;
                    inviteCodeInviteTotals = user.Invite?.TotalInvites ?? 0;
                    
                    _logger.LogInfo($"获取到用户数据 - 总字数: {wordsTotal}, 邀请码: {inviteCode}, 邀请总数: {inviteCodeInviteTotals}");

                    // 更新订阅信息
                    if (user.Vip2 != null)
                    {
                        subscriptionEndTime = user.Vip2.EndTime;
                        subscriptionStatus = user.Vip2.Status;
                        // ToLower makes the comparison case-insensitive: "ACTIVE" or "Active" both
                        // count as active.
                        isSubscriptionActive = !string.IsNullOrEmpty(subscriptionStatus) && 
                                               subscriptionStatus.ToLower() == "active";
                    }
                    else
                    {
                        subscriptionEndTime = null;
                        subscriptionStatus = null;
                        isSubscriptionActive = false;
                    }

                    // 更新UI - 在UI线程中执行
                    if (this.IsHandleCreated && !this.IsDisposed)
                    {
                        // BeginInvoke queues the update without waiting, so a refresh started from
                        // the thread pool does not block on the UI thread.
                        this.BeginInvoke(new Action(() => {
                            UpdateDashboardUI();
                        }));
                    }
                    // Logged after queuing the update, so it can appear before the labels actually
                    // change.
                    _logger.LogInfo("仪表盘数据刷新成功");
                }
            }
            catch (APIResponseException ex) when (ex.ErrorType == APIResponseErrorType.Unauthorized && ex.ErrorCode == 401)
            {
                _logger.LogWarning("用户认证失败，可能需要重新登录");
                // 认证失败时清空数据；启动时的刷新在线程池线程上运行，退出登录会更新控件，须回到UI线程
                if (this.InvokeRequired)
                {
                    // Invoke waits for LogoutUser to finish on the UI thread, so the controls are
                    // cleared before the refresh task ends.
                    this.Invoke(new Action(LogoutUser));
                }
                else
                {
                    LogoutUser();
                }
            }
            catch (Exception ex)
            {
                // Network and server errors leave the current dashboard values untouched.
                _logger.LogError($"刷新仪表盘数据失败: {ex.Message}");
                // 保留现有数据，不清空
            }
        }

        /// <summary>
        /// 更新仪表盘UI显示
        /// </summary>
        private void UpdateDashboardUI()
        {
            // Safe to call from any thread: off the UI thread it re-enters itself through Invoke,
            // and when the window has no handle or is disposed it does nothing.
            try
            {
                // 确保在UI线程中执行
                if (this.InvokeRequired)
                {
                    if (this.IsHandleCreated && !this.IsDisposed)
                    {
                        // Invoke is synchronous, so the calling thread waits until the labels are
                        // updated.
                        this.Invoke(new Action(UpdateDashboardUI));
                    }
                    return;
                }

                _logger.LogInfo($"更新UI - 转写字数: {wordsTotal}");

                // 更新累计转写字数
                lblWordCountValue.Text = $"{wordsTotal}";
                
                // 更新订阅状态显示
                UpdateSubscriptionStatusDisplay();
                _logger.LogInfo("仪表盘UI更新完成");
            }
            catch (Exception ex)
            {
                _logger.LogError($"更新仪表盘UI失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 清空仪表盘数据
        /// </summary>
        private void ClearDashboardData()
        {
            // All account fields go back to their initial values and the UI is redrawn, which
            // UpdateDashboardUI marshals to the UI thread if needed.
            try
            {
                // 清空数据
                totalTime = 0;
                usedTime = 0;
                remainingTime = 0;
                wordsTotal = 0;
                inviteCode = null;
                inviteCodeInviteTotals = 0;
                // Resetting progressValue to 0 makes the ring paint only its background track on
                // its next repaint.
                progressValue = 0f;
                
                // 清空订阅信息
                subscriptionEndTime = null;
                subscriptionStatus = null;
                isSubscriptionActive = false;
                
                // 更新UI
                UpdateDashboardUI();
                
                _logger.LogInfo("仪表盘数据已清空");
            }
            catch (Exception ex)
            {
                _logger.LogError($"清空仪表盘数据失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 更新订阅状态显示
        /// </summary>
        private void UpdateSubscriptionStatusDisplay()
        {
            // The text and colour both come from the raw status string, so "expired" shows red
            // "已过期" even though isSubscriptionActive is false.
            try
            {
                // 根据订阅状态设置显示文本和颜色
                string statusText = GetSubscriptionStatusText(subscriptionStatus);
                Color statusColor = GetSubscriptionStatusColor(subscriptionStatus);
                
                lblSubscriptionStatus.Text = statusText;
                lblSubscriptionStatus.ForeColor = statusColor;
                
                // 如果有订阅结束时间，显示到期时间
                if (!string.IsNullOrEmpty(subscriptionEndTime) && isSubscriptionActive)
                {
                    // TryParse uses the current culture. A parseable value shows as a date only,
                    // for example "到期时间: 2030-01-31"; anything else shows "未知".
                    if (DateTime.TryParse(subscriptionEndTime, out DateTime endDateTime))
                    {
                        lblSubscriptionEndTime.Text = $"到期时间: {endDateTime:yyyy-MM-dd}";
                    }
                    else
                    {
                        lblSubscriptionEndTime.Text = "到期时间: 未知";
                    }
                    // The end-time label appears only for an active subscription with a non-empty
                    // end time; every other case hides it and empties its text.
                    lblSubscriptionEndTime.Visible = true;
                }
                else
                {
                    lblSubscriptionEndTime.Text = "";
                    lblSubscriptionEndTime.Visible = false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"更新订阅状态显示失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 获取订阅状态显示文本
        /// </summary>
        private string GetSubscriptionStatusText(string status)
        {
            // Null or empty and any unknown status all read "未激活", so the label never shows raw
            // server text.
            if (string.IsNullOrEmpty(status))
            {
                return "未激活";
            }

            // Comparison is on the lower-cased status, so the server's capitalisation does not
            // matter.
            switch (status.ToLower())
            {
                case "active":
                    return "已激活";
                case "expired":
                    return "已过期";
                case "cancelled":
                    return "已取消";
                default:
                    return "未激活";
            }
        }

        /// <summary>
        /// 获取订阅状态颜色
        /// </summary>
        private Color GetSubscriptionStatusColor(string status)
        {
            // The colours follow the same cases as GetSubscriptionStatusText: green for active,
            // red for expired, orange for cancelled, grey otherwise.
            if (string.IsNullOrEmpty(status))
            {
                return Color.FromArgb(150, 150, 150); // 灰色
            }

            switch (status.ToLower())
            {
                case "active":
                    return Color.FromArgb(76, 175, 80); // 绿色
                case "expired":
                    return Color.FromArgb(244, 67, 54); // 红色
                case "cancelled":
                    return Color.FromArgb(255, 152, 0); // 橙色
                default:
                    return Color.FromArgb(150, 150, 150); // 灰色
            }
        }

        /// <summary>
        /// 充值按钮点击事件
        /// </summary>
        private void btnRecharge_Click(object sender, EventArgs e)
        {
            // UseShellExecute = true makes the operating system open the URL in the default
            // browser. Without it, Process.Start would try to run the URL as a program and fail.
            try
            {
                // 打开充值页面
                string rechargeUrl = "https://wisper.example/recharge.html";
                
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = rechargeUrl,
                    UseShellExecute = true
                });
                
                _logger.LogInfo("已打开充值页面");
            }
            catch (Exception ex)
            {
                _logger.LogError($"打开充值页面失败: {ex.Message}");
                // A failure to launch the browser becomes a warning dialog, not an error.
                MessageBox.Show("无法打开充值页面，请稍后重试。", "提示", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 使用文档链接点击事件
        /// </summary>
        private void lnkDocumentation_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link is opened with the same shell-execute approach as the recharge page.
            try
            {
                // 打开使用文档页面
                string docUrl = "https://docs.example/wiki/usage";
                
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = docUrl,
                    UseShellExecute = true
                });
                
                // 设置链接为已访问状态
                lnkDocumentation.LinkVisited = true;
                
                _logger.LogInfo("已打开使用文档");
            }
            catch (Exception ex)
            {
                _logger.LogError($"打开使用文档失败: {ex.Message}");
                MessageBox.Show("无法打开使用文档，请稍后重试。", "提示", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        
        /// <summary>
        /// 刷新按钮点击事件
        /// </summary>
        private async void btnRefreshDashboard_Click(object sender, EventArgs e)
        {
            // The button is disabled while the request runs, so repeated clicks cannot start
            // overlapping refreshes from this button.
            try
            {
                // 禁用按钮防止重复点击
                btnRefreshDashboard.Enabled = false;
                btnRefreshDashboard.Text = "刷新中...";
                
                _logger.LogInfo("手动刷新仪表盘数据");
                // RefreshDashboardData catches its own exceptions, so this catch sees only what
                // escapes it.
                await RefreshDashboardData();
            }
            catch (Exception ex)
            {
                _logger.LogError($"刷新仪表盘数据失败: {ex.Message}");
                MessageBox.Show("刷新数据失败，请稍后重试。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // 恢复按钮状态
                btnRefreshDashboard.Enabled = true;
                // The finally block restores the button after success or failure; the text must
                // match the designer's text.
                btnRefreshDashboard.Text = "🔄 刷新";
            }
        }

        #endregion

        #region 工具方法

        /// <summary>
        /// 格式化时间显示
        /// </summary>
        private string FormatTime(ulong seconds)
        {
            // Zero returns "0小时"; otherwise whole hours and leftover minutes are shown and
            // leftover seconds are dropped.
            if (seconds == 0)
                return "0小时";

            // Example: 3725 seconds gives hours = 1 and minutes = (3725 % 3600) / 60 = 2, so
            // "1小时2分钟"; 59 seconds gives "0分钟".
            ulong hours = seconds / 3600;
            ulong minutes = (seconds % 3600) / 60;

            if (hours > 0)
            {
                return $"{hours}小时{minutes}分钟";
            }
            else
            {
                return $"{minutes}分钟";
            }
        }

        #endregion

        #region 系统托盘相关方法

        /// <summary>
        /// 初始化系统托盘
        /// </summary>
        private void InitializeSystemTray()
        {
            // The tray's two events are bound before the icon is shown, so a click on a freshly
            // shown icon is always handled.
            try
            {
                // 绑定事件
                _trayManager.ShowMainWindow += OnTrayShowMainWindow;
                // Exit from the tray is the only path shown here that sets _isReallyClosing.
                _trayManager.ExitApplication += OnTrayExitApplication;
                
                // 显示托盘图标
                _trayManager.Show();
                
                _logger.LogInfo("系统托盘初始化完成");
            }
            catch (Exception ex)
            {
                _logger.LogError($"初始化系统托盘失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 托盘显示主窗口事件处理
        /// </summary>
        private void OnTrayShowMainWindow(object sender, EventArgs e)
        {
            // Show, then restore from minimized, then raise and focus; this brings the window back
            // whether it was hidden by OnFormClosing or minimized.
            try
            {
                this.Show();
                this.WindowState = FormWindowState.Normal;
                this.BringToFront();
                this.Activate();
                _logger.LogInfo("从托盘恢复主窗口");
            }
            catch (Exception ex)
            {
                _logger.LogError($"从托盘恢复主窗口失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 托盘退出应用程序事件处理
        /// </summary>
        private void OnTrayExitApplication(object sender, EventArgs e)
        {
            // The flag must be set before Application.Exit. Application.Exit closes the form, and
            // OnFormClosing lets the close through only when this flag is true.
            try
            {
                _logger.LogInfo("用户通过托盘退出应用程序");
                
                // 设置真正关闭标志，允许程序退出
                _isReallyClosing = true;
                
                // 清理资源
                CleanupCoreComponents();
                // The tray icon is disposed here, so it disappears before the process ends.
                _trayManager?.Dispose();
                
                // 退出应用程序
                Application.Exit();
            }
            catch (Exception ex)
            {
                _logger.LogError($"退出应用程序失败: {ex.Message}");
                // Exit is attempted even after a cleanup error.
                Application.Exit(); // 确保程序能够退出
            }
        }

        /// <summary>
        /// 重写窗口关闭事件 - 用户关闭时隐藏到托盘而不是关闭
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The close button hides the window instead of closing it. Recording, hotkeys and the
            // floating window keep running in the background.
            try
            {
                // 真正关闭时直接交给基类处理
                if (_isReallyClosing)
                {
                    // Once the tray exit has set the flag, closing follows the normal Form
                    // behaviour.
                    base.OnFormClosing(e);
                    return;
                }

                // 用户关闭窗口时隐藏到托盘
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    // 取消关闭操作
                    e.Cancel = true;
                    
                    // 隐藏主窗口
                    this.Hide();
                    
                    // 显示托盘提示
                    _trayManager?.ShowNotification(
                        "Wisper", 
                        "应用程序已最小化到系统托盘", 
                        ToolTipIcon.Info, 
                        3000
                    );
                    
                    _logger.LogInfo("主窗口已隐藏到托盘，核心功能继续运行");
                    return;
                }

                base.OnFormClosing(e);
            }
            catch (Exception ex)
            {
                _logger.LogError($"处理窗口关闭事件失败: {ex.Message}");
                // On error the close is handed to the base class, so an exception here can never
                // block closing.
                base.OnFormClosing(e);
            }
        }

        /// <summary>
        /// 重写窗口已关闭事件 - 清理资源
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // 只有在真正关闭时才清理资源
            if (_isReallyClosing)
            {
                // Cleanup runs only on a real exit; a hide-to-tray never reaches OnFormClosed
                // because the close was cancelled.
                CleanupCoreComponents();
            }

            base.OnFormClosed(e);
        }
        #endregion

        #region 核心功能组件初始化
        
        /// <summary>
        /// 初始化核心功能组件
        /// </summary>
        private void InitializeCoreComponents()
        {
            // Runs last in InitializeUI, after the settings controls exist. The settings handlers
            // check _hotkeyManager and _floatingWindow for null because they run before this.
            try
            {
                _logger.LogInfo("===== 开始初始化核心功能组件 =====");
                
                // 先初始化核心组件
                _audioRecorder = AudioRecorder.Shared;
                _qasrService = QASRService.Shared;
                _textInputManager = TextInputManager.Shared;
                _hotkeyManager = ExtendedHotkeyManager.Shared;
                _soundEffectPlayer = SoundEffectPlayer.Shared;
                
                // 初始化悬浮窗
                _logger.LogInfo("准备初始化悬浮窗");
                // The floating window is a singleton and is shown before positioning, so
                // SetPosition works on a window that already has its real size.
                _floatingWindow = FloatingWindow.FloatingWindow.Instance;
                _logger.LogInfo("悬浮窗实例获取完成，准备显示悬浮窗");
                
                // 显示悬浮窗
                _logger.LogInfo($"显示前悬浮窗状态 - 大小: {_floatingWindow.Size}, 位置: {_floatingWindow.Location}, 可见: {_floatingWindow.Visible}");
                _floatingWindow.Show();
                _logger.LogInfo("悬浮窗显示完成");
                _logger.LogInfo($"显示后悬浮窗状态 - 大小: {_floatingWindow.Size}, 位置: {_floatingWindow.Location}, 可见: {_floatingWindow.Visible}");
                
                // 初始化悬浮窗位置（从配置读取）
                _logger.LogInfo("准备初始化悬浮窗位置");
                InitializeFloatingWindowPosition();
                _logger.LogInfo($"位置初始化后悬浮窗状态 - 大小: {_floatingWindow.Size}, 位置: {_floatingWindow.Location}");
                
                // 设置音频采样回调到音频录制器
                _audioRecorder.OnAudioSamplesReceived = OnAudioSamplesReceived;
                
                // 初始化热键管理器
                _logger.LogInfo("准备初始化热键管理器...");
                // If Initialize returns false, no hotkey events are bound, and recording can never
                // be triggered by a key.
                bool hotkeyInitResult = _hotkeyManager.Initialize();
                _logger.LogInfo($"热键管理器初始化结果: {hotkeyInitResult}");
                
                if (hotkeyInitResult)
                {
                    _logger.LogInfo("热键管理器初始化成功，开始注册事件");
                    
                    // 绑定热键事件
                    _hotkeyManager.OnFnKeyDown += OnFnKeyDown;
                    // These two handlers form the whole push-to-talk cycle: down starts recording,
                    // up stops it and starts recognition.
                    _hotkeyManager.OnFnKeyUp += OnFnKeyUp;
                    
                    _logger.LogInfo("热键事件已注册");
                    
                    // 注册Fn键为录音热键（调用一次即可）
                    bool fnRegistered = _hotkeyManager.RegisterFnAsRecordingHotkey();
                    // The result is only logged; a false value does not undo the event bindings
                    // above.
                    _logger.LogInfo($"Fn键注册结果: {fnRegistered}");
                    
                    // 热键监听已经在Initialize中启动，无需重复调用Start()
                    _logger.LogInfo("热键管理器完全初始化成功，现在可以按Apps键测试");
                }
                else
                {
                    _logger.LogError("热键管理器初始化失败");
                    // A hotkey failure only warns; the rest of the window still works.
                    MessageBox.Show("热键功能初始化失败，录音功能可能无法正常使用。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                
                _logger.LogInfo($"===== 核心功能组件初始化完成 ===== 悬浮窗最终状态 - 大小: {_floatingWindow.Size}, 位置: {_floatingWindow.Location}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"初始化核心功能组件失败: {ex.Message}");
                _logger.LogError($"错误堆栈: {ex.StackTrace}");
                // Any exception is shown in a dialog, and the components assigned before the
                // failure stay assigned.
                MessageBox.Show($"初始化核心功能失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// 清理核心功能组件
        /// </summary>
        private void CleanupCoreComponents()
        {
            // Stops an active recording first, so the recorder is not disposed while it is
            // writing.
            try
            {
                _logger.LogInfo("开始清理核心功能组件...");
                
                // 停止录音
                if (_isRecording)
                {
                    StopRecording();
                }
                
                // 停止并清理组件
                _audioRecorder?.Dispose();
                // The hotkey manager is stopped before it is disposed, so no key event arrives
                // into a disposed object.
                _hotkeyManager?.Stop();
                _hotkeyManager?.Dispose();
                // The floating window is only hidden, not disposed.
                _floatingWindow?.Hide();
                
                _logger.LogInfo("核心功能组件清理完成");
            }
            catch (Exception ex)
            {
                _logger.LogError($"清理核心功能组件失败: {ex.Message}");
            }
        }
        
        #endregion
        
        #region 核心功能事件处理
        
        /// <summary>
        /// Fn键按下事件处理
        /// </summary>
        private void OnFnKeyDown()
        {
            // Runs once per hotkey press. Repeated key-down events while recording, such as
            // keyboard auto-repeat, return early because _isRecording is already true.
            try
            {
                _logger.LogInfo("检测到Fn键按下");
                
                // 如果正在录音，忽略重复按键
                if (_isRecording)
                {
                    _logger.LogWarning("已经在录音中，忽略重复按键");
                    return;
                }
                
                // 播放按键音效
                _soundEffectPlayer?.PlayHotkeySound();
                
                // 检查识别模式
                var recognitionMode = GetRecognitionMode();
                
                // The mode comes from config and defaults to "traditional". Only a mode other than
                // "realtime" starts a recording here; "realtime" does nothing in this handler.
                if (recognitionMode != "realtime")
                {
                    // 传统模式：按下开始录音
                    _logger.LogInfo("使用传统录音模式");
                    StartRecording();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"处理热键按下事件失败: {ex.Message}\n堆栈跟踪: {ex.StackTrace}");
            }
        }
        
        /// <summary>
        /// Fn键松开事件处理
        /// </summary>
        private void OnFnKeyUp()
        {
            try
            {
                // Recognition starts only if a recording is actually running, so a key-up without
                // a matching successful start is ignored.
                _logger.LogInfo("检测到Fn键松开");
                
                if (_isRecording)
                {
                    // 传统模式：停止录音并开始识别
                    _logger.LogInfo("停止传统录音并开始识别");
                    // The order matters: StopRecording must finish the file before
                    // StartRecognition reads it. StartRecognition is async void, so this handler
                    // returns without waiting for the result.
                    StopRecording();
                    StartRecognition();
                }
                else
                {
                    _logger.LogWarning("当前没有在录音，忽略热键松开");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"处理热键松开事件失败: {ex.Message}\n堆栈跟踪: {ex.StackTrace}");
            }
        }
        
        /// <summary>
        /// 开始录音
        /// </summary>
        private void StartRecording()
        {
            // On success, _isRecording is true and _currentRecordingPath holds the file being
            // written; on failure, both are cleared.
            try
            {
                _logger.LogInfo("===== 开始StartRecording方法 =====");
                _logger.LogInfo($"录音前悬浮窗状态 - 大小: {_floatingWindow?.Size}, 位置: {_floatingWindow?.Location}");
                
                // 清理录音缓存目录中超过10个的文件
                AudioRecorder.CleanupOldAudioFiles(10);
                
                // 生成录音文件路径
                _currentRecordingPath = AudioRecorder.GenerateAudioFilePath();
                _logger.LogInfo($"录音文件路径: {_currentRecordingPath}");
                
                // 显示悬浮窗并开始波纹动效
                _logger.LogInfo("准备调用悬浮窗EnsureVisible方法");
                _logger.LogInfo($"EnsureVisible前悬浮窗状态 - 大小: {_floatingWindow?.Size}, 位置: {_floatingWindow?.Location}");
                // The floating window is made visible before recording starts, so it is on screen
                // when the waveform begins.
                _floatingWindow?.EnsureVisible();
                _logger.LogInfo("悬浮窗EnsureVisible方法调用完成");
                _logger.LogInfo($"EnsureVisible后悬浮窗状态 - 大小: {_floatingWindow?.Size}, 位置: {_floatingWindow?.Location}");
                
                _logger.LogInfo("准备开始录音");
                // 开始录音
                if (_audioRecorder.StartRecording(_currentRecordingPath))
                {
                    // _isRecording is set only after the recorder confirms it started, so
                    // OnFnKeyUp and OnAudioSamplesReceived never act on a failed start.
                    _isRecording = true;
                    _logger.LogInfo("录音器启动成功，准备调用悬浮窗StartRecording方法");
                    _logger.LogInfo($"StartRecording前悬浮窗状态 - 大小: {_floatingWindow?.Size}, 位置: {_floatingWindow?.Location}");
                    _floatingWindow?.StartRecording();
                    _logger.LogInfo("悬浮窗StartRecording方法调用完成");
                    _logger.LogInfo($"StartRecording后悬浮窗状态 - 大小: {_floatingWindow?.Size}, 位置: {_floatingWindow?.Location}");
                    _logger.LogInfo($"===== 录音开始成功 ===== 悬浮窗最终状态 - 大小: {_floatingWindow?.Size}, 位置: {_floatingWindow?.Location}");
                }
                else
                {
                    _logger.LogError("录音开始失败");
                    // Clearing the path makes a later StartRecognition return early instead of
                    // reading a file that was never written.
                    _currentRecordingPath = null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"开始录音失败: {ex.Message}\n堆栈跟踪: {ex.StackTrace}");
                _currentRecordingPath = null;
                _isRecording = false;
            }
        }
        
        /// <summary>
        /// 停止录音
        /// </summary>
        private void StopRecording()
        {
            // Returns early when not recording, so calling it twice is harmless.
            try
            {
                if (!_isRecording)
                    return;

                // 停止录音
                var stopResult = _audioRecorder.StopRecording();
                // Cleared right after the stop call, so OnAudioSamplesReceived stops forwarding
                // samples.
                _isRecording = false;
                
                // A non-empty result means the file was finalised. An empty or null result clears
                // the path, so the StartRecognition that follows returns at its first check.
                if (!string.IsNullOrEmpty(stopResult))
                {
                    _logger.LogInfo($"录音停止成功: {stopResult}");
                }
                else
                {
                    _logger.LogError("录音停止失败");
                    _currentRecordingPath = null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"停止录音失败: {ex.Message}");
                _isRecording = false;
                // On an exception the path is cleared as well, so no recognition runs on a partly
                // written file.
                _currentRecordingPath = null;
            }
        }
        
        /// <summary>
        /// 开始语音识别
        /// </summary>
        private async void StartRecognition()
        {
            // Async void because it is started from the hotkey handler without awaiting. Every
            // exception is therefore caught here; none should escape.
            _logger.LogInfo("[StartRecognition] ========== 开始语音识别流程 ==========");
            // 本次识别的录音路径：识别期间可能已开始新的录音
            string recordingPath = _currentRecordingPath;

            try
            {

                if (string.IsNullOrEmpty(_currentRecordingPath))
                {
                    _logger.LogError("录音文件路径为空，无法开始识别");
                    return;
                }

                // 读取录音文件
                byte[] audioData = _audioRecorder.ReadAudioFile(_currentRecordingPath);
                // Fewer than 1024 bytes, for example a very short tap of the key, skips the
                // request. The floating window is still told to finish so its animation does not
                // hang.
                if (audioData == null || audioData.Length < 1024) // 至少1KB
                {
                    _logger.LogInfo($"音频文件太小({audioData?.Length ?? 0} bytes)，跳过识别");
                    _floatingWindow?.FinishRecognizing();
                    return;
                }

                // 设置正在识别状态
                _isRecognizing = true;
                
                // 显示识别加载动画
                _floatingWindow?.StartRecognizing();
                
                _logger.LogInfo("开始语音识别...");

                // 获取前台应用信息
                var frontApp = _textInputManager.GetForegroundAppInfo();
                if (frontApp != null)
                {
                    _logger.LogInfo($"当前前台应用: {frontApp.ProcessName} - {frontApp.WindowTitle}");
                }

                // 获取设置页选择的识别语言
                var outLanguageConfig = _configManager.GetRecognitionLanguageCode();
                // "default" or an empty setting means no language is sent (null); any other code
                // is passed through as the output language.
                var outLanguage = (outLanguageConfig == "default" || string.IsNullOrEmpty(outLanguageConfig)) ? null : outLanguageConfig;
                _logger.LogInfo($"outLanguage: {outLanguage ?? "null"}");

                // 判断是否启用 Over Over 功能（开启则传 true，否则不传）
                bool enableOverOver = _configManager.GetEnableOverOver();
                string overOverKeyType = _configManager.GetOverOverKeyType();
                _logger.LogInfo($"[OverOver] 配置状态 - 启用: {enableOverOver}, 按键类型: {overOverKeyType}");
                _logger.LogInfo($"[OverOver] 发送识别请求 - OverOver参数: {(enableOverOver ? "true" : "null")}");

                // 调用语音识别API
                var response = await _qasrService.RecognizeAudioFileAsync(
                    fileType: "wav",
                    audioData: audioData,
                    appID: frontApp?.BundleId,
                    appName: frontApp?.ProcessName,
                    osType: "Windows",
                    outLanguage: outLanguage,
                    overOver: enableOverOver ? true : (bool?)null
                );

                // A response with empty text is handled as a failure and nothing is typed.
                if (response != null && !string.IsNullOrEmpty(response.Text))
                {
                    _logger.LogInfo($"语音识别成功: {response.Text}");
                    _logger.LogInfo($"[OverOver] 服务器响应 - OverOver字段: {response.OverOver?.ToString() ?? "null"}");
                    
                    // 处理识别成功结果
                    await HandleRecognitionSuccess(response.Text, frontApp, response);
                }
                else
                {
                    _logger.LogWarning("语音识别结果为空");
                    HandleRecognitionFailure("识别结果为空");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"语音识别失败: {ex.Message}");
                // Network and API errors share the failure path, which stops the loading animation
                // and logs.
                HandleRecognitionFailure(ex.Message);
            }
            finally
            {
                // Runs on every exit, so the next recognition starts with a clean path even after
                // a failure. A newer recording started meanwhile keeps its own path.
                _isRecognizing = false;
                // The path is cleared only if it still belongs to this recognition; a path set by
                // a newer StartRecording is left in place.
                if (_currentRecordingPath == recordingPath)
                {
                    _currentRecordingPath = null;
                }
            }
        }

        #endregion

        #region Over Over 设置

        /// <summary>
        /// 初始化 Over Over 设置
        /// </summary>
        private void InitializeOverOverSettings()
        {
            // Loads the saved Over Over flag and key type into the controls, then attaches the
            // key-type handler, so the initial selection is not saved again.
            try
            {
                // 加载启用状态
                bool isEnabled = _configManager.GetEnableOverOver();
                // chkEnableOverOver_CheckedChanged is attached in the designer, so assigning
                // Checked here can raise it and write the same value back.
                chkEnableOverOver.Checked = isEnabled;

                _logger.LogInfo($"Over Over 下拉框当前项目数: {cmbOverOverKeyType.Items.Count}");

                // 下拉框为空时补充选项
                if (cmbOverOverKeyType.Items.Count == 0)
                {
                    _logger.LogInfo("Over Over 下拉框为空，手动添加选项");
                    cmbOverOverKeyType.Items.Add("回车");
                    cmbOverOverKeyType.Items.Add("Shift+回车");
                    cmbOverOverKeyType.Items.Add("Ctrl+回车");
                    _logger.LogInfo($"手动添加后项目数: {cmbOverOverKeyType.Items.Count}");
                }

                if (cmbOverOverKeyType.Items.Count > 0)
                {
                    string keyType = _configManager.GetOverOverKeyType();
                    if (string.IsNullOrEmpty(keyType))
                    {
                        // A missing key type is treated as "enter", which selects index 0.
                        keyType = "enter";
                    }

                    // 按键类型映射到下拉框索引
                    int selectedIndex;
                    // Any value other than "shift_enter" or "ctrl_enter", including "enter" and
                    // unknown strings, selects index 0.
                    switch (keyType)
                    {
                        case "shift_enter":
                            selectedIndex = 1;
                            break;
                        case "ctrl_enter":
                            selectedIndex = 2;
                            break;
                        default:
                            selectedIndex = 0;
                            break;
                    }

                    // Guards against fewer items than expected, falling back to index 0.
                    if (selectedIndex < cmbOverOverKeyType.Items.Count)
                    {
                        cmbOverOverKeyType.SelectedIndex = selectedIndex;
                        _logger.LogInfo($"设置选中索引: {selectedIndex}, 对应项: {cmbOverOverKeyType.Items[selectedIndex]}");
                    }
                    else
                    {
                        cmbOverOverKeyType.SelectedIndex = 0;
                        _logger.LogInfo("索引超出范围，设置为默认值0");
                    }
                }

                // Both controls are forced visible whatever the checkbox state, so the key type
                // can be chosen before the feature is enabled.
                lblOverOverKeyType.Visible = true;
                cmbOverOverKeyType.Visible = true;

                // 绑定按键类型变化事件
                cmbOverOverKeyType.SelectedIndexChanged += CmbOverOverKeyType_SelectedIndexChanged;
            }
            catch (Exception ex)
            {
                _logger.LogError($"初始化 Over Over 设置失败: {ex.Message}");
            }
        }

        /// <summary>
        /// Over Over 启用复选框状态改变事件
        /// </summary>
        private void chkEnableOverOver_CheckedChanged(object sender, EventArgs e)
        {
            // Each toggle is saved at once. StartRecognition and HandleOverOverAsync both reread
            // the flag, so the change applies to the next recognition.
            try
            {
                bool isEnabled = chkEnableOverOver.Checked;
                _configManager.SetEnableOverOver(isEnabled);
                _logger.LogInfo($"Over Over 功能已{(isEnabled ? "启用" : "禁用")}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"更改 Over Over 状态失败: {ex.Message}");
            }
        }

        /// <summary>
        /// Over Over 按键类型选择变化事件
        /// </summary>
        private void CmbOverOverKeyType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cmbOverOverKeyType.SelectedIndex >= 0)
                {
                    string keyType = "";
                    // The indices must follow the item order: 0 "enter", 1 "shift_enter", 2
                    // "ctrl_enter", the same strings InitializeOverOverSettings maps back.
                    switch (cmbOverOverKeyType.SelectedIndex)
                    {
                        case 0:
                            keyType = "enter";
                            break;
                        case 1:
                            keyType = "shift_enter";
                            break;
                        case 2:
                            keyType = "ctrl_enter";
                            break;
                    }

                    // An index outside 0–2 leaves keyType empty and saves nothing.
                    if (!string.IsNullOrEmpty(keyType))
                    {
                        _configManager.SetOverOverKeyType(keyType);
                        _logger.LogInfo($"Over Over 按键类型已更改为: {keyType}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"更改 Over Over 按键类型失败: {ex.Message}");
            }
        }

        #endregion

        #region 识别结果处理

        /// <summary>
        /// 处理 Over Over 功能
        /// 如果用户启用了 Over Over 功能且识别结果需要按特定按键，
        /// 则在文本输入完成后模拟对应的按键
        /// </summary>
        private async Task HandleOverOverAsync(RecognizeAudioFileResponse response)
        {
            // Both the local flag and the server's over_over value must be true before any key is
            // pressed; every other combination only logs the reason.
            try
            {
                _logger.LogInfo($"[OverOver] === 开始处理 Over Over 功能 ===");
                
                // 检查是否启用了 Over Over 功能
                bool isEnabled = _configManager.GetEnableOverOver();
                _logger.LogInfo($"[OverOver] 本地配置 - 功能启用: {isEnabled}");
                
                // 检查服务器返回的 OverOver 字段
                if (response == null)
                {
                    _logger.LogWarning($"[OverOver] 响应对象为 null");
                    return;
                }
                
                _logger.LogInfo($"[OverOver] 响应对象存在 - OverOver字段值: {response.OverOver?.ToString() ?? "null"}");
                _logger.LogInfo($"[OverOver] 识别文本: {response.Text}");
                
                // 只有当用户启用了 Over Over 功能并且服务器返回了 over_over=true 时才执行
                if (isEnabled && response.OverOver == true)
                {
                    // 获取配置的按键类型
                    string keyType = _configManager.GetOverOverKeyType();
                    
                    _logger.LogInfo($"[OverOver] ✅ 触发条件满足！");
                    _logger.LogInfo($"[OverOver] - 功能已启用: {isEnabled}");
                    _logger.LogInfo($"[OverOver] - 服务器返回over_over: {response.OverOver}");
                    _logger.LogInfo($"[OverOver] - 配置的按键类型: {keyType}");
                    
                    // 获取当前前台应用信息
                    var currentFrontApp = _textInputManager.GetForegroundAppInfo();
                    if (currentFrontApp != null)
                    {
                        _logger.LogInfo($"[OverOver] 当前焦点应用: {currentFrontApp.ProcessName} (ID: {currentFrontApp.BundleId})");
                    }
                    else
                    {
                        _logger.LogWarning($"[OverOver] 无法获取当前焦点应用信息");
                    }
                    
                    // 延迟以确保文本输入已经生效
                    _logger.LogInfo($"[OverOver] 等待 800ms 后执行按键模拟...");
                    // The 800 ms pause gives the target application time to take in the typed text
                    // before the key is pressed.
                    await Task.Delay(800);
                    
                    // 检查延迟后焦点应用是否改变
                    var delayedFrontApp = _textInputManager.GetForegroundAppInfo();
                    // focusChanged is true only when both app lookups succeed and the ids differ;
                    // it is only logged, and the key is pressed either way.
                    bool focusChanged = (currentFrontApp != null && delayedFrontApp != null && 
                                       delayedFrontApp.BundleId != currentFrontApp.BundleId);
                    _logger.LogInfo($"[OverOver] 延迟后焦点应用: {delayedFrontApp?.ProcessName} (ID: {delayedFrontApp?.BundleId})");
                    _logger.LogInfo($"[OverOver] 焦点是否发生变化: {focusChanged}");
                    
                    // 执行按键模拟
                    _logger.LogInfo($"[OverOver] 调用 KeyboardSimulator.SimulateKeyPress({keyType})");
                    // The simulator is given up to 3 retries; its result is only logged.
                    bool keyPressResult = await KeyboardSimulator.SimulateKeyPress(keyType, retryCount: 3);
                    _logger.LogInfo($"[OverOver] 🔑 模拟按键执行结果: {(keyPressResult ? "✅ 成功" : "❌ 失败")}");
                }
                else
                {
                    _logger.LogInfo($"[OverOver] ❌ 未触发 - 原因分析:");
                    _logger.LogInfo($"[OverOver] - 功能是否启用: {isEnabled}");
                    _logger.LogInfo($"[OverOver] - 服务器over_over字段: {response.OverOver?.ToString() ?? "null"}");
                    _logger.LogInfo($"[OverOver] - 触发条件: 需要功能启用且over_over=true");
                }
                _logger.LogInfo($"[OverOver] === Over Over 功能处理完成 ===");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed key press never affects the
                // recognition result or the record update.
                _logger.LogError($"[OverOver] 处理 Over Over 功能时出错: {ex.Message}");
                _logger.LogError($"[OverOver] 错误堆栈: {ex.StackTrace}");
            }
        }
        
        /// <summary>
        /// 处理识别成功结果
        /// </summary>
        private async Task HandleRecognitionSuccess(string recognizedText, AppInfo frontApp, RecognizeAudioFileResponse response)
        {
            // Runs after a non-empty recognition result: it stops the loading animation, types the
            // text, then handles Over Over, and finally updates the server record in the
            // background.
            try
            {
                // 在文本输入前结束识别状态，确保焦点不被抢夺
                _floatingWindow?.FinishRecognizing();
                
                _logger.LogInfo($"开始输入文本: {recognizedText}");
                
                // 增加延迟以避免焦点抢夺问题
                await Task.Delay(100); // 增加100毫秒延迟
                
                // 使用重试功能来提高文本输入成功率
                var result = await _textInputManager.InputTextWithRetryAsync(
                    recognizedText,
                    maxRetries: 3,
                    retryDelayMs: 100);
                
                // TextInputMethod.Unknown is the only failure signal; any other method counts as
                // typed.
                if (result.Method != TextInputMethod.Unknown)
                {
                    _logger.LogInfo($"文本输入成功，使用方法: {result.Method}");
                    // The success sound plays after typing and before any Over Over key press.
                    _soundEffectPlayer?.PlayRecognitionSuccessSound();
                    
                    // 处理 Over Over 功能
                    await HandleOverOverAsync(response);
                    
                    // 文本输入成功后，异步更新记录（不阻塞用户体验）
                    if (!string.IsNullOrEmpty(recognizedText) && response?.Id != null)
                    {
                        // Fire-and-forget on the thread pool. The discard means nobody waits for
                        // it, and its errors are caught inside and logged as warnings.
                        _ = Task.Run(async () =>
                        {
                            try
                            {
                                var updateSuccess = await _qasrService.UpdateRecognizeRecordAsync(
                                    id: response.Id,
                                    appId: frontApp?.BundleId,
                                    appName: frontApp?.ProcessName,
                                    textInputMethod: result.Method.ToString(),
                                    osType: "Windows"
                                );
                                
                                if (updateSuccess)
                                {
                                    _logger.LogInfo($"更新语音识别记录成功: {response.Id}");
                                }
                                else
                                {
                                    _logger.LogWarning($"更新语音识别记录失败: {response.Id}");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning($"更新语音识别记录出错: {ex.Message}");
                            }
                        });
                    }
                }
                else
                {
                    // When no input method worked, the success sound, Over Over key press and
                    // record update are all skipped.
                    _logger.LogError($"文本输入失败");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"处理识别成功结果失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 处理识别失败
        /// </summary>
        private void HandleRecognitionFailure(string errorMessage)
        {
            // Stops the floating window's loading animation; nothing is typed and no sound plays.
            try
            {
                // 停止识别动画
                _floatingWindow?.FinishRecognizing();
                
                _logger.LogError($"语音识别失败: {errorMessage}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"处理识别失败失败: {ex.Message}");
            }
        }
        
        /// <summary>
        /// 处理音频采样数据 - 实时音频可视化
        /// </summary>
        private void OnAudioSamplesReceived(float[] samples)
        {
            // Called with audio samples from the recorder's callback, which may come from a non-UI
            // thread.
            try
            {
                // 简单直接地传递音频数据给悬浮窗
                if (_floatingWindow != null && _isRecording)
                {
                    if (_floatingWindow.InvokeRequired)
                    {
                        // Invoke is synchronous: the audio callback waits until the floating
                        // window's UI thread has applied the samples.
                        _floatingWindow.Invoke(new Action<float[]>(_floatingWindow.UpdateAudioSamples), samples);
                    }
                    else
                    {
                        _floatingWindow.UpdateAudioSamples(samples);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"处理音频采样数据失败: {ex.Message}");
            }
        }
        
        #endregion
        
        #region Windows消息处理和热键支持
        
        /// <summary>
        /// 重写WndProc以处理热键消息
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Runs for every message this window receives. The window handle is passed to the
            // hotkey manager each time, then the message is offered to it before normal
            // processing.
            try
            {
                // 首先设置窗口句柄给热键管理器
                var hotkeyManager = HotkeyManager.Shared;
                if (hotkeyManager != null)
                {
                    // Reading this.Handle inside WndProc is safe, since a message can only arrive
                    // once the handle exists.
                    hotkeyManager.SetWindowHandle(this.Handle);
                    
                    // 交给热键管理器处理消息
                    hotkeyManager.ProcessMessage(ref m);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"处理Windows消息失败: {ex.Message}");
            }
            
            // 调用基类的WndProc处理其他消息
            base.WndProc(ref m);
        }
        #endregion
        #region 私有方法

        /// <summary>
        /// 设置应用程序图标
        /// </summary>
        private void SetApplicationIcon()
        {
            // Replaces the icon loaded from the designer's resources with one built from the
            // AppIcon bitmap at the size IconHelper reports.
            try
            {
                // 从资源文件获取图标并设置
                var iconBitmap = wisper.Properties.Resources.AppIcon;
                if (iconBitmap != null)
                {
                    // 使用正确的尺寸创建图标
                    this.Icon = Utils.IconHelper.CreateIconFromResource(
                        iconBitmap,
                        Utils.IconHelper.GetAppIconSize()
                    );
                    _logger.LogInfo("应用程序图标设置成功");
                }
                else
                {
                    // When the resource is missing, the designer's icon stays in place.
                    _logger.LogWarning("应用程序图标资源未找到，使用默认图标");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置应用程序图标失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 设置菜单栏图标
        /// </summary>
        private void SetMenuBarIcon()
        {
            // The bitmap is scaled once to the picture box's current size, 48×48 in the designer,
            // and StretchImage keeps it filling the box.
            try
            {
                // 设置picAppIcon控件的图像
                var iconBitmap = wisper.Properties.Resources.AppIcon;
                if (iconBitmap != null && picAppIcon != null)
                {
                    // 创建适当大小的图标
                    var scaledIcon = new Bitmap(iconBitmap, picAppIcon.Size);
                    picAppIcon.Image = scaledIcon;
                    picAppIcon.SizeMode = PictureBoxSizeMode.StretchImage;
                    _logger.LogInfo("菜单栏图标设置成功");
                }
                else
                {
                    _logger.LogWarning("菜单栏图标资源未找到或PictureBox控件未初始化");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置菜单栏图标失败: {ex.Message}");
            }
        }

        #endregion

        #region 热词管理

        /// <summary>
        /// Replaced wholesale by each LoadHotwords call. Each ListView row's Tag refers to one
        /// element, and DeleteSelectedHotword reads that element back.
        /// </summary>
        private List<Hotword> _hotwords = new List<Hotword>(); // 当前热词列表

        /// <summary>
        /// 初始化热词界面
        /// </summary>
        private void InitializeHotwordsUI()
        {
            // The weight box defaults to index 1, "中 (10)", which GetWeightValue maps to weight
            // 10.
            try
            {
                // 设置默认权重
                cmbWeight.SelectedIndex = 1; // 默认选择"中"

                // 初始化ListView列
                lvHotwords.Columns.Add("热词", 200);
                // Column widths 200, 80 and 60 put the delete column at x 280–340, which
                // lvHotwords_DrawSubItem and lvHotwords_MouseClick rely on as column index 2.
                lvHotwords.Columns.Add("权重", 80);
                lvHotwords.Columns.Add("操作", 60);

                // 设置鼠标点击事件来处理删除操作
                lvHotwords.MouseClick += lvHotwords_MouseClick;

                // 加载热词列表
                LoadHotwords();

                _logger.LogInfo("热词功能初始化成功");
            }
            catch (Exception ex)
            {
                _logger.LogError($"初始化热词功能失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 加载热词列表
        /// </summary>
        private async void LoadHotwords()
        {
            // Async void: callers such as add and delete start a reload and continue at once. All
            // errors are logged here and the old list stays on screen.
            try
            {
                var hotwords = await HotwordService.Shared.GetHotwordListAsync();
                // A null result becomes an empty list, so _hotwords is never null for
                // UpdateHotwordsUI or the duplicate check.
                _hotwords = hotwords ?? new List<Hotword>();

                // 在UI线程上更新界面
                if (this.InvokeRequired)
                {
                    this.Invoke(new Action(UpdateHotwordsUI));
                }
                else
                {
                    UpdateHotwordsUI();
                }

                _logger.LogInfo($"加载热词列表成功，共 {_hotwords.Count} 个热词");
            }
            catch (Exception ex)
            {
                _logger.LogError($"加载热词列表失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 更新热词UI显示
        /// </summary>
        private void UpdateHotwordsUI()
        {
            // Rebuilds the whole list from _hotwords. Example: 3 saved words give the title "热词列表
            // (3/50)" and three rows.
            try
            {
                // 清空ListView
                lvHotwords.Items.Clear();

                // 更新标题显示当前数量和上限
                lblHotwordsListTitle.Text = $"热词列表 ({_hotwords.Count}/{MAX_HOTWORDS})";

                // 添加热词到ListView
                foreach (var hotword in _hotwords)
                {
                    var item = new ListViewItem(hotword.Text);
                    item.SubItems.Add(GetWeightText(hotword.Weight));
                    item.SubItems.Add("删除");
                    // The Tag keeps the Hotword object, so deletion uses the stored text and
                    // weight rather than the displayed label.
                    item.Tag = hotword; // 保存热词对象用于删除操作
                    lvHotwords.Items.Add(item);
                }

                // 更新添加按钮状态
                btnAddHotword.Enabled = _hotwords.Count < MAX_HOTWORDS && 
                                       !string.IsNullOrWhiteSpace(txtHotword.Text) && 
                                       txtHotword.Text != "请输入热词";
            }
            catch (Exception ex)
            {
                _logger.LogError($"更新热词UI失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 获取权重文本
        /// </summary>
        private string GetWeightText(int weight)
        {
            // Only 8, 10 and 100 have labels; any other weight from the server displays as "中".
            switch (weight)
            {
                case 8: return "低";
                case 10: return "中";
                case 100: return "高";
                default: return "中";
            }
        }

        /// <summary>
        /// 获取权重数值
        /// </summary>
        private int GetWeightValue(int selectedIndex)
        {
            // Index order must match cmbWeight's items "低 (8)", "中 (10)", "高 (100)". An unselected
            // index, -1, maps to 10.
            switch (selectedIndex)
            {
                case 0: return 8;   // 低
                case 1: return 10;  // 中
                case 2: return 100; // 高
                default: return 10;
            }
        }

        /// <summary>
        /// 添加热词按钮点击事件
        /// </summary>
        private async void btnAddHotword_Click(object sender, EventArgs e)
        {
            // Validation order: empty or placeholder text, then length, then the 50-word limit,
            // then a case-insensitive duplicate check. Each failure shows a warning and sends
            // nothing.
            try
            {
                // Trimmed first, so "  abc " is checked and sent as "abc".
                var hotwordText = txtHotword.Text.Trim();
                if (string.IsNullOrEmpty(hotwordText) || hotwordText == "请输入热词")
                {
                    MessageBox.Show("请输入热词内容", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // 检查长度限制（10个汉字）
                if (hotwordText.Length > 30)
                {
                    MessageBox.Show("热词长度不能超过10个汉字的长度", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // 检查数量限制
                if (_hotwords.Count >= MAX_HOTWORDS)
                {
                    MessageBox.Show($"热词数量不能超过{MAX_HOTWORDS}个", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // 检查重复
                if (_hotwords.Any(h => h.Text.Equals(hotwordText, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show("该热词已存在", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                var weightValue = GetWeightValue(cmbWeight.SelectedIndex);

                // The button is disabled during the request so a second click cannot send the same
                // word twice.
                btnAddHotword.Enabled = false;
                btnAddHotword.Text = "添加中...";

                try
                {
                    var success = await HotwordService.Shared.AddHotwordAsync(hotwordText, weightValue);
                    // A false result leaves the input text in place and shows no message.
                    if (success)
                    {
                        // 重新加载热词列表
                        LoadHotwords();
                        
                        // 清空输入框
                        txtHotword.Text = "请输入热词";
                        txtHotword.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
                        cmbWeight.SelectedIndex = 1; // 重置为"中"

                        MessageBox.Show("热词添加成功，约4小时后生效", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                finally
                {
                    // The finally block restores the button after success, a false result or an
                    // exception from the service.
                    btnAddHotword.Text = "添加";
                    btnAddHotword.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"添加热词失败: {ex.Message}");
                MessageBox.Show($"添加热词失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Restored here as well, for exceptions raised before the inner try, such as in
                // the validation steps.
                btnAddHotword.Text = "添加";
                btnAddHotword.Enabled = true;
            }
        }

        /// <summary>
        /// 热词输入框获得焦点
        /// </summary>
        private void txtHotword_Enter(object sender, EventArgs e)
        {
            // Clears the placeholder only if it is still shown, so real text is never erased on
            // focus.
            if (txtHotword.Text == "请输入热词")
            {
                txtHotword.Text = "";
                txtHotword.ForeColor = System.Drawing.Color.White;
            }
        }

        /// <summary>
        /// 热词输入框失去焦点
        /// </summary>
        private void txtHotword_Leave(object sender, EventArgs e)
        {
            // Whitespace-only text counts as empty and is replaced by the grey placeholder.
            if (string.IsNullOrWhiteSpace(txtHotword.Text))
            {
                txtHotword.Text = "请输入热词";
                txtHotword.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
            }

            // 更新添加按钮状态
            btnAddHotword.Enabled = _hotwords.Count < MAX_HOTWORDS && 
                                   !string.IsNullOrWhiteSpace(txtHotword.Text) && 
                                   txtHotword.Text != "请输入热词";
        }

        /// <summary>
        /// 热词输入框按键事件
        /// </summary>
        private void txtHotword_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter adds the word instead of inserting a line break into the multi-line box;
            // Handled stops further processing of the key.
            if (e.KeyCode == Keys.Enter)
            {
                // btnAddHotword_Click is async void, so this returns before the add request
                // finishes.
                btnAddHotword_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// ListView按键事件处理
        /// </summary>
        private void lvHotwords_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key works only with a selected row and goes through the same confirmation
            // as the delete cell.
            if (e.KeyCode == Keys.Delete && lvHotwords.SelectedItems.Count > 0)
            {
                DeleteSelectedHotword();
                e.Handled = true;
            }
        }

        /// <summary>
        /// 删除选中的热词
        /// </summary>
        private async void DeleteSelectedHotword()
        {
            // Async void: it returns to the caller at the first await.
            try
            {
                if (lvHotwords.SelectedItems.Count == 0)
                    return;

                var selectedItem = lvHotwords.SelectedItems[0];
                var hotword = selectedItem.Tag as Hotword;
                // Rows without a Hotword Tag are ignored.
                if (hotword == null)
                    return;

                var result = MessageBox.Show($"确定要删除热词 \"{hotword.Text}\" 吗？", 
                    "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                
                // Anything but Yes cancels with no request sent.
                if (result != DialogResult.Yes)
                    return;

                try
                {
                    // The server entry is identified by both text and weight, taken from the
                    // stored object.
                    var success = await HotwordService.Shared.DeleteHotwordAsync(hotword.Text, hotword.Weight);
                    if (success)
                    {
                        // 重新加载热词列表
                        LoadHotwords();

                        MessageBox.Show("热词删除成功", "成功", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"删除热词失败: {ex.Message}");
                    MessageBox.Show($"删除热词失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"删除热词操作失败: {ex.Message}");
            }
        }

        /// <summary>
        /// ListView自定义绘制事件
        /// </summary>
        private void lvHotwords_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            // 默认绘制
            e.DrawDefault = true;
        }

        /// <summary>
        /// ListView子项自定义绘制事件
        /// </summary>
        private void lvHotwords_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // 如果是操作列，绘制删除按钮样式
            if (e.ColumnIndex == 2) // 操作列
            {
                // The red button is inset 5 px left and right and 2 px top and bottom. Example: a
                // 60×30 cell at (280,0) gives the rectangle (285,2,50,26).
                var bounds = new Rectangle(e.Bounds.X + 5, e.Bounds.Y + 2, e.Bounds.Width - 10, e.Bounds.Height - 4);
                
                // 绘制背景
                using (var brush = new SolidBrush(Color.FromArgb(220, 53, 69)))
                {
                    e.Graphics.FillRectangle(brush, bounds);
                }
                
                // 绘制文字
                using (var brush = new SolidBrush(Color.White))
                {
                    // Centred both ways inside the inset rectangle, using the list's own font.
                    var format = new StringFormat
                    {
                        Alignment = StringAlignment.Center,
                        LineAlignment = StringAlignment.Center
                    };
                    e.Graphics.DrawString("删除", lvHotwords.Font, brush, bounds, format);
                }
            }
            else
            {
                // 其他列使用默认绘制
                e.DrawDefault = true;
            }
        }

        /// <summary>
        /// ListView列头自定义绘制事件
        /// </summary>
        private void lvHotwords_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // The default header drawing is kept; the header itself is hidden by HeaderStyle.None.
            e.DrawDefault = true;
        }

        /// <summary>
        /// ListView鼠标点击事件
        /// </summary>
        private void lvHotwords_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // HitTest reports the row and cell under the pointer; a click outside any row
                // yields a null Item and is ignored.
                var info = lvHotwords.HitTest(e.Location);
                
                // 检查是否点击了操作列的删除按钮
                if (info.Item != null && info.SubItem != null)
                {
                    // The cell's position in SubItems is its column index, so 2 means the delete
                    // column.
                    var columnIndex = info.Item.SubItems.IndexOf(info.SubItem);
                    if (columnIndex == 2) // 操作列
                    {
                        // 选中当前项并删除
                        lvHotwords.SelectedItems.Clear();
                        info.Item.Selected = true;
                        DeleteSelectedHotword();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"处理ListView点击事件失败: {ex.Message}");
            }
        }

        #endregion

        #region 语音识别模式管理

        /// <summary>
        /// 获取当前语音识别模式
        /// </summary>
        /// <returns>语音识别模式: "realtime"-实时, "traditional"-传统</returns>
        private string GetRecognitionMode()
        {
            // A missing setting returns "traditional". Only the exact string "realtime" changes
            // OnFnKeyDown's behaviour.
            return _configManager.GetString("/wisper/recognition/mode", "traditional");
        }
        
        #endregion

        #region 设置页面事件处理

        /// <summary>
        /// 开机自启动复选框状态改变事件
        /// </summary>
        private void ChkLaunchAtLogin_CheckedChanged(object sender, EventArgs e)
        {
            // Applies the new checkbox state to the system start-up registration, and on failure
            // puts the checkbox back.
            try
            {
                var enableStartup = chkLaunchAtLogin.Checked;
                
                // 调用开机自启动管理器设置自启动
                bool success = StartupManager.SetStartup(enableStartup);
                if (success)
                {
                    _logger.LogInfo($"开机自启动设置成功: {(enableStartup ? "启用" : "禁用")}");
                }
                else
                {
                    // 设置失败时恢复复选框状态
                    chkLaunchAtLogin.CheckedChanged -= ChkLaunchAtLogin_CheckedChanged;
                    chkLaunchAtLogin.Checked = !enableStartup;
                    chkLaunchAtLogin.CheckedChanged += ChkLaunchAtLogin_CheckedChanged;
                    
                    // 显示错误提示
                    MessageBox.Show("设置开机自启动失败，请检查是否有足够的权限。", "设置失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _logger.LogError($"设置开机自启动失败: enable={enableStartup}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"处理开机自启动设置失败: {ex.Message}");
                MessageBox.Show($"设置开机自启动时发生错误: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// 加载当前开机自启动设置
        /// </summary>
        private void LoadCurrentStartupSettings()
        {
            try
            {
                // The actual system state is read instead of a saved setting, so the checkbox
                // reflects what will really happen at login.
                bool isEnabled = StartupManager.IsStartupEnabled();
                
                // 暂时移除事件处理器以避免触发CheckedChanged事件
                chkLaunchAtLogin.CheckedChanged -= ChkLaunchAtLogin_CheckedChanged;
                chkLaunchAtLogin.Checked = isEnabled;
                chkLaunchAtLogin.CheckedChanged += ChkLaunchAtLogin_CheckedChanged;
                
                _logger.LogInfo($"开机自启动设置已加载: {(isEnabled ? "启用" : "禁用")}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"加载开机自启动设置失败: {ex.Message}");
                
                // 加载失败时默认设置为禁用状态
                chkLaunchAtLogin.CheckedChanged -= ChkLaunchAtLogin_CheckedChanged;
                // On a read error the box shows unchecked, with the handler detached again so
                // nothing is written.
                chkLaunchAtLogin.Checked = false;
                chkLaunchAtLogin.CheckedChanged += ChkLaunchAtLogin_CheckedChanged;
            }
        }

        #endregion

        #region 版本信息相关方法

        /// <summary>
        /// 设置当前版本号显示
        /// </summary>
        private void SetCurrentVersionDisplay()
        {
            try
            {
                // 获取当前版本号
                var currentVersion = UpdateService.Shared.GetCurrentVersion();
                
                // 设置当前版本号显示
                lblCurrentVersionValue.Text = $"v{currentVersion}";
                
                _logger.LogInfo($"设置版本号显示: v{currentVersion}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置版本号显示失败: {ex.Message}");
                lblCurrentVersionValue.Text = "v0.0.0";
            }
        }

        #endregion

        #region 窗体设计器生成的代码

        /// <summary>
        /// Container for designer components that need disposal; Dispose releases it when disposing
        /// is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Panel sidePanel;
        private Label lblUserInfo;
        private Button btnSettings;
        private Button btnHotwords;
        private Button btnDashboard;
        private PictureBox picAppIcon;
        private Label lblAppTitle;
        private Panel mainPanel;
        private Panel pnlSettings;
        private CheckBox chkLaunchAtLogin;
        private Label lblSystemTitle;
        private CustomComboBox cmbGlobalHotkey;
        private Label lblGlobalHotkey;
        private Label lblHotkeyNote;
        private Label lblHotkeyTitle;
        private Label lblOutputLanguage;
        private ComboBox cmbRecognitionLanguage;
        private Label lblRecognitionLanguage;
        private CheckBox chkEnableSoundEffects;
        private CheckBox chkEnableOverOver;
        private Label lblOverOverKeyType;
        private CustomComboBox cmbOverOverKeyType;
        private Label lblSpeechTitle;
        private CustomComboBox cmbFloatingPosition;
        private Label lblFloatingPosition;
        private Label lblFloatingTitle;
        private Label lblCurrentVersionValue;
        private Button btnCheckUpdate;
        private Label lblCurrentVersion;
        private Label lblVersionTitle;
        private Label lblSettingsTitle;
        private Panel pnlHotwords;
        private Panel pnlHotwordsList;
        private ListView lvHotwords;
        private Label lblHotwordsListTitle;
        private Panel pnlAddHotword;
        private Label lblWeightHint;
        private Label lblEffectTime;
        private ComboBox cmbWeight;
        private Label lblWeight;
        private Button btnAddHotword;
        private TextBox txtHotword;
        private Label lblAddHotwordTitle;
        private Label lblHotwordsTitle;
        private Panel pnlDashboard;
        private Panel dashboardHeaderPanel;
        private Label lblDashboardTitle;
        private Label lblDashboardSubtitle;
        private Button btnRefreshDashboard;
        private Panel statsPanel;
        private Panel panelWordCount;
        private Label lblWordCountValue;
        private Label lblWordCount;
        private Panel subscriptionPanel;
        private Label lblSubscriptionTitle;
        private Label lblSubscriptionStatus;
        private Label lblSubscriptionEndTime;
        private Button btnRecharge;
        private LinkLabel lnkDocumentation;

        /// <summary>
        /// 清理所有正在使用的资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the container; base.Dispose then disposes the form's
            // controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.sidePanel = new Panel();
            this.lblUserInfo = new Label();
            this.btnSettings = new Button();
            this.btnHotwords = new Button();
            this.btnDashboard = new Button();
            this.picAppIcon = new PictureBox();
            this.lblAppTitle = new Label();
            this.mainPanel = new Panel();
            this.pnlSettings = new Panel();
            this.chkLaunchAtLogin = new CheckBox();
            this.lblSystemTitle = new Label();
            this.cmbGlobalHotkey = new CustomComboBox();
            this.lblGlobalHotkey = new Label();
            this.lblHotkeyNote = new Label();
            this.lblHotkeyTitle = new Label();
            this.lblOutputLanguage = new Label();
            this.cmbRecognitionLanguage = new ComboBox();
            this.lblRecognitionLanguage = new Label();
            this.chkEnableSoundEffects = new CheckBox();
            this.chkEnableOverOver = new CheckBox();
            this.lblOverOverKeyType = new Label();
            this.cmbOverOverKeyType = new CustomComboBox();
            this.lblSpeechTitle = new Label();
            this.cmbFloatingPosition = new CustomComboBox();
            this.lblFloatingPosition = new Label();
            this.lblFloatingTitle = new Label();
            this.lblCurrentVersionValue = new Label();
            this.btnCheckUpdate = new Button();
            this.lblCurrentVersion = new Label();
            this.lblVersionTitle = new Label();
            this.lblSettingsTitle = new Label();
            this.pnlHotwords = new Panel();
            this.lblHotwordsTitle = new Label();
            this.pnlHotwordsList = new Panel();
            this.lvHotwords = new ListView();
            this.lblHotwordsListTitle = new Label();
            this.pnlAddHotword = new Panel();
            this.lblWeightHint = new Label();
            this.lblEffectTime = new Label();
            this.cmbWeight = new ComboBox();
            this.lblWeight = new Label();
            this.btnAddHotword = new Button();
            this.txtHotword = new TextBox();
            this.lblAddHotwordTitle = new Label();
            this.pnlDashboard = new Panel();
            this.dashboardHeaderPanel = new Panel();
            this.lblDashboardTitle = new Label();
            this.lblDashboardSubtitle = new Label();
            this.btnRefreshDashboard = new Button();
            this.statsPanel = new Panel();
            this.panelWordCount = new Panel();
            this.lblWordCountValue = new Label();
            this.lblWordCount = new Label();
            this.subscriptionPanel = new Panel();
            this.lblSubscriptionTitle = new Label();
            this.lblSubscriptionStatus = new Label();
            this.lblSubscriptionEndTime = new Label();
            this.btnRecharge = new Button();
            this.lnkDocumentation = new LinkLabel();
            this.sidePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAppIcon)).BeginInit();
            this.mainPanel.SuspendLayout();
            this.pnlSettings.SuspendLayout();
            this.pnlHotwords.SuspendLayout();
            this.pnlDashboard.SuspendLayout();
            this.statsPanel.SuspendLayout();
            this.panelWordCount.SuspendLayout();
            this.subscriptionPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // sidePanel
            // 
            this.sidePanel.BackColor = Color.FromArgb(220, 45, 52, 67);
            this.sidePanel.Controls.Add(this.lblUserInfo);
            this.sidePanel.Controls.Add(this.btnSettings);
            this.sidePanel.Controls.Add(this.btnHotwords);
            this.sidePanel.Controls.Add(this.btnDashboard);
            this.sidePanel.Controls.Add(this.picAppIcon);
            this.sidePanel.Controls.Add(this.lblAppTitle);
            this.sidePanel.Dock = DockStyle.Left;
            this.sidePanel.Location = new Point(0, 0);
            this.sidePanel.Margin = new Padding(4);
            this.sidePanel.Name = "sidePanel";
            this.sidePanel.Size = new Size(375, 900);
            this.sidePanel.TabIndex = 0;
            // 
            // lblUserInfo
            // 
            this.lblUserInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblUserInfo.AutoSize = true;
            this.lblUserInfo.Font = new Font("微软雅黑", 9F);
            this.lblUserInfo.ForeColor = Color.FromArgb(150, 150, 150);
            this.lblUserInfo.Location = new Point(30, 855);
            this.lblUserInfo.Margin = new Padding(4, 0, 4, 0);
            this.lblUserInfo.Name = "lblUserInfo";
            this.lblUserInfo.Size = new Size(109, 24);
            this.lblUserInfo.TabIndex = 4;
            this.lblUserInfo.Text = "用户: 未登录";
            // 
            // btnSettings
            // 
            this.btnSettings.BackColor = Color.Transparent;
            this.btnSettings.FlatAppearance.BorderSize = 0;
            this.btnSettings.FlatAppearance.MouseDownBackColor = Color.FromArgb(180, 65, 72, 87);
            this.btnSettings.FlatAppearance.MouseOverBackColor = Color.FromArgb(160, 60, 67, 82);
            this.btnSettings.FlatStyle = FlatStyle.Flat;
            this.btnSettings.Font = new Font("微软雅黑", 10F);
            this.btnSettings.ForeColor = Color.FromArgb(150, 150, 150);
            this.btnSettings.Location = new Point(30, 300);
            this.btnSettings.Margin = new Padding(4);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new Size(315, 60);
            this.btnSettings.TabIndex = 3;
            this.btnSettings.Text = "⚙\uFE0F 设置";
            this.btnSettings.TextAlign = ContentAlignment.MiddleLeft;
            this.btnSettings.UseVisualStyleBackColor = false;
            this.btnSettings.Click += new EventHandler(this.btnSettings_Click);
            // 
            // btnHotwords
            // 
            this.btnHotwords.BackColor = Color.Transparent;
            this.btnHotwords.FlatAppearance.BorderSize = 0;
            this.btnHotwords.FlatAppearance.MouseDownBackColor = Color.FromArgb(180, 65, 72, 87);
            this.btnHotwords.FlatAppearance.MouseOverBackColor = Color.FromArgb(160, 60, 67, 82);
            this.btnHotwords.FlatStyle = FlatStyle.Flat;
            this.btnHotwords.Font = new Font("微软雅黑", 10F);
            this.btnHotwords.ForeColor = Color.FromArgb(150, 150, 150);
            this.btnHotwords.Location = new Point(30, 225);
            this.btnHotwords.Margin = new Padding(4);
            this.btnHotwords.Name = "btnHotwords";
            this.btnHotwords.Size = new Size(315, 60);
            this.btnHotwords.TabIndex = 2;
            this.btnHotwords.Text = "🔥 热词";
            this.btnHotwords.TextAlign = ContentAlignment.MiddleLeft;
            this.btnHotwords.UseVisualStyleBackColor = false;
            this.btnHotwords.Click += new EventHandler(this.btnHotwords_Click);
            // 
            // btnDashboard
            // 
            this.btnDashboard.BackColor = Color.FromArgb(140, 50, 57, 72);
            this.btnDashboard.FlatAppearance.BorderSize = 0;
            this.btnDashboard.FlatAppearance.MouseDownBackColor = Color.FromArgb(180, 65, 72, 87);
            this.btnDashboard.FlatAppearance.MouseOverBackColor = Color.FromArgb(160, 60, 67, 82);
            this.btnDashboard.FlatStyle = FlatStyle.Flat;
            this.btnDashboard.Font = new Font("微软雅黑", 10F);
            this.btnDashboard.ForeColor = Color.White;
            this.btnDashboard.Location = new Point(30, 150);
            this.btnDashboard.Margin = new Padding(4);
            this.btnDashboard.Name = "btnDashboard";
            this.btnDashboard.Size = new Size(315, 60);
            this.btnDashboard.TabIndex = 1;
            this.btnDashboard.Text = "📊 仪表盘";
            this.btnDashboard.TextAlign = ContentAlignment.MiddleLeft;
            this.btnDashboard.UseVisualStyleBackColor = false;
            this.btnDashboard.Click += new EventHandler(this.btnDashboard_Click);
            // 
            // picAppIcon
            // 
            this.picAppIcon.Location = new Point(30, 45);
            this.picAppIcon.Margin = new Padding(4);
            this.picAppIcon.Name = "picAppIcon";
            this.picAppIcon.Size = new Size(48, 48);
            this.picAppIcon.SizeMode = PictureBoxSizeMode.StretchImage;
            this.picAppIcon.TabIndex = 5;
            this.picAppIcon.TabStop = false;
            // 
            // lblAppTitle
            // 
            this.lblAppTitle.AutoSize = true;
            this.lblAppTitle.Font = new Font("微软雅黑", 12F, FontStyle.Bold);
            this.lblAppTitle.ForeColor = Color.White;
            this.lblAppTitle.Location = new Point(90, 52);
            this.lblAppTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblAppTitle.Name = "lblAppTitle";
            this.lblAppTitle.Size = new Size(157, 37);
            this.lblAppTitle.TabIndex = 0;
            this.lblAppTitle.Text = "耳语输入法";
            // 
            // mainPanel
            // 
            this.mainPanel.BackColor = Color.FromArgb(200, 55, 62, 77);
            this.mainPanel.Controls.Add(this.pnlSettings);
            this.mainPanel.Controls.Add(this.pnlHotwords);
            this.mainPanel.Controls.Add(this.pnlDashboard);
            this.mainPanel.Dock = DockStyle.Fill;
            this.mainPanel.Location = new Point(375, 0);
            this.mainPanel.Margin = new Padding(4);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.Size = new Size(825, 900);
            this.mainPanel.TabIndex = 1;
            // 
            // pnlSettings
            // 
            this.pnlSettings.AutoScroll = true;
            this.pnlSettings.Controls.Add(this.chkLaunchAtLogin);
            this.pnlSettings.Controls.Add(this.lblSystemTitle);
            this.pnlSettings.Controls.Add(this.cmbGlobalHotkey);
            this.pnlSettings.Controls.Add(this.lblGlobalHotkey);
            this.pnlSettings.Controls.Add(this.lblHotkeyNote);
            this.pnlSettings.Controls.Add(this.lblHotkeyTitle);
            this.pnlSettings.Controls.Add(this.lblOutputLanguage);
            this.pnlSettings.Controls.Add(this.cmbRecognitionLanguage);
            this.pnlSettings.Controls.Add(this.lblRecognitionLanguage);
            this.pnlSettings.Controls.Add(this.chkEnableSoundEffects);
            this.pnlSettings.Controls.Add(this.chkEnableOverOver);
            this.pnlSettings.Controls.Add(this.lblOverOverKeyType);
            this.pnlSettings.Controls.Add(this.cmbOverOverKeyType);
            this.pnlSettings.Controls.Add(this.lblSpeechTitle);
            this.pnlSettings.Controls.Add(this.cmbFloatingPosition);
            this.pnlSettings.Controls.Add(this.lblFloatingPosition);
            this.pnlSettings.Controls.Add(this.lblFloatingTitle);
            this.pnlSettings.Controls.Add(this.lblCurrentVersionValue);
            this.pnlSettings.Controls.Add(this.btnCheckUpdate);
            this.pnlSettings.Controls.Add(this.lblCurrentVersion);
            this.pnlSettings.Controls.Add(this.lblVersionTitle);
            this.pnlSettings.Controls.Add(this.lblSettingsTitle);
            this.pnlSettings.Dock = DockStyle.Fill;
            this.pnlSettings.Location = new Point(0, 0);
            this.pnlSettings.Margin = new Padding(4);
            this.pnlSettings.Name = "pnlSettings";
            this.pnlSettings.Size = new Size(825, 900);
            this.pnlSettings.TabIndex = 2;
            this.pnlSettings.Visible = false;
            // 
            // chkLaunchAtLogin
            // 
            this.chkLaunchAtLogin.AutoSize = true;
            this.chkLaunchAtLogin.Font = new Font("微软雅黑", 9F);
            this.chkLaunchAtLogin.ForeColor = Color.FromArgb(200, 200, 200);
            this.chkLaunchAtLogin.Location = new Point(120, 968);
            this.chkLaunchAtLogin.Margin = new Padding(4);
            this.chkLaunchAtLogin.Name = "chkLaunchAtLogin";
            this.chkLaunchAtLogin.Size = new Size(126, 28);
            this.chkLaunchAtLogin.TabIndex = 20;
            this.chkLaunchAtLogin.Text = "开机自启动";
            this.chkLaunchAtLogin.UseVisualStyleBackColor = true;
            // 
            // lblSystemTitle
            // 
            this.lblSystemTitle.AutoSize = true;
            this.lblSystemTitle.Font = new Font("微软雅黑", 12F, FontStyle.Bold);
            this.lblSystemTitle.ForeColor = Color.White;
            this.lblSystemTitle.Location = new Point(90, 915);
            this.lblSystemTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblSystemTitle.Name = "lblSystemTitle";
            this.lblSystemTitle.Size = new Size(110, 31);
            this.lblSystemTitle.TabIndex = 19;
            this.lblSystemTitle.Text = "系统设置";
            // 
            // cmbGlobalHotkey
            // 
            this.cmbGlobalHotkey.BackColor = Color.FromArgb(45, 52, 67);
            this.cmbGlobalHotkey.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbGlobalHotkey.FlatStyle = FlatStyle.Flat;
            this.cmbGlobalHotkey.Font = new Font("微软雅黑", 9F);
            this.cmbGlobalHotkey.ForeColor = Color.White;
            this.cmbGlobalHotkey.FormattingEnabled = true;
            this.cmbGlobalHotkey.Location = new Point(240, 784);
            this.cmbGlobalHotkey.Margin = new Padding(4);
            this.cmbGlobalHotkey.Name = "cmbGlobalHotkey";
            this.cmbGlobalHotkey.Size = new Size(328, 32);
            this.cmbGlobalHotkey.TabIndex = 23;
            // 
            // lblGlobalHotkey
            // 
            this.lblGlobalHotkey.AutoSize = true;
            this.lblGlobalHotkey.Font = new Font("微软雅黑", 9F);
            this.lblGlobalHotkey.ForeColor = Color.FromArgb(200, 200, 200);
            this.lblGlobalHotkey.Location = new Point(120, 788);
            this.lblGlobalHotkey.Margin = new Padding(4, 0, 4, 0);
            this.lblGlobalHotkey.Name = "lblGlobalHotkey";
            this.lblGlobalHotkey.Size = new Size(86, 24);
            this.lblGlobalHotkey.TabIndex = 16;
            this.lblGlobalHotkey.Text = "全局热键:";
            // 
            // lblHotkeyNote
            // 
            this.lblHotkeyNote.AutoSize = true;
            this.lblHotkeyNote.Font = new Font("微软雅黑", 8F);
            this.lblHotkeyNote.ForeColor = Color.FromArgb(150, 150, 150);
            this.lblHotkeyNote.Location = new Point(120, 840);
            this.lblHotkeyNote.Margin = new Padding(4, 0, 4, 0);
            this.lblHotkeyNote.Name = "lblHotkeyNote";
            this.lblHotkeyNote.Size = new Size(330, 21);
            this.lblHotkeyNote.TabIndex = 18;
            this.lblHotkeyNote.Text = "热键设置可以实时切换，无需重启应用程序。";
            // 
            // lblHotkeyTitle
            // 
            this.lblHotkeyTitle.AutoSize = true;
            this.lblHotkeyTitle.Font = new Font("微软雅黑", 12F, FontStyle.Bold);
            this.lblHotkeyTitle.ForeColor = Color.White;
            this.lblHotkeyTitle.Location = new Point(90, 735);
            this.lblHotkeyTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblHotkeyTitle.Name = "lblHotkeyTitle";
            this.lblHotkeyTitle.Size = new Size(110, 31);
            this.lblHotkeyTitle.TabIndex = 15;
            this.lblHotkeyTitle.Text = "热键设置";
            // 
            // lblOutputLanguage
            // 
            this.lblOutputLanguage.Location = new Point(0, 0);
            this.lblOutputLanguage.Name = "lblOutputLanguage";
            this.lblOutputLanguage.Size = new Size(100, 23);
            this.lblOutputLanguage.TabIndex = 25;
            // 
            // cmbRecognitionLanguage
            // 
            this.cmbRecognitionLanguage.BackColor = Color.FromArgb(45, 52, 67);
            this.cmbRecognitionLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbRecognitionLanguage.FlatStyle = FlatStyle.Flat;
            this.cmbRecognitionLanguage.Font = new Font("微软雅黑", 9F);
            this.cmbRecognitionLanguage.ForeColor = Color.White;
            this.cmbRecognitionLanguage.FormattingEnabled = true;
            this.cmbRecognitionLanguage.Location = new Point(240, 597);
            this.cmbRecognitionLanguage.Margin = new Padding(4);
            this.cmbRecognitionLanguage.Name = "cmbRecognitionLanguage";
            this.cmbRecognitionLanguage.Size = new Size(328, 32);
            this.cmbRecognitionLanguage.TabIndex = 11;
            // 
            // lblRecognitionLanguage
            // 
            this.lblRecognitionLanguage.AutoSize = true;
            this.lblRecognitionLanguage.Font = new Font("微软雅黑", 9F);
            this.lblRecognitionLanguage.ForeColor = Color.FromArgb(200, 200, 200);
            this.lblRecognitionLanguage.Location = new Point(120, 600);
            this.lblRecognitionLanguage.Margin = new Padding(4, 0, 4, 0);
            this.lblRecognitionLanguage.Name = "lblRecognitionLanguage";
            this.lblRecognitionLanguage.Size = new Size(86, 24);
            this.lblRecognitionLanguage.TabIndex = 10;
            this.lblRecognitionLanguage.Text = "识别语言:";
            // 
            // chkEnableSoundEffects
            // 
            this.chkEnableSoundEffects.AutoSize = true;
            this.chkEnableSoundEffects.Font = new Font("微软雅黑", 9F);
            this.chkEnableSoundEffects.ForeColor = Color.FromArgb(200, 200, 200);
            this.chkEnableSoundEffects.Location = new Point(120, 548);
            this.chkEnableSoundEffects.Margin = new Padding(4);
            this.chkEnableSoundEffects.Name = "chkEnableSoundEffects";
            this.chkEnableSoundEffects.Size = new Size(108, 28);
            this.chkEnableSoundEffects.TabIndex = 9;
            this.chkEnableSoundEffects.Text = "启用音效";
            this.chkEnableSoundEffects.UseVisualStyleBackColor = true;
            // 
            // chkEnableOverOver
            // 
            this.chkEnableOverOver.AutoSize = true;
            this.chkEnableOverOver.Font = new Font("微软雅黑", 9F);
            this.chkEnableOverOver.ForeColor = Color.FromArgb(200, 200, 200);
            this.chkEnableOverOver.Location = new Point(120, 652);
            this.chkEnableOverOver.Margin = new Padding(4);
            this.chkEnableOverOver.Name = "chkEnableOverOver";
            this.chkEnableOverOver.Size = new Size(200, 28);
            this.chkEnableOverOver.TabIndex = 12;
            this.chkEnableOverOver.Text = "Over Over 识别后按键";
            this.chkEnableOverOver.UseVisualStyleBackColor = true;
            this.chkEnableOverOver.CheckedChanged += new EventHandler(this.chkEnableOverOver_CheckedChanged);
            // 
            // lblOverOverKeyType
            // 
            this.lblOverOverKeyType.AutoSize = true;
            this.lblOverOverKeyType.Font = new Font("微软雅黑", 9F);
            this.lblOverOverKeyType.ForeColor = Color.FromArgb(200, 200, 200);
            this.lblOverOverKeyType.Location = new Point(140, 688);
            this.lblOverOverKeyType.Margin = new Padding(4, 0, 4, 0);
            this.lblOverOverKeyType.Name = "lblOverOverKeyType";
            this.lblOverOverKeyType.Size = new Size(86, 24);
            this.lblOverOverKeyType.TabIndex = 13;
            this.lblOverOverKeyType.Text = "按键类型:";
            // 
            // cmbOverOverKeyType
            // 
            this.cmbOverOverKeyType.BackColor = Color.FromArgb(45, 52, 67);
            this.cmbOverOverKeyType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbOverOverKeyType.FlatStyle = FlatStyle.Flat;
            this.cmbOverOverKeyType.Font = new Font("微软雅黑", 9F);
            this.cmbOverOverKeyType.ForeColor = Color.White;
            this.cmbOverOverKeyType.FormattingEnabled = true;
            this.cmbOverOverKeyType.Items.AddRange(new object[] { "回车", "Shift+回车", "Ctrl+回车" });
            this.cmbOverOverKeyType.Location = new Point(240, 686);
            this.cmbOverOverKeyType.Margin = new Padding(4);
            this.cmbOverOverKeyType.Name = "cmbOverOverKeyType";
            this.cmbOverOverKeyType.Size = new Size(328, 32);
            this.cmbOverOverKeyType.TabIndex = 14;
            this.cmbOverOverKeyType.Visible = true;
            // 
            // lblSpeechTitle
            // 
            this.lblSpeechTitle.AutoSize = true;
            this.lblSpeechTitle.Font = new Font("微软雅黑", 12F, FontStyle.Bold);
            this.lblSpeechTitle.ForeColor = Color.White;
            this.lblSpeechTitle.Location = new Point(90, 495);
            this.lblSpeechTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblSpeechTitle.Name = "lblSpeechTitle";
            this.lblSpeechTitle.Size = new Size(110, 31);
            this.lblSpeechTitle.TabIndex = 8;
            this.lblSpeechTitle.Text = "语音识别";
            // 
            // cmbFloatingPosition
            // 
            this.cmbFloatingPosition.BackColor = Color.FromArgb(45, 52, 67);
            this.cmbFloatingPosition.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbFloatingPosition.FlatStyle = FlatStyle.Flat;
            this.cmbFloatingPosition.Font = new Font("微软雅黑", 9F);
            this.cmbFloatingPosition.ForeColor = Color.White;
            this.cmbFloatingPosition.FormattingEnabled = true;
            this.cmbFloatingPosition.Items.AddRange(new object[] { "左上角", "右上角", "左下角", "右下角", "屏幕中央" });
            this.cmbFloatingPosition.Location = new Point(240, 410);
            this.cmbFloatingPosition.Margin = new Padding(4);
            this.cmbFloatingPosition.Name = "cmbFloatingPosition";
            this.cmbFloatingPosition.Size = new Size(328, 32);
            this.cmbFloatingPosition.TabIndex = 7;
            // 
            // lblFloatingPosition
            // 
            this.lblFloatingPosition.AutoSize = true;
            this.lblFloatingPosition.Font = new Font("微软雅黑", 9F);
            this.lblFloatingPosition.ForeColor = Color.FromArgb(200, 200, 200);
            this.lblFloatingPosition.Location = new Point(120, 412);
            this.lblFloatingPosition.Margin = new Padding(4, 0, 4, 0);
            this.lblFloatingPosition.Name = "lblFloatingPosition";
            this.lblFloatingPosition.Size = new Size(86, 24);
            this.lblFloatingPosition.TabIndex = 6;
            this.lblFloatingPosition.Text = "窗口位置:";
            // 
            // lblFloatingTitle
            // 
            this.lblFloatingTitle.AutoSize = true;
            this.lblFloatingTitle.Font = new Font("微软雅黑", 12F, FontStyle.Bold);
            this.lblFloatingTitle.ForeColor = Color.White;
            this.lblFloatingTitle.Location = new Point(90, 360);
            this.lblFloatingTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblFloatingTitle.Name = "lblFloatingTitle";
            this.lblFloatingTitle.Size = new Size(110, 31);
            this.lblFloatingTitle.TabIndex = 5;
            this.lblFloatingTitle.Text = "浮动窗口";
            // 
            // lblCurrentVersionValue
            // 
            this.lblCurrentVersionValue.AutoSize = true;
            this.lblCurrentVersionValue.Font = new Font("微软雅黑", 9F);
            this.lblCurrentVersionValue.ForeColor = Color.FromArgb(200, 200, 200);
            this.lblCurrentVersionValue.Location = new Point(231, 202);
            this.lblCurrentVersionValue.Margin = new Padding(4, 0, 4, 0);
            this.lblCurrentVersionValue.Name = "lblCurrentVersionValue";
            this.lblCurrentVersionValue.Size = new Size(60, 24);
            this.lblCurrentVersionValue.TabIndex = 3;
            this.lblCurrentVersionValue.Text = "v0.0.0";
            // 
            // btnCheckUpdate
            // 
            this.btnCheckUpdate.BackColor = Color.FromArgb(74, 144, 226);
            this.btnCheckUpdate.FlatAppearance.BorderSize = 0;
            this.btnCheckUpdate.FlatStyle = FlatStyle.Flat;
            this.btnCheckUpdate.Font = new Font("微软雅黑", 9F);
            this.btnCheckUpdate.ForeColor = Color.White;
            this.btnCheckUpdate.Location = new Point(120, 248);
            this.btnCheckUpdate.Margin = new Padding(4);
            this.btnCheckUpdate.Name = "btnCheckUpdate";
            this.btnCheckUpdate.Size = new Size(225, 48);
            this.btnCheckUpdate.TabIndex = 4;
            this.btnCheckUpdate.Text = "检查更新";
            this.btnCheckUpdate.UseVisualStyleBackColor = false;
            // 
            // lblCurrentVersion
            // 
            this.lblCurrentVersion.AutoSize = true;
            this.lblCurrentVersion.Font = new Font("微软雅黑", 9F);
            this.lblCurrentVersion.ForeColor = Color.FromArgb(200, 200, 200);
            this.lblCurrentVersion.Location = new Point(120, 202);
            this.lblCurrentVersion.Margin = new Padding(4, 0, 4, 0);
            this.lblCurrentVersion.Name = "lblCurrentVersion";
            this.lblCurrentVersion.Size = new Size(86, 24);
            this.lblCurrentVersion.TabIndex = 2;
            this.lblCurrentVersion.Text = "当前版本:";
            // 
            // lblVersionTitle
            // 
            this.lblVersionTitle.AutoSize = true;
            this.lblVersionTitle.Font = new Font("微软雅黑", 12F, FontStyle.Bold);
            this.lblVersionTitle.ForeColor = Color.White;
            this.lblVersionTitle.Location = new Point(90, 150);
            this.lblVersionTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblVersionTitle.Name = "lblVersionTitle";
            this.lblVersionTitle.Size = new Size(110, 31);
            this.lblVersionTitle.TabIndex = 1;
            this.lblVersionTitle.Text = "版本信息";
            // 
            // lblSettingsTitle
            // 
            this.lblSettingsTitle.AutoSize = true;
            this.lblSettingsTitle.Font = new Font("微软雅黑", 18F, FontStyle.Bold);
            this.lblSettingsTitle.ForeColor = Color.White;
            this.lblSettingsTitle.Location = new Point(60, 45);
            this.lblSettingsTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblSettingsTitle.Name = "lblSettingsTitle";
            this.lblSettingsTitle.Size = new Size(92, 47);
            this.lblSettingsTitle.TabIndex = 0;
            this.lblSettingsTitle.Text = "设置";
            // 
            // pnlHotwords
            // 
            this.pnlHotwords.Controls.Add(this.pnlHotwordsList);
            this.pnlHotwords.Controls.Add(this.pnlAddHotword);
            this.pnlHotwords.Controls.Add(this.lblHotwordsTitle);
            this.pnlHotwords.Dock = DockStyle.Fill;
            this.pnlHotwords.Location = new Point(0, 0);
            this.pnlHotwords.Margin = new Padding(4);
            this.pnlHotwords.Name = "pnlHotwords";
            this.pnlHotwords.Size = new Size(825, 900);
            this.pnlHotwords.TabIndex = 1;
            this.pnlHotwords.Visible = false;
            // 
            // pnlHotwordsList
            // 
            this.pnlHotwordsList.BackColor = Color.FromArgb(45, 52, 67);
            this.pnlHotwordsList.Controls.Add(this.lvHotwords);
            this.pnlHotwordsList.Controls.Add(this.lblHotwordsListTitle);
            this.pnlHotwordsList.Location = new Point(38, 320);
            this.pnlHotwordsList.Margin = new Padding(4);
            this.pnlHotwordsList.Name = "pnlHotwordsList";
            this.pnlHotwordsList.Size = new Size(750, 450);
            this.pnlHotwordsList.TabIndex = 2;
            // 
            // lvHotwords
            // 
            this.lvHotwords.BackColor = Color.FromArgb(35, 42, 57);
            this.lvHotwords.BorderStyle = BorderStyle.None;
            this.lvHotwords.Font = new Font("微软雅黑", 10F);
            this.lvHotwords.ForeColor = Color.White;
            this.lvHotwords.FullRowSelect = true;
            this.lvHotwords.GridLines = false;
            this.lvHotwords.HeaderStyle = ColumnHeaderStyle.None;
            this.lvHotwords.HideSelection = false;
            this.lvHotwords.Location = new Point(20, 70);
            this.lvHotwords.Margin = new Padding(4);
            this.lvHotwords.MultiSelect = false;
            this.lvHotwords.Name = "lvHotwords";
            this.lvHotwords.OwnerDraw = true;
            this.lvHotwords.Size = new Size(710, 360);
            this.lvHotwords.TabIndex = 2;
            this.lvHotwords.UseCompatibleStateImageBehavior = false;
            this.lvHotwords.View = View.Details;
            this.lvHotwords.DrawItem += new DrawListViewItemEventHandler(this.lvHotwords_DrawItem);
            this.lvHotwords.DrawSubItem += new DrawListViewSubItemEventHandler(this.lvHotwords_DrawSubItem);
            this.lvHotwords.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(this.lvHotwords_DrawColumnHeader);
            this.lvHotwords.KeyDown += new KeyEventHandler(this.lvHotwords_KeyDown);
            // 
            // lblHotwordsListTitle
            // 
            this.lblHotwordsListTitle.AutoSize = true;
            this.lblHotwordsListTitle.Font = new Font("微软雅黑", 12F, FontStyle.Bold);
            this.lblHotwordsListTitle.ForeColor = Color.White;
            this.lblHotwordsListTitle.Location = new Point(20, 20);
            this.lblHotwordsListTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblHotwordsListTitle.Name = "lblHotwordsListTitle";
            this.lblHotwordsListTitle.Size = new Size(129, 37);
            this.lblHotwordsListTitle.TabIndex = 0;
            this.lblHotwordsListTitle.Text = "热词列表";
            // 
            // pnlAddHotword
            // 
            this.pnlAddHotword.BackColor = Color.FromArgb(45, 52, 67);
            this.pnlAddHotword.Controls.Add(this.lblWeightHint);
            this.pnlAddHotword.Controls.Add(this.lblEffectTime);
            this.pnlAddHotword.Controls.Add(this.cmbWeight);
            this.pnlAddHotword.Controls.Add(this.lblWeight);
            this.pnlAddHotword.Controls.Add(this.btnAddHotword);
            this.pnlAddHotword.Controls.Add(this.txtHotword);
            this.pnlAddHotword.Controls.Add(this.lblAddHotwordTitle);
            this.pnlAddHotword.Location = new Point(38, 120);
            this.pnlAddHotword.Margin = new Padding(4);
            this.pnlAddHotword.Name = "pnlAddHotword";
            this.pnlAddHotword.Size = new Size(750, 180);
            this.pnlAddHotword.TabIndex = 1;
            // 
            // lblWeightHint
            // 
            this.lblWeightHint.AutoSize = true;
            this.lblWeightHint.Font = new Font("微软雅黑", 9F);
            this.lblWeightHint.ForeColor = Color.FromArgb(150, 150, 150);
            this.lblWeightHint.Location = new Point(580, 130);
            this.lblWeightHint.Margin = new Padding(4, 0, 4, 0);
            this.lblWeightHint.Name = "lblWeightHint";
            this.lblWeightHint.Size = new Size(118, 24);
            this.lblWeightHint.TabIndex = 6;
            this.lblWeightHint.Text = "最长10个汉字";
            // 
            // lblEffectTime
            // 
            this.lblEffectTime.AutoSize = true;
            this.lblEffectTime.Font = new Font("微软雅黑", 9F);
            this.lblEffectTime.ForeColor = Color.FromArgb(150, 150, 150);
            this.lblEffectTime.Location = new Point(580, 30);
            this.lblEffectTime.Margin = new Padding(4, 0, 4, 0);
            this.lblEffectTime.Name = "lblEffectTime";
            this.lblEffectTime.Size = new Size(118, 24);
            this.lblEffectTime.TabIndex = 5;
            this.lblEffectTime.Text = "约4小时生效";
            // 
            // cmbWeight
            // 
            this.cmbWeight.BackColor = Color.FromArgb(35, 42, 57);
            this.cmbWeight.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbWeight.FlatStyle = FlatStyle.Flat;
            this.cmbWeight.Font = new Font("微软雅黑", 10F);
            this.cmbWeight.ForeColor = Color.White;
            this.cmbWeight.FormattingEnabled = true;
            this.cmbWeight.Items.AddRange(new object[] { "低 (8)", "中 (10)", "高 (100)" });
            this.cmbWeight.Location = new Point(100, 125);
            this.cmbWeight.Margin = new Padding(4);
            this.cmbWeight.Name = "cmbWeight";
            this.cmbWeight.Size = new Size(120, 35);
            this.cmbWeight.TabIndex = 4;
            // 
            // lblWeight
            // 
            this.lblWeight.AutoSize = true;
            this.lblWeight.Font = new Font("微软雅黑", 10F);
            this.lblWeight.ForeColor = Color.FromArgb(200, 200, 200);
            this.lblWeight.Location = new Point(20, 130);
            this.lblWeight.Margin = new Padding(4, 0, 4, 0);
            this.lblWeight.Name = "lblWeight";
            this.lblWeight.Size = new Size(54, 27);
            this.lblWeight.TabIndex = 3;
            this.lblWeight.Text = "权重:";
            // 
            // btnAddHotword
            // 
            this.btnAddHotword.BackColor = Color.FromArgb(100, 149, 237);
            this.btnAddHotword.FlatAppearance.BorderSize = 0;
            this.btnAddHotword.FlatStyle = FlatStyle.Flat;
            this.btnAddHotword.Font = new Font("微软雅黑", 10F);
            this.btnAddHotword.ForeColor = Color.White;
            this.btnAddHotword.Location = new Point(480, 75);
            this.btnAddHotword.Margin = new Padding(4);
            this.btnAddHotword.Name = "btnAddHotword";
            this.btnAddHotword.Size = new Size(80, 40);
            this.btnAddHotword.TabIndex = 2;
            this.btnAddHotword.Text = "添加";
            this.btnAddHotword.UseVisualStyleBackColor = false;
            this.btnAddHotword.Click += new EventHandler(this.btnAddHotword_Click);
            // 
            // txtHotword
            // 
            this.txtHotword.BackColor = Color.FromArgb(35, 42, 57);
            this.txtHotword.BorderStyle = BorderStyle.None;
            this.txtHotword.Font = new Font("微软雅黑", 12F);
            this.txtHotword.ForeColor = Color.White;
            this.txtHotword.Location = new Point(20, 75);
            this.txtHotword.Margin = new Padding(4);
            this.txtHotword.MaxLength = 10;
            this.txtHotword.Multiline = true;
            this.txtHotword.Name = "txtHotword";
            this.txtHotword.Size = new Size(440, 40);
            this.txtHotword.TabIndex = 1;
            this.txtHotword.Text = "请输入热词";
            this.txtHotword.Enter += new EventHandler(this.txtHotword_Enter);
            this.txtHotword.Leave += new EventHandler(this.txtHotword_Leave);
            this.txtHotword.KeyDown += new KeyEventHandler(this.txtHotword_KeyDown);
            // 
            // lblAddHotwordTitle
            // 
            this.lblAddHotwordTitle.AutoSize = true;
            this.lblAddHotwordTitle.Font = new Font("微软雅黑", 12F, FontStyle.Bold);
            this.lblAddHotwordTitle.ForeColor = Color.White;
            this.lblAddHotwordTitle.Location = new Point(20, 20);
            this.lblAddHotwordTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblAddHotwordTitle.Name = "lblAddHotwordTitle";
            this.lblAddHotwordTitle.Size = new Size(129, 37);
            this.lblAddHotwordTitle.TabIndex = 0;
            this.lblAddHotwordTitle.Text = "添加热词";
            // 
            // lblHotwordsTitle
            // 
            this.lblHotwordsTitle.AutoSize = true;
            this.lblHotwordsTitle.Font = new Font("微软雅黑", 18F, FontStyle.Bold);
            this.lblHotwordsTitle.ForeColor = Color.White;
            this.lblHotwordsTitle.Location = new Point(45, 45);
            this.lblHotwordsTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblHotwordsTitle.Name = "lblHotwordsTitle";
            this.lblHotwordsTitle.Size = new Size(92, 47);
            this.lblHotwordsTitle.TabIndex = 0;
            this.lblHotwordsTitle.Text = "热词";
            // 
            // pnlDashboard
            // 
            this.pnlDashboard.Controls.Add(this.dashboardHeaderPanel);
            this.pnlDashboard.Controls.Add(this.statsPanel);
            this.pnlDashboard.Controls.Add(this.lnkDocumentation);
            this.pnlDashboard.Dock = DockStyle.Fill;
            this.pnlDashboard.Location = new Point(0, 0);
            this.pnlDashboard.Margin = new Padding(4);
            this.pnlDashboard.Name = "pnlDashboard";
            this.pnlDashboard.Size = new Size(825, 900);
            this.pnlDashboard.TabIndex = 0;
            // 
            // dashboardHeaderPanel
            // 
            this.dashboardHeaderPanel.Controls.Add(this.btnRefreshDashboard);
            this.dashboardHeaderPanel.Controls.Add(this.lblDashboardSubtitle);
            this.dashboardHeaderPanel.Controls.Add(this.lblDashboardTitle);
            this.dashboardHeaderPanel.Location = new Point(38, 30);
            this.dashboardHeaderPanel.Margin = new Padding(4);
            this.dashboardHeaderPanel.Name = "dashboardHeaderPanel";
            this.dashboardHeaderPanel.Size = new Size(750, 80);
            this.dashboardHeaderPanel.TabIndex = 0;
            // 
            // lblDashboardTitle
            // 
            this.lblDashboardTitle.AutoSize = true;
            this.lblDashboardTitle.Font = new Font("微软雅黑", 18F, FontStyle.Bold);
            this.lblDashboardTitle.ForeColor = Color.White;
            this.lblDashboardTitle.Location = new Point(0, 10);
            this.lblDashboardTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblDashboardTitle.Name = "lblDashboardTitle";
            this.lblDashboardTitle.Size = new Size(129, 47);
            this.lblDashboardTitle.TabIndex = 0;
            this.lblDashboardTitle.Text = "仪表盘";
            // 
            // lblDashboardSubtitle
            // 
            this.lblDashboardSubtitle.AutoSize = true;
            this.lblDashboardSubtitle.Font = new Font("微软雅黑", 9F);
            this.lblDashboardSubtitle.ForeColor = Color.FromArgb(180, 180, 180);
            this.lblDashboardSubtitle.Location = new Point(5, 50);
            this.lblDashboardSubtitle.Margin = new Padding(4, 0, 4, 0);
            this.lblDashboardSubtitle.Name = "lblDashboardSubtitle";
            this.lblDashboardSubtitle.Size = new Size(152, 24);
            this.lblDashboardSubtitle.TabIndex = 1;
            this.lblDashboardSubtitle.Text = "语音输入统计概览";
            // 
            // btnRefreshDashboard
            // 
            this.btnRefreshDashboard.BackColor = Color.Transparent;
            this.btnRefreshDashboard.FlatAppearance.BorderSize = 0;
            this.btnRefreshDashboard.FlatStyle = FlatStyle.Flat;
            this.btnRefreshDashboard.Font = new Font("微软雅黑", 9F);
            this.btnRefreshDashboard.ForeColor = Color.White;
            this.btnRefreshDashboard.Location = new Point(640, 25);
            this.btnRefreshDashboard.Margin = new Padding(4);
            this.btnRefreshDashboard.Name = "btnRefreshDashboard";
            this.btnRefreshDashboard.Size = new Size(100, 35);
            this.btnRefreshDashboard.TabIndex = 2;
            this.btnRefreshDashboard.Text = "🔄 刷新";
            this.btnRefreshDashboard.UseVisualStyleBackColor = false;
            this.btnRefreshDashboard.Click += new EventHandler(this.btnRefreshDashboard_Click);
            // 
            // statsPanel
            // 
            this.statsPanel.Controls.Add(this.subscriptionPanel);
            this.statsPanel.Controls.Add(this.panelWordCount);
            this.statsPanel.Location = new Point(38, 130);
            this.statsPanel.Margin = new Padding(4);
            this.statsPanel.Name = "statsPanel";
            this.statsPanel.Size = new Size(750, 400);
            this.statsPanel.TabIndex = 1;
            // 
            // panelWordCount
            // 
            this.panelWordCount.BackColor = Color.FromArgb(45, 52, 67);
            this.panelWordCount.Controls.Add(this.lblWordCountValue);
            this.panelWordCount.Controls.Add(this.lblWordCount);
            this.panelWordCount.Location = new Point(15, 160);
            this.panelWordCount.Margin = new Padding(8);
            this.panelWordCount.Name = "panelWordCount";
            this.panelWordCount.Size = new Size(240, 100);
            this.panelWordCount.TabIndex = 1;
            this.panelWordCount.BorderStyle = BorderStyle.None;
            this.panelWordCount.Padding = new Padding(10);
            // 
            // lblWordCountValue
            // 
            this.lblWordCountValue.Font = new Font("微软雅黑", 12F, FontStyle.Bold);
            this.lblWordCountValue.ForeColor = Color.White;
            this.lblWordCountValue.Location = new Point(15, 60);
            this.lblWordCountValue.Margin = new Padding(4, 0, 4, 0);
            this.lblWordCountValue.Name = "lblWordCountValue";
            this.lblWordCountValue.Size = new Size(195, 38);
            this.lblWordCountValue.TabIndex = 1;
            this.lblWordCountValue.Text = "0";
            this.lblWordCountValue.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblWordCount
            // 
            this.lblWordCount.AutoSize = true;
            this.lblWordCount.Font = new Font("微软雅黑", 9F);
            this.lblWordCount.ForeColor = Color.FromArgb(150, 150, 150);
            this.lblWordCount.Location = new Point(22, 22);
            this.lblWordCount.Margin = new Padding(4, 0, 4, 0);
            this.lblWordCount.Name = "lblWordCount";
            this.lblWordCount.Size = new Size(82, 24);
            this.lblWordCount.TabIndex = 0;
            this.lblWordCount.Text = "转写字数";
            // 
            // subscriptionPanel
            // 
            this.subscriptionPanel.BackColor = Color.FromArgb(45, 52, 67);
            this.subscriptionPanel.Controls.Add(this.lblSubscriptionStatus);
            this.subscriptionPanel.Controls.Add(this.lblSubscriptionEndTime);
            this.subscriptionPanel.Controls.Add(this.btnRecharge);
            this.subscriptionPanel.Controls.Add(this.lblSubscriptionTitle);
            this.subscriptionPanel.Location = new Point(15, 15);
            this.subscriptionPanel.Margin = new Padding(8);
            this.subscriptionPanel.Name = "subscriptionPanel";
            this.subscriptionPanel.Size = new Size(480, 130);
            this.subscriptionPanel.TabIndex = 0;
            this.subscriptionPanel.BorderStyle = BorderStyle.None;
            this.subscriptionPanel.Padding = new Padding(10);
            // 
            // lblSubscriptionTitle
            // 
            this.lblSubscriptionTitle.AutoSize = true;
            this.lblSubscriptionTitle.Font = new Font("微软雅黑", 10F, FontStyle.Bold);
            this.lblSubscriptionTitle.ForeColor = Color.White;
            this.lblSubscriptionTitle.Location = new Point(15, 15);
            this.lblSubscriptionTitle.Margin = new Padding(4, 0, 4, 0);
            this.lblSubscriptionTitle.Name = "lblSubscriptionTitle";
            this.lblSubscriptionTitle.Size = new Size(129, 27);
            this.lblSubscriptionTitle.TabIndex = 0;
            this.lblSubscriptionTitle.Text = "订阅状态";
            // 
            // lblSubscriptionStatus
            // 
            this.lblSubscriptionStatus.AutoSize = true;
            this.lblSubscriptionStatus.Font = new Font("微软雅黑", 9F);
            this.lblSubscriptionStatus.ForeColor = Color.FromArgb(150, 150, 150);
            this.lblSubscriptionStatus.Location = new Point(15, 50);
            this.lblSubscriptionStatus.Margin = new Padding(4, 0, 4, 0);
            this.lblSubscriptionStatus.Name = "lblSubscriptionStatus";
            this.lblSubscriptionStatus.Size = new Size(82, 24);
            this.lblSubscriptionStatus.TabIndex = 1;
            this.lblSubscriptionStatus.Text = "未激活";
            // 
            // lblSubscriptionEndTime
            // 
            this.lblSubscriptionEndTime.AutoSize = true;
            this.lblSubscriptionEndTime.Font = new Font("微软雅黑", 8F);
            this.lblSubscriptionEndTime.ForeColor = Color.FromArgb(120, 120, 120);
            this.lblSubscriptionEndTime.Location = new Point(15, 80);
            this.lblSubscriptionEndTime.Margin = new Padding(4, 0, 4, 0);
            this.lblSubscriptionEndTime.Name = "lblSubscriptionEndTime";
            this.lblSubscriptionEndTime.Size = new Size(0, 21);
            this.lblSubscriptionEndTime.TabIndex = 2;
            // 
            // btnRecharge
            // 
            this.btnRecharge.BackColor = Color.FromArgb(74, 144, 226);
            this.btnRecharge.FlatAppearance.BorderSize = 0;
            this.btnRecharge.FlatStyle = FlatStyle.Flat;
            this.btnRecharge.Font = new Font("微软雅黑", 9F);
            this.btnRecharge.ForeColor = Color.White;
            this.btnRecharge.Location = new Point(350, 45);
            this.btnRecharge.Margin = new Padding(4);
            this.btnRecharge.Name = "btnRecharge";
            this.btnRecharge.Size = new Size(80, 35);
            this.btnRecharge.TabIndex = 3;
            this.btnRecharge.Text = "充值";
            this.btnRecharge.UseVisualStyleBackColor = false;
            this.btnRecharge.Click += new EventHandler(this.btnRecharge_Click);
            // 
            // lnkDocumentation
            // 
            this.lnkDocumentation.ActiveLinkColor = Color.FromArgb(100, 149, 237);
            this.lnkDocumentation.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lnkDocumentation.AutoSize = true;
            this.lnkDocumentation.Font = new Font("微软雅黑", 10F);
            this.lnkDocumentation.LinkBehavior = LinkBehavior.HoverUnderline;
            this.lnkDocumentation.LinkColor = Color.FromArgb(74, 144, 226);
            this.lnkDocumentation.Location = new Point(38, 850);
            this.lnkDocumentation.Name = "lnkDocumentation";
            this.lnkDocumentation.Size = new Size(92, 27);
            this.lnkDocumentation.TabIndex = 3;
            this.lnkDocumentation.TabStop = true;
            this.lnkDocumentation.Text = "使用文档";
            this.lnkDocumentation.VisitedLinkColor = Color.FromArgb(74, 144, 226);
            this.lnkDocumentation.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkDocumentation_LinkClicked);
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new SizeF(9F, 18F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(35, 42, 57);
            this.ClientSize = new Size(1200, 900);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.sidePanel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.Name = "MainWindow";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "耳语输入法 - 最好用的中文语音输入法";
            this.sidePanel.ResumeLayout(false);
            this.sidePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picAppIcon)).EndInit();
            this.mainPanel.ResumeLayout(false);
            this.pnlSettings.ResumeLayout(false);
            this.pnlSettings.PerformLayout();
            this.pnlHotwords.ResumeLayout(false);
            this.pnlHotwords.PerformLayout();
            this.pnlDashboard.ResumeLayout(false);
            this.statsPanel.ResumeLayout(false);
            this.panelWordCount.ResumeLayout(false);
            this.panelWordCount.PerformLayout();
            this.subscriptionPanel.ResumeLayout(false);
            this.subscriptionPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

    }
}
