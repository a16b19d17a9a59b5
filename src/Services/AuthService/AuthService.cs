/*
 * Sends phone verification codes, logs in with a code and fetches the current user, all through
 * the shared APIClient. After a successful login with a non-empty token, the token is saved
 * through ConfigManager and set on APIClient, and the phone number and login time are stored
 * alongside it. The constructor reads the saved token back into APIClient the first time Shared is
 * read, so later requests can carry it. SendVerificationCodeAsync hands back the raw response and
 * rethrows exceptions unchanged, while the other request methods return only Data and turn every
 * failure into an APIResponseException.
 */
using System;
using System.Threading.Tasks;
using wisper.Core;
using wisper.Models.APIModels;
using wisper.Models;
using wisper.Utils.Logger;

namespace wisper.Services.AuthService
{
    /// <summary>
    /// 认证服务实现
    /// </summary>
    public class AuthService
    {
        #region Singleton

        /// <summary>
        /// Lazy&lt;T&gt; built from a factory alone is thread-safe in ExecutionAndPublication mode,
        /// so concurrent first reads of Shared still run the constructor, and with it the token
        /// restore, exactly once.
        /// </summary>
        private static readonly Lazy<AuthService> _instance = new Lazy<AuthService>(() => new AuthService());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static AuthService Shared => _instance.Value;

        private AuthService()
        {
            // The fields are assigned before the token lookup below, which depends on both
            // _configManager and _apiClient already being set.
            _apiClient = Core.APIClient.Shared;
            _logger = LoggerFactory.GetLogger("AuthService");
            _configManager = Core.ConfigManager.ConfigManager.Shared;

            // 初始化时从安全存储加载JWT令牌
            var savedToken = _configManager.GetJWTToken();
            // A null or empty saved token leaves APIClient without a token, so requests go out
            // with whatever state the client already had.
            if (!string.IsNullOrEmpty(savedToken))
            {
                _apiClient.SetJWTToken(savedToken);
                _logger.LogInfo("已加载保存的JWT令牌");
            }
        }

        #endregion

        #region Fields

        private readonly Core.APIClient _apiClient;
        private readonly ILogger _logger;
        private readonly Core.ConfigManager.ConfigManager _configManager;

        #endregion

        #region Public Methods

        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <param name="phoneNumber">手机号码</param>
        /// <returns>发送结果响应</returns>
        public async Task<APIResponse<bool>> SendVerificationCodeAsync(string phoneNumber)
        {
            // The caller gets the whole APIResponse, failures included, and must check Success
            // itself; nothing here throws for a server-side failure.
            try
            {
                _logger.LogInfo($"AuthService开始发送验证码: {phoneNumber}");

                var request = new SendVerificationCodeRequest(phoneNumber);
                _logger.LogInfo($"创建验证码请求对象完成，准备调用API");

                _logger.LogInfo($"调用APIClient.SendJsonRequestAsync，URL: {APIConfig.Endpoints.SendVerificationCode}");

                // ConfigureAwait(false) means the logging and return after this await may run off
                // the caller's synchronization context; it is the only await in these services
                // that does this.
                var response = await _apiClient.SendJsonRequestAsync<bool>(
                    HttpMethod.POST,
                    APIConfig.Endpoints.SendVerificationCode,
                    request
                ).ConfigureAwait(false);

                _logger.LogInfo($"APIClient.SendJsonRequestAsync调用完成");

                if (response.Success)
                {
                    _logger.LogInfo($"验证码发送成功: {phoneNumber}");
                }
                else
                {
                    _logger.LogError($"验证码发送失败: {response.Message}, Code: {response.Code}");
                }

                return response;
            }
            catch (TaskCanceledException ex)
            {
                // Each catch only logs, then uses a bare throw, so the caller receives the
                // original exception type and stack trace.
                _logger.LogError($"发送验证码请求超时: {ex.Message}");
                _logger.LogError($"超时异常堆栈: {ex.StackTrace}");
                // 不要吞掉异常，让上层能够处理
                throw;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                _logger.LogError($"发送验证码网络异常: {ex.Message}");
                _logger.LogError($"网络异常堆栈: {ex.StackTrace}");
                // 不要吞掉异常，让上层能够处理
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError($"发送验证码异常: {ex.Message}");
                _logger.LogError($"异常类型: {ex.GetType().Name}");
                _logger.LogError($"异常堆栈: {ex.StackTrace}");
                // 不要吞掉异常，让上层能够处理
                throw;
            }
        }

