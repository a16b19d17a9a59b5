/*
 * A borderless, top-most dialog for signing in with a phone number and SMS code, which becomes a
 * logout screen when a token is already stored. The constructor reads the stored token and phone
 * from the shared config and switches the layout between logged-in and login modes. The login
 * button then either logs out, or validates input, calls the auth service, saves the token and
 * phone, and closes with OK. The get-code button requests a code and starts a 60-second countdown
 * on a one-second timer, while a 100 ms timer pulls focus back to the text box the user last
 * entered.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using System.Threading.Tasks;
using wisper.Services.AuthService;
using wisper.Core.ConfigManager;
using wisper.Utils.Logger;

namespace wisper.UI.LoginDialog
{
    public partial class LoginDialog : Form
    {
        private readonly ILogger _logger;
        private readonly AuthService _authService;
        private readonly ConfigManager _configManager;
        /// <summary>
        /// Started only after a code is sent successfully; its tick re-enables the get-code button
        /// once the countdown reaches zero.
        /// </summary>
        private Timer _countdownTimer;
        private Timer _focusTimer; // 焦点保持定时器
        /// <summary>
        /// Seconds left before another code can be requested; StartCountdown resets it to 60 and
        /// each tick subtracts one.
        /// </summary>
        private int _countdownSeconds = 60;
        /// <summary>
        /// True while a box shows grey hint text rather than user input; the click handlers read
        /// such a box as "", so hint text is never validated or sent.
        /// </summary>
        private bool _isPhoneNumberPlaceholder = true;
        private bool _isVerifyCodePlaceholder = true;
        private bool _isInviteCodePlaceholder = true;
        
        // 焦点保持标志
        private bool _shouldMaintainPhoneFocus = false;
        /// <summary>
        /// Set by the box's Enter handler and cleared by its Leave handler; FocusTimer_Tick reads
        /// these to decide which box to refocus.
        /// </summary>
        private bool _shouldMaintainVerifyCodeFocus = false;
        private bool _shouldMaintainInviteCodeFocus = false;

        /// <summary>
        /// LoginSuccessful and LoggedInPhone are set only by a successful login here, while
        /// IsLoggedIn and UserPhone also reflect a state restored from config; Logout clears all
        /// four.
        /// </summary>
        public bool LoginSuccessful { get; private set; }
        public bool IsLoggedIn { get; private set; }
        public string LoggedInPhone { get; private set; } = "";
        public string UserPhone { get; private set; } = "";

        public LoginDialog()
        {
            // Must run first: InitializeUI and CheckLoginStatus use the designer's controls, and
            // the rounded region is computed from pnlMain's designer size.
            InitializeComponent();
            _logger = LoggerFactory.GetLogger("LoginDialog");
            _authService = AuthService.Shared;
            _configManager = ConfigManager.Shared;
            InitializeUI();
            CheckLoginStatus();

            // 设置窗体置顶
            TopMost = true;
            // 不在任务栏显示
            ShowInTaskbar = false;
        }

        private void InitializeUI()
        {
            // 设置双缓冲，防止闪烁
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            
            // 设置应用程序图标
            SetApplicationIcon();
            
            // 设置Logo图标
            SetLogoIcon();
            
            // The region is built from pnlMain's current size, so resizing the panel later leaves
            // the old outline in place.
            SetRoundedCorners();
            
            // 初始化倒计时定时器
            _countdownTimer = new Timer();
            _countdownTimer.Interval = 1000;
            _countdownTimer.Tick += CountdownTimer_Tick;

            // 初始化焦点保持定时器
            _focusTimer = new Timer();
            _focusTimer.Interval = 100; // 每100ms检查一次焦点
            _focusTimer.Tick += FocusTimer_Tick;
            // Runs from construction until OnFormClosed stops and disposes it.
            _focusTimer.Start();
        }

        /// <summary>
        /// Chooses the layout from stored config: the user counts as logged in only when both the
        /// token and the phone are non-empty; a missing value or any exception falls back to the
        /// login layout.
        /// </summary>
        private void CheckLoginStatus()
        {
            try
            {
                // 检查本地配置中是否有登录状态
                string accessToken = _configManager.GetValue<string>(ConfigManager.SettingsKeys.JWT, "");
                string userPhone = _configManager.GetValue<string>(ConfigManager.SettingsKeys.UserAuth.USERPHONE, "");

                if (!string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(userPhone))
                {
                    // 用户已登录
                    IsLoggedIn = true;
                    UserPhone = userPhone;
                    _logger.LogInfo($"用户已登录: {userPhone}");
                    UpdateUIForLoggedInState();
                }
                else
                {
                    // 用户未登录
                    IsLoggedIn = false;
                    UserPhone = "";
                    _logger.LogInfo("用户未登录");
                    UpdateUIForLoginState();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"检查登录状态失败: {ex.Message}");
                IsLoggedIn = false;
                UserPhone = "";
                UpdateUIForLoginState();
            }
        }

        /// <summary>
        /// Hides all input rows and recolours the login button as a logout button; btnLogin_Click
        /// branches on IsLoggedIn, not on the button text.
        /// </summary>
        private void UpdateUIForLoggedInState()
        {
            // 更新UI显示已登录状态
            lblTitle.Text = "已登录";
            lblWarning.Text = $"手机号: {UserPhone}";
            lblWarning.ForeColor = Color.FromArgb(200, 200, 200);
            
            // 隐藏登录相关的输入控件
            lblPhoneLabel.Visible = false;
            pnlPhoneInput.Visible = false;
            lblVerifyCodeLabel.Visible = false;
            pnlVerifyCodeInput.Visible = false;
            lblAgreement.Visible = false;
            
            // 修改登录按钮为退出按钮
            btnLogin.Text = "退出登录";
            btnLogin.BackColor = Color.FromArgb(220, 53, 69); // 红色
        }

        /// <summary>
        /// Restores the designer's texts, colours and visibility, undoing UpdateUIForLoggedInState.
        /// </summary>
        private void UpdateUIForLoginState()
        {
            // 恢复登录界面显示
            lblTitle.Text = "手机号登录";
            lblWarning.Text = "🔒 请输入手机号获取验证码登录";
            lblWarning.ForeColor = Color.FromArgb(255, 165, 0);
            
            // 显示所有输入控件
            lblPhoneLabel.Visible = true;
            pnlPhoneInput.Visible = true;
            lblVerifyCodeLabel.Visible = true;
            pnlVerifyCodeInput.Visible = true;
            lblAgreement.Visible = true;
            
            // 恢复登录按钮
            btnLogin.Text = "登录";
            btnLogin.BackColor = Color.FromArgb(74, 144, 226); // 原始蓝色
        }

        /// <summary>
        /// Removes three config keys, including USERNAME, which this dialog never writes. The
        /// in-memory flags are reset only after all removals succeed, so a failing removal leaves
        /// the dialog in the logged-in state.
        /// </summary>
        private void Logout()
        {
            try
            {
                // 清除本地登录状态
                _configManager.RemoveValue(ConfigManager.SettingsKeys.JWT);
                _configManager.RemoveValue(ConfigManager.SettingsKeys.UserAuth.USERPHONE);
                _configManager.RemoveValue(ConfigManager.SettingsKeys.UserAuth.USERNAME);
                
                IsLoggedIn = false;
                UserPhone = "";
                LoginSuccessful = false;
                LoggedInPhone = "";
                
                _logger.LogInfo("用户已退出登录");
                UpdateUIForLoginState();
                
                MessageBox.Show("已退出登录", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                _logger.LogError($"退出登录失败: {ex.Message}");
                MessageBox.Show($"退出登录失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Clips pnlMain to a rounded rectangle. Each arc's bounding square is radius (10) wide, so
        /// corners are quarter circles of radius 5; for the 533x625 panel the squares sit at (0,0),
        /// (523,0), (523,615) and (0,615). The start angles 180, 270, 0 and 90, each sweeping 90,
        /// trace the outline clockwise.
        /// </summary>
        private void SetRoundedCorners()
        {
            var path = new System.Drawing.Drawing2D.GraphicsPath();
            int radius = 10;
            path.AddArc(0, 0, radius, radius, 180, 90);
            path.AddArc(pnlMain.Width - radius, 0, radius, radius, 270, 90);
            path.AddArc(pnlMain.Width - radius, pnlMain.Height - radius, radius, radius, 0, 90);
            path.AddArc(0, pnlMain.Height - radius, radius, radius, 90, 90);
            path.CloseFigure();
            pnlMain.Region = new Region(path);
            // Region 复制了路径，路径本身在此释放
            path.Dispose();
        }

        #region 事件处理

        private void btnClose_Click(object sender, EventArgs e)
        {
            // The owner sees Cancel, which separates closing the dialog from a successful login
            // (OK).
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void txtPhoneNumber_Enter(object sender, EventArgs e)
        {
            // Clears the hint only on the first entry; text typed earlier stays on later entries.
            if (_isPhoneNumberPlaceholder)
            {
                txtPhoneNumber.Text = "";
                txtPhoneNumber.ForeColor = Color.White;
                _isPhoneNumberPlaceholder = false;
            }
            
            // 设置焦点保持标志
            _shouldMaintainPhoneFocus = true;
        }

        private void txtPhoneNumber_Leave(object sender, EventArgs e)
        {
            // 清除焦点保持标志
            _shouldMaintainPhoneFocus = false;
            
            // Whitespace-only input is replaced by the hint and the flag is set again, so the
            // click handlers then read the box as empty.
            if (string.IsNullOrWhiteSpace(txtPhoneNumber.Text))
            {
                txtPhoneNumber.Text = "请输入手机号";
                txtPhoneNumber.ForeColor = Color.FromArgb(150, 150, 150);
                _isPhoneNumberPlaceholder = true;
            }
        }

        private void txtPhoneNumber_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs every 100 ms. Because Leave clears the flags, it acts only while a box is still the
        /// entered control but lacks keyboard focus. The phone box takes priority through else-if,
        /// and a box still showing its hint is never refocused.
        /// </summary>
        private void FocusTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // 检查当前活动控件，如果不是我们期望的控件，则恢复焦点
                if (this.Visible && !this.IsDisposed)
                {
                    // 如果应该保持手机号输入框焦点但失去了焦点
                    if (_shouldMaintainPhoneFocus && !txtPhoneNumber.Focused && txtPhoneNumber.CanFocus && !_isPhoneNumberPlaceholder)
                    {
                        txtPhoneNumber.Focus();
                    }
                    // 如果应该保持验证码输入框焦点但失去了焦点
                    else if (_shouldMaintainVerifyCodeFocus && !txtVerifyCode.Focused && txtVerifyCode.CanFocus && !_isVerifyCodePlaceholder)
                    {
                        txtVerifyCode.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                // Null-conditional because the timer callback swallows every error and must not
                // throw again from the log call.
                _logger?.LogError($"焦点恢复失败: {ex.Message}");
            }
        }

        private void txtVerifyCode_Enter(object sender, EventArgs e)
        {
            if (_isVerifyCodePlaceholder)
            {
                txtVerifyCode.Text = "";
                txtVerifyCode.ForeColor = Color.White;
                _isVerifyCodePlaceholder = false;
            }
            
            // 设置焦点保持标志
            _shouldMaintainVerifyCodeFocus = true;
        }

        private void txtVerifyCode_Leave(object sender, EventArgs e)
        {
            // 清除焦点保持标志
            _shouldMaintainVerifyCodeFocus = false;
            
            if (string.IsNullOrWhiteSpace(txtVerifyCode.Text))
            {
                txtVerifyCode.Text = "请输入4位验证码";
                txtVerifyCode.ForeColor = Color.FromArgb(150, 150, 150);
                _isVerifyCodePlaceholder = true;
            }
        }

        private void txtVerifyCode_TextChanged(object sender, EventArgs e)
        {
            // 调试输出
            _logger?.LogInfo($"验证码输入框文本变化: 长度 {txtVerifyCode.Text.Length}, 是否为占位符: {_isVerifyCodePlaceholder}");
        }

        /// <summary>
        /// The button is disabled before the request, so repeated clicks cannot send duplicate
        /// codes while it is pending. On success it stays disabled and only the countdown
        /// re-enables it; on failure or an exception it is restored at once.
        /// </summary>
        private async void btnGetVerifyCode_Click(object sender, EventArgs e)
        {
            try
            {
                _logger.LogInfo("开始发送验证码流程");

                // 验证手机号
                string phoneNumber = _isPhoneNumberPlaceholder ? "" : txtPhoneNumber.Text.Trim();
                _logger.LogInfo($"获取到手机号: {phoneNumber}");

                if (string.IsNullOrEmpty(phoneNumber))
                {
                    _logger.LogWarning("手机号为空");
                    MessageBox.Show("请输入手机号", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (!IsValidPhoneNumber(phoneNumber))
                {
                    _logger.LogWarning($"手机号格式不正确: {phoneNumber}");
                    MessageBox.Show("请输入正确的手机号格式", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                _logger.LogInfo("禁用发送按钮，开始发送验证码");

                // 禁用发送按钮
                btnGetVerifyCode.Enabled = false;
                btnGetVerifyCode.Text = "发送中...";

                // 发送验证码
                _logger.LogInfo($"调用AuthService发送验证码: {phoneNumber}");

                // 使用 ConfigureAwait(false) 避免死锁
                var response = await _authService.SendVerificationCodeAsync(phoneNumber).ConfigureAwait(false);

                _logger.LogInfo($"验证码发送完成，响应: Success={response.Success}, Message={response.Message}");

                // 请求期间对话框已关闭时不再更新界面
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }

                if (response.Success)
                {
                    _logger.LogInfo("验证码发送成功，开始倒计时");
                    // 在UI线程中执行UI更新
                    this.Invoke(new Action(() =>
                    {
                        StartCountdown();
                        MessageBox.Show("验证码发送成功", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }));
                }
                else
                {
                    _logger.LogError($"验证码发送失败: {response.Message}");
                    // 在UI线程中执行UI更新
                    this.Invoke(new Action(() =>
                    {
                        MessageBox.Show($"发送验证码失败: {response.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        btnGetVerifyCode.Enabled = true;
                        btnGetVerifyCode.Text = "获取验证码";
                    }));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"发送验证码异常: {ex.Message}");
                _logger.LogError($"异常堆栈: {ex.StackTrace}");
                // 对话框已关闭时无处显示，只记日志
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }
                // 在UI线程中执行UI更新
                this.Invoke(new Action(() =>
                {
                    MessageBox.Show($"发送验证码失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    btnGetVerifyCode.Enabled = true;
                    btnGetVerifyCode.Text = "获取验证码";
                }));
            }
        }

        /// <summary>
        /// Serves both login and logout depending on IsLoggedIn. Input is checked in order: phone
        /// empty, phone format, code empty, code being four digits. The first failure shows a
        /// warning and returns, and the finally block still runs on every return.
        /// </summary>
        private async void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // 如果已经登录，执行退出操作
                if (IsLoggedIn)
                {
                    var result = MessageBox.Show("确定要退出登录吗？", "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.Yes)
                    {
                        Logout();
                    }
                    return;
                }

                // 验证输入
                string phoneNumber = _isPhoneNumberPlaceholder ? "" : txtPhoneNumber.Text.Trim();
                // A code box still showing its hint reads as empty, so the hint is never taken as
                // a code.
                string verifyCode = _isVerifyCodePlaceholder ? "" : txtVerifyCode.Text.Trim();

                if (string.IsNullOrEmpty(phoneNumber))
                {
                    MessageBox.Show("请输入手机号", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (!IsValidPhoneNumber(phoneNumber))
                {
                    MessageBox.Show("请输入正确的手机号格式", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(verifyCode))
                {
                    MessageBox.Show("请输入验证码", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0-9.
                if (verifyCode.Length != 4 || !verifyCode.All(char.IsDigit))
                {
                    MessageBox.Show("请输入4位数字验证码", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // 显示加载状态
                ShowLoading(true);
                btnLogin.Enabled = false;
                btnLogin.Text = "登录中...";

                // 执行验证码登录（邀请码不使用）
                var response = await _authService.VerifyCodeLoginAsync(phoneNumber, verifyCode, null);

                // Success is judged only by a non-empty token. Saving the token and phone to
                // config lets the next CheckLoginStatus restore the logged-in layout.
                if (response != null && !string.IsNullOrEmpty(response.Token))
                {
                    // 保存登录信息
                    _configManager.SetValue(ConfigManager.SettingsKeys.JWT, response.Token);
                    _configManager.SetValue(ConfigManager.SettingsKeys.UserAuth.USERPHONE, phoneNumber);

                    LoginSuccessful = true;
                    LoggedInPhone = phoneNumber;
                    IsLoggedIn = true;
                    UserPhone = phoneNumber;
                    
                    _logger.LogInfo($"登录成功: {phoneNumber}");

                    // 更新UI状态
                    UpdateUIForLoggedInState();

                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // A null or token-less response keeps the entered phone and code so the user
                    // can retry.
                    MessageBox.Show("登录失败：服务器响应异常", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"登录失败: {ex.Message}");
                MessageBox.Show($"登录失败: {ex.Message}", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after validation returns, after a logout and after a login, so the button
                // text is recomputed from IsLoggedIn; after a logout it therefore goes back to the
                // login text.
                ShowLoading(false);
                btnLogin.Enabled = true;
                btnLogin.Text = IsLoggedIn ? "退出登录" : "登录";
            }
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// The label is set right away because the first tick arrives only one second later.
        /// </summary>
        private void StartCountdown()
        {
            _countdownSeconds = 60;
            _countdownTimer.Start();
            UpdateCountdownButton();
        }

        /// <summary>
        /// Trace: StartCountdown shows 60s; the first tick makes 59 and shows 59s; the sixtieth
        /// tick reaches 0, stops the timer and restores the button, about 60 seconds after sending.
        /// </summary>
        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            _countdownSeconds--;
            
            if (_countdownSeconds <= 0)
            {
                _countdownTimer.Stop();
                btnGetVerifyCode.Enabled = true;
                btnGetVerifyCode.Text = "获取验证码";
            }
            else
            {
                UpdateCountdownButton();
            }
        }

        private void UpdateCountdownButton()
        {
            btnGetVerifyCode.Text = $"重新发送({_countdownSeconds}s)";
        }

        private void ShowLoading(bool show)
        {
            lblLoading.Visible = show;
        }

        /// <summary>
        /// Anchored match: 13812345678 passes, while 12812345678 (second digit 2) and any 10- or
        /// 12-digit string fail.
        /// </summary>
        private bool IsValidPhoneNumber(string phoneNumber)
        {
            // 中国手机号格式验证：1开头，第二位为3-9，总共11位
            return System.Text.RegularExpressions.Regex.IsMatch(phoneNumber, @"^1[3-9]\d{9}$");
        }

        #endregion

        #region 重写方法

        /// <summary>
        /// Both timers hold tick handlers that touch this form's controls, so they are stopped and
        /// disposed before the base close handling runs.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _countdownTimer?.Stop();
            _countdownTimer?.Dispose();
            
            _focusTimer?.Stop();
            _focusTimer?.Dispose();
            
            base.OnFormClosed(e);
        }

        /// <summary>
        /// The form has no border or title bar, so a hit on its own client area is reported as the
        /// caption, letting the user drag the window. Only the form's own hit-tests are changed;
        /// child controls receive their own messages.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x84) // WM_NCHITTEST
            {
                base.WndProc(ref m);
                // The default result is computed first so that only plain client-area hits are
                // rewritten, and other areas keep their meaning.
                if ((int)m.Result == 0x01) // HTCLIENT
                {
                    m.Result = (IntPtr)0x02; // HTCAPTION
                }
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// 设置应用程序图标
        /// </summary>
        private void SetApplicationIcon()
        {
            // The resource bitmap is converted to a 32x32 icon; a missing resource or any failure
            // is only logged, and the form keeps its default icon.
            try
            {
                var appIconBitmap = Properties.Resources.AppIcon;
                if (appIconBitmap != null)
                {
                    // 将Bitmap转换为Icon
                    this.Icon = Utils.IconHelper.CreateIconFromResource(appIconBitmap, new Size(32, 32));
                    _logger.LogInfo("登录对话框图标设置成功");
                }
                else
                {
                    _logger.LogWarning("登录对话框图标资源未找到，使用默认图标");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置登录对话框图标失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 设置Logo图标
        /// </summary>
        private void SetLogoIcon()
        {
            try
            {
                var appIconBitmap = Properties.Resources.AppIcon;
                if (appIconBitmap != null && lblLogo != null)
                {
                    // The designer text is cleared so only the image shows; the bitmap is scaled
                    // to the label's 67x62 size. If the resource is missing, the text stays.
                    lblLogo.Text = "";
                    lblLogo.Image = new Bitmap(appIconBitmap, lblLogo.Size);
                    lblLogo.ImageAlign = ContentAlignment.MiddleCenter;
                    _logger.LogInfo("登录界面Logo图标设置成功");
                }
                else
                {
                    _logger.LogWarning("Logo图标资源未找到或lblLogo控件未初始化");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"设置Logo图标失败: {ex.Message}");
            }
        }

        #endregion
    }
}
