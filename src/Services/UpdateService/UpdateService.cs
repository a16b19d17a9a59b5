/*
 * Asks a remote endpoint whether a newer build exists and turns the answer into WinForms dialogs.
 * The call path is CheckForUpdatesAsync, then GetCurrentVersion for the query string, then
 * ShowUpdateDialog when the server reports an update, then OpenUpdateUrl if the user accepts. A
 * single lazily created instance shares one HttpClient with a 30-second timeout, and its default
 * headers are rebuilt on every check. The showNoUpdateMessage flag only controls the "no update"
 * and failure messages; the update prompt appears whenever an update is reported.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using wisper.Core.ConfigManager;
using wisper.Models.APIModels;
using wisper.Utils.Logger;

namespace wisper.Services.UpdateService
{
    /// <summary>
    /// 更新服务
    /// </summary>
    public class UpdateService
    {
        private readonly ILogger _logger;
        private readonly ConfigManager _configManager;
        private readonly HttpClient _httpClient;
        
        // 单例模式
        private static readonly Lazy<UpdateService> _instance = new Lazy<UpdateService>(() => new UpdateService());
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the constructor once, even when several threads
        /// read Shared at the same time.
        /// </summary>
        public static UpdateService Shared => _instance.Value;
        
        /// <summary>
        /// 私有构造函数
        /// </summary>
        private UpdateService()
        {
            _logger = LoggerFactory.GetLogger("UpdateService");
            _configManager = ConfigManager.Shared;
            _httpClient = new HttpClient();
            // A request slower than 30 seconds throws, and CheckForUpdatesAsync catches that and
            // returns null.
            _httpClient.Timeout = TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        /// <param name="showNoUpdateMessage">是否显示无更新消息</param>
        /// <returns>更新检查响应</returns>
        public async Task<UpdateCheckResponse> CheckForUpdatesAsync(bool showNoUpdateMessage = false)
        {
            try
            {
                _logger.LogInfo("开始检查更新");
                
                var currentVersion = GetCurrentVersion();
                var apiUrl = APIConfig.Endpoints.CheckUpdate + "?version=" + currentVersion + "&platform=windows";
                
                // 设置请求头
                _httpClient.DefaultRequestHeaders.Clear();
                // Content-Type is a content header, so HttpClient rejects it through
                // DefaultRequestHeaders.Add; TryAddWithoutValidation skips that check.
                _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", APIConfig.Headers.ContentType);
                
                // 如果有JWT Token，添加授权头
                var jwtToken = _configManager.GetJWTToken();
                if (!string.IsNullOrEmpty(jwtToken))
                {
                    // The headers were cleared just above, so each call carries at most one
                    // Authorization value; without the clear, a second check would send the token
                    // twice.
                    _httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {jwtToken}");
                }
                
                var response = await _httpClient.GetAsync(apiUrl);
                // The body is read for every HTTP status, and success is judged only from the Code
                // field inside it.
                var responseContent = await response.Content.ReadAsStringAsync();
                
                _logger.LogInfo($"更新检查响应: {responseContent}");
                
                // A body that is not valid JSON throws here and ends in the catch block, which
                // returns null.
                var updateCheckResponse = JsonConvert.DeserializeObject<UpdateCheckResponse>(responseContent);
                
                if (updateCheckResponse?.Code == 200)
                {
                    // A missing Data object is treated the same as "no update needed".
                    if (updateCheckResponse.Data?.IsNeedUpdate == true)
                    {
                        _logger.LogInfo($"发现新版本: {updateCheckResponse.Data.UpdateVersion}");
                        // The dialog is modal, so the returned task does not complete until the
                        // user answers it.
                        ShowUpdateDialog(updateCheckResponse.Data);
                    }
                    else
                    {
                        _logger.LogInfo("当前已是最新版本");
                        if (showNoUpdateMessage)
                        {
                            MessageBox.Show("当前已是最新版本", "检查更新", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }
                else
                {
                    _logger.LogError($"更新检查失败: {updateCheckResponse?.Msg}");
                    if (showNoUpdateMessage)
                    {
                        MessageBox.Show("检查更新失败，请稍后重试", "检查更新", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                
                // A parsed response is returned even when Code is not 200, so callers can inspect
                // Code and Msg themselves.
                return updateCheckResponse;
            }
            catch (Exception ex)
            {
                _logger.LogError($"检查更新异常: {ex.Message}");
                if (showNoUpdateMessage)
                {
                    MessageBox.Show("检查更新失败，请检查网络连接", "检查更新", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return null;
            }
        }

        /// <summary>
        /// 获取当前版本
        /// </summary>
        /// <returns>当前版本号</returns>
        public string GetCurrentVersion()
        {
            try
            {
                // 直接从程序集属性读取版本号
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
            }
            catch (Exception ex)
            {
                _logger.LogError($"获取当前版本失败: {ex.Message}");
                // On failure the query sends this fixed version string instead.
                return "1.0.0.0";
            }
        }

        /// <summary>
        /// 显示更新对话框
        /// </summary>
        /// <param name="updateData">更新数据</param>
        private void ShowUpdateDialog(UpdateData updateData)
        {
            try
            {
                var message = $"发现新版本 {updateData.UpdateVersion}\n\n更新内容：\n{updateData.UpdateDesc}\n\n是否立即下载更新？";
                // FocusUpdate changes only the title and the icon; the buttons stay Yes/No, so the
                // user can still decline.
                var title = updateData.FocusUpdate ? "重要更新" : "发现新版本";
                var icon = updateData.FocusUpdate ? MessageBoxIcon.Warning : MessageBoxIcon.Information;
                
                var result = MessageBox.Show(message, title, MessageBoxButtons.YesNo, icon);
                
                if (result == DialogResult.Yes)
                {
                    // 打开更新链接
                    OpenUpdateUrl(updateData.UpdateUrl);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"显示更新对话框失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 打开更新链接
        /// </summary>
        /// <param name="updateUrl">更新链接</param>
        private void OpenUpdateUrl(string updateUrl)
        {
            try
            {
                // An empty or null link does nothing and shows no message.
                if (!string.IsNullOrEmpty(updateUrl))
                {
                    // Only absolute http and https links get past this check, so schemes such as
                    // file: are never handed to the shell.
                    if (!Uri.TryCreate(updateUrl, UriKind.Absolute, out var uri) ||
                        (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    {
                        _logger.LogError($"更新链接无效: {updateUrl}");
                        MessageBox.Show("无法打开更新链接，请手动访问官网下载最新版本", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // UseShellExecute lets the shell open the URL in the default browser instead
                    // of treating it as an executable path.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = uri.AbsoluteUri,
                        UseShellExecute = true
                    });
                    _logger.LogInfo($"已打开更新链接: {updateUrl}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"打开更新链接失败: {ex.Message}");
                MessageBox.Show("无法打开更新链接，请手动访问官网下载最新版本", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // The service is a shared singleton, so after this call later checks fail on the
            // disposed client and return null through the catch block.
            _httpClient?.Dispose();
        }
    }
}