        /// <summary>
        /// 发送短信验证码
        /// </summary>
        /// <param name="phoneNumber">手机号码</param>
        /// <returns>发送结果</returns>
        public async Task<bool> SendSMSCodeAsync(string phoneNumber)
        {
            // Unlike SendVerificationCodeAsync, this posts a SendSMSCodeRequest to the same
            // endpoint and reports failure only by throwing APIResponseException.
            try
            {
                var request = new SendSMSCodeRequest(phoneNumber);
                var response = await _apiClient.SendJsonRequestAsync<bool>(
                    HttpMethod.POST,
                    APIConfig.Endpoints.SendVerificationCode, // 使用相同的端点
                    request
                );

                if (response.Success)
                {
                    _logger.LogInfo($"短信验证码发送成功: {phoneNumber}");
                    // A successful response whose Data is false returns false rather than
                    // throwing.
                    return response.Data;
                }
                else
                {
                    _logger.LogError($"短信验证码发送失败: {response.Message}");
                    // This exception is caught by the first catch below and rethrown as is, which
                    // keeps the final catch from rewrapping it as UnknownError.
                    throw new APIResponseException(
                        APIResponseErrorType.ServerError,
                        response.Message,
                        response.Code
                    );
                }
            }
            catch (APIResponseException)
            {
                // 重新抛出API异常
                throw;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                _logger.LogError($"短信验证码发送网络异常: {ex.Message}");
                throw new APIResponseException(
                    APIResponseErrorType.NetworkError,
                    $"网络请求失败: {ex.Message}",
                    -1
                );
            }
            catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException)
            {
                // Only a cancellation whose inner exception is a TimeoutException lands here with
                // code -1001; any other TaskCanceledException falls through to the final catch as
                // UnknownError with code -1. The message text is fixed and is not read from any
                // configured timeout.
                _logger.LogError($"短信验证码发送超时: {ex.Message}");
                throw new APIResponseException(
                    APIResponseErrorType.Timeout,
                    $"请求超时: 服务器响应时间超过10秒",
                    -1001
                );
            }
            catch (Exception ex)
            {
                _logger.LogError($"短信验证码发送异常: {ex.Message}");
                throw new APIResponseException(
                    APIResponseErrorType.UnknownError,
                    $"发送短信验证码异常: {ex.Message}",
                    -1
                );
            }
        }

        /// <summary>
        /// 一键登录/注册（验证码登录）
        /// </summary>
        /// <param name="phoneNumber">手机号码</param>
        /// <param name="verificationCode">验证码</param>
        /// <param name="inviteCode">邀请码（可选）</param>
        /// <returns>登录响应</returns>
        public async Task<LoginResponse> VerifyCodeLoginAsync(string phoneNumber, string verificationCode, string inviteCode = null)
        {
            try
            {
                // inviteCode defaults to null and is passed through to the request unchanged.
                var request = new VerifyCodeLoginRequest(phoneNumber, verificationCode, inviteCode);
                var response = await _apiClient.SendJsonRequestAsync<LoginResponse>(
                    HttpMethod.POST,
                    APIConfig.Endpoints.VerifyCodeLogin,
                    request
                );

                // If Data is null, reading Token throws a NullReferenceException inside the try,
                // and the final catch turns it into an UnknownError that keeps the original as its
                // inner exception.
                if (response.Success)
                {
                    _logger.LogInfo($"登录成功: {phoneNumber}");

                    // 保存JWT令牌到安全存储
                    if (!string.IsNullOrEmpty(response.Data.Token))
                    {
                        // The token is written to ConfigManager first, so the constructor can
                        // restore it on the next start, and then set on the client for the current
                        // session. An empty token skips all four writes, yet Data is still
                        // returned as a successful login.
                        _configManager.SetJWTToken(response.Data.Token);
                        _apiClient.SetJWTToken(response.Data.Token);
                        _configManager.SetValue("/user/phone", phoneNumber);
                        // The time is local and formatted with a 24-hour clock, so a login at five
                        // past two in the afternoon ends in "14:05:00".
                        _configManager.SetValue("/user/last_login_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    }

                    return response.Data;
                }
                else
                {
                    _logger.LogError($"登录失败: {response.Message}");
                    throw new APIResponseException(
                        APIResponseErrorType.ServerError,
                        response.Message,
                        response.Code
                    );
                }
            }
            catch (APIResponseException)
            {
                // 重新抛出 API 异常
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError($"登录异常: {ex.Message}");
                // Non-API failures keep the original exception as the inner exception instead of
                // passing a numeric code.
                throw new APIResponseException(
                    APIResponseErrorType.UnknownError,
                    $"登录失败: {ex.Message}",
                    ex
                );
            }
        }

        /// <summary>
        /// 获取用户信息V2（统一接口）
        /// </summary>
        /// <returns>用户信息</returns>
        public async Task<User> GetUserInfoV2Async()
        {
            try
            {
                // The GET sends no body; the token set earlier on APIClient is the only per-user
                // state this call relies on here.
                var response = await _apiClient.SendJsonRequestAsync<User>(
                    HttpMethod.GET,
                    APIConfig.Endpoints.MeV2,
                    null
                );

                // 检查响应是否为null
                if (response == null)
                {
                    _logger.LogError("API响应为null，可能是网络错误或反序列化失败");
                    throw new APIResponseException(
                        APIResponseErrorType.UnknownError,
                        "API响应为null",
                        -1
                    );
                }

                if (response.Success)
                {
                    _logger.LogInfo("获取用户信息V2成功");
                    return response.Data;
                }
                else
                {
                    _logger.LogError($"获取用户信息V2失败: {response.Message}");
                    throw new APIResponseException(
                        APIResponseErrorType.ServerError,
                        response.Message,
                        response.Code
                    );
                }
            }
            catch (APIResponseException)
            {
                // 重新抛出 API 异常
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError($"获取用户信息V2异常: {ex.Message}");
                throw new APIResponseException(
                    APIResponseErrorType.UnknownError,
                    $"获取用户信息V2失败: {ex.Message}",
                    ex
                );
            }
        }

        /// <summary>
        /// 设置JWT令牌
        /// </summary>
        /// <param name="token">JWT令牌</param>
        public void SetJWTToken(string token)
        {
            // This only changes the client in memory; nothing is written through ConfigManager, so
            // the constructor will not restore this token on a later start.
            _apiClient.SetJWTToken(token);
        }



        /// <summary>
        /// 用户退出登录
        /// </summary>
        public void Logout()
        {
            // User settings are cleared before the client token is set to null; the log line
            // records the logout after both steps.
            _configManager.ClearUserSettings();
            _apiClient.SetJWTToken(null);
            _logger.LogInfo("用户已登出");
        }



        #endregion
    }
}
