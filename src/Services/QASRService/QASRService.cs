/*
 * Runs speech recognition by sending audio bytes as a multipart form to the recognition endpoint,
 * and updates existing recognition records with JSON. Each public method first checks that a JWT
 * token is stored in ConfigManager, and this check sits outside the try so the
 * UnauthorizedAccessException reaches the caller unwrapped. RecognizeAudioFileAsync builds the
 * form from fileType, a fixed version and only those optional arguments that are set.
 * RecognizeAudioAsync is a shorthand that fixes osType and returns just the text.
 * APIResponseException and ArgumentException pass through unchanged, and any other exception
 * becomes UnknownError with code 0.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using wisper.Core;
using wisper.Models.APIModels;
using wisper.Models;
using wisper.Utils.Logger;

namespace wisper.Services.QASRService
{
    /// <summary>
    /// 语音识别服务实现（基于QuickTranscribeService功能）
    /// </summary>
    public class QASRService
    {
        #region Singleton

        /// <summary>
        /// If the constructor throws, Lazy&lt;T&gt; in its default mode caches that exception, so
        /// every later read of Shared throws the same InvalidOperationException.
        /// </summary>
        private static readonly Lazy<QASRService> _instance = new Lazy<QASRService>(() => new QASRService());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static QASRService Shared => _instance.Value;

        /// <summary>
        /// Both dependencies are checked right after assignment, so a null client or logger fails
        /// on first access to Shared rather than on the first request.
        /// </summary>
        private QASRService()
        {
            _apiClient = Core.APIClient.Shared;
            _logger = LoggerFactory.GetLogger("QASRService");

            if (_apiClient == null)
            {
                throw new InvalidOperationException("APIClient初始化失败");
            }

            if (_logger == null)
            {
                throw new InvalidOperationException("Logger初始化失败");
            }
        }

        #endregion

        #region Fields

        private readonly Core.APIClient _apiClient;
        private readonly ILogger _logger;

        #endregion

        #region Public Methods

        /// <summary>
        /// 语音识别（基于QuickTranscribeService.recognizeAudioFile）
        /// </summary>
        /// <param name="fileType">音频文件类型（如：wav, mp3）</param>
        /// <param name="audioData">音频数据（字节数组）</param>
        /// <param name="appID">应用ID（可选）</param>
        /// <param name="appName">应用名称（可选）</param>
        /// <param name="osType">操作系统类型（可选）</param>
        /// <param name="outLanguage">输出语言（可选）</param>
        /// <param name="overOver">停顿自动分段（可选）</param>
        /// <returns>音频识别响应</returns>
        public async Task<RecognizeAudioFileResponse> RecognizeAudioFileAsync(
            string fileType,
            byte[] audioData,
            string appID = null,
            string appName = null,
            string osType = null,
            string outLanguage = null,
            bool? overOver = null)
        {
            // 检查登录状态
            if (!IsUserLoggedIn())
            {
                // This sits outside the try, so the exception is not converted into an
                // APIResponseException by the generic catch.
                _logger.LogWarning("用户未登录，跳过音频识别");
                throw new UnauthorizedAccessException("用户未登录，请先登录后再使用语音识别功能");
            }

            try
            {
                // 记录传入的参数
                _logger.LogInfo($"[QASR] 开始语音识别，参数:");
                _logger.LogInfo($"[QASR] - fileType: {fileType}");
                _logger.LogInfo($"[QASR] - appID: {appID ?? "null"}");
                _logger.LogInfo($"[QASR] - appName: {appName ?? "null"}");
                _logger.LogInfo($"[QASR] - osType: {osType ?? "null"}");
                _logger.LogInfo($"[QASR] - outLanguage: {outLanguage ?? "null"}");
                _logger.LogInfo($"[QASR] - overOver: {overOver?.ToString() ?? "null"}");
                // The null-safe length is needed because this logging runs before audioData is
                // validated below.
                _logger.LogInfo($"[QASR] - audioData length: {audioData?.Length ?? 0} bytes");

                // 验证参数
                if (audioData == null || audioData.Length == 0)
                {
                    // The ArgumentException catch below rethrows this unchanged, so callers see
                    // ArgumentException rather than APIResponseException.
                    throw new ArgumentException("音频数据不能为空");
                }

                if (string.IsNullOrEmpty(fileType))
                {
                    throw new ArgumentException("文件类型不能为空");
                }

                // 构建表单数据（使用Dictionary<string, string>）
                var formData = new Dictionary<string, string>
                {
                    ["file_type"] = fileType,
                    ["version"] = "v2"
                };
                // file_type and version are always sent, and the optional fields below are added
                // only when they are non-null and non-empty.
                _logger.LogInfo($"[QASR] 初始表单数据: file_type={fileType}, version=v2");

                // 如果提供了appID，添加到表单数据
                if (!string.IsNullOrEmpty(appID))
                {
                    formData["app_id"] = appID;
                    _logger.LogInfo($"[QASR] 添加 app_id: {appID}");
                }

                // 如果提供了appName，添加到表单数据
                if (!string.IsNullOrEmpty(appName))
                {
                    formData["app_name"] = appName;
                    _logger.LogInfo($"[QASR] 添加 app_name: {appName}");
                }

                // 如果提供了osType，添加到表单数据
                if (!string.IsNullOrEmpty(osType))
                {
                    formData["os_type"] = osType;
                    _logger.LogInfo($"[QASR] 添加 os_type: {osType}");
                }

                // 如果提供了outLanguage，添加到表单数据
                if (!string.IsNullOrEmpty(outLanguage))
                {
                    formData["out_language"] = outLanguage;
                    _logger.LogInfo($"[QASR] 添加 out_language: {outLanguage}");
                }

                // 如果提供了overOver，添加到表单数据
                if (overOver.HasValue)
                {
                    // bool.ToString gives "True" or "False", and lowercasing sends "true" or
                    // "false"; a null overOver leaves the field out entirely instead of sending
                    // false.
                    var overOverValue = overOver.Value.ToString().ToLower();
                    formData["over_over"] = overOverValue;
                    _logger.LogInfo($"[QASR] ✅ 添加 over_over 参数: {overOverValue}");
                }
                else
                {
                    _logger.LogInfo($"[QASR] ⚠️ over_over 参数为 null，不添加到请求中");
                }

                // The count ranges from 2 to 7; for example, fileType "wav" with osType "Windows"
                // and no other options gives 3 fields.
                _logger.LogInfo($"[QASR] 最终表单字段数量: {formData.Count}");

                // 发送multipart/form-data请求（使用动态文件名和MIME类型）
                var response = await _apiClient.SendMultipartRequestAsync<RecognizeAudioFileResponse>(
                    APIConfig.Endpoints.QASRRecognize,
                    formData,
                    audioData,
                    $"audio.{fileType}",
                    $"audio/{fileType}");

                // The file name and MIME type above use fileType verbatim, so "wav" is sent as
                // "audio.wav" with "audio/wav", and "mp3" as "audio.mp3" with "audio/mp3".
                if (response == null)
                {
                    _logger.LogError("API响应为空");
                    throw new APIResponseException(
                        APIResponseErrorType.ServerError,
                        "API响应为空",
                        null,
                        0);
                }

                if (response.Success)
                {
                    _logger.LogInfo($"语音识别成功: {response.Data?.Text}");
                    _logger.LogInfo($"[QASR] 响应OverOver字段: {response.Data?.OverOver?.ToString() ?? "null"}");
                    // Data may be null even on success; RecognizeAudioAsync turns that case into
                    // an empty string.
                    return response.Data;
                }
                else
                {
                    _logger.LogError($"语音识别失败: {response.Message}");
                    // When the server supplies no message, the fixed fallback text is used so the
                    // exception message is never null.
                    throw new APIResponseException(
                        APIResponseErrorType.ServerError,
                        response.Message ?? "未知错误",
                        response.Code);
                }
            }
            catch (APIResponseException)
            {
                // 重新抛出APIResponseException
                throw;
            }
            catch (ArgumentException ex)
            {
                // 参数错误直接抛出
                _logger.LogError($"参数错误: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError($"语音识别异常: {ex.Message}");
                // Wrapped failures keep the original exception and use code 0, the same code as
                // the null-response case.
                throw new APIResponseException(
                    APIResponseErrorType.UnknownError,
                    $"语音识别失败: {ex.Message}",
                    ex,
                    0);
            }
        }

        /// <summary>
        /// 检查用户是否已登录
        /// </summary>
        /// <returns>是否已登录</returns>
        private bool IsUserLoggedIn()
        {
            // Login is judged only by whether a non-empty token is stored; its expiry or validity
            // is not checked here.
            var jwtToken = Core.ConfigManager.ConfigManager.Shared.GetJWTToken();
            return !string.IsNullOrEmpty(jwtToken);
        }

        /// <summary>
        /// 语音识别（简化方法，只返回文本）
        /// </summary>
        /// <param name="audioData">音频数据（字节数组）</param>
        /// <param name="fileType">文件类型（默认：wav）</param>
        /// <returns>识别后的文本</returns>
        public async Task<string> RecognizeAudioAsync(byte[] audioData, string fileType = "wav")
        {
            // 检查登录状态
            if (!IsUserLoggedIn())
            {
                _logger.LogWarning("用户未登录，跳过音频识别");
                throw new UnauthorizedAccessException("用户未登录，请先登录后再使用语音识别功能");
            }

            // The login check runs again inside RecognizeAudioFileAsync. Only osType is set to
            // "Windows", so app_id, app_name, out_language and over_over are all left out of the
            // form.
            var response = await RecognizeAudioFileAsync(fileType, audioData, osType: "Windows");
            // Both a null response and null Text produce an empty string, so callers cannot tell
            // "nothing recognized" from "no data returned".
            return response?.Text ?? string.Empty;
        }

        /// <summary>
        /// 更新语音识别记录
        /// </summary>
        /// <param name="id">识别记录ID（必填）</param>
        /// <param name="appId">应用ID（可选）</param>
        /// <param name="appName">应用名称（可选）</param>
        /// <param name="textInputMethod">文本输入方式（可选）</param>
        /// <param name="osType">操作系统类型（可选）</param>
        /// <returns>是否更新成功</returns>
        public async Task<bool> UpdateRecognizeRecordAsync(
            string id,
            string appId = null,
            string appName = null,
            string textInputMethod = null,
            string osType = null)
        {
            // 检查登录状态
            if (!IsUserLoggedIn())
            {
                _logger.LogWarning("用户未登录，跳过更新识别记录");
                throw new UnauthorizedAccessException("用户未登录，请先登录后再使用此功能");
            }

            try
            {
                // 记录传入的参数
                _logger.LogInfo($"[QASR] 开始更新语音识别记录，参数:");
                _logger.LogInfo($"[QASR] - id: {id}");
                _logger.LogInfo($"[QASR] - appId: {appId ?? "null"}");
                _logger.LogInfo($"[QASR] - appName: {appName ?? "null"}");
                _logger.LogInfo($"[QASR] - textInputMethod: {textInputMethod ?? "null"}");
                _logger.LogInfo($"[QASR] - osType: {osType ?? "null"}");

                // 验证参数
                if (string.IsNullOrEmpty(id))
                {
                    // The ArgumentException catch rethrows this as is, after logging it.
                    throw new ArgumentException("识别记录ID不能为空");
                }

                // The optional fields are copied as given, including nulls; id is the only one
                // validated here.
                var request = new UpdateRecognizeRecordRequest
                {
                    Id = id,
                    AppId = appId,
                    AppName = appName,
                    TextInputMethod = textInputMethod,
                    OsType = osType
                };

                // This is sent as a JSON POST, unlike recognition, which uses a multipart form.
                var response = await _apiClient.SendJsonRequestAsync<bool>(HttpMethod.POST, APIConfig.Endpoints.QASRUpdateRecord, request);

                if (response == null)
                {
                    _logger.LogError("更新识别记录API响应为空");
                    throw new APIResponseException(
                        APIResponseErrorType.ServerError,
                        "API响应为空",
                        null,
                        0);
                }

                if (response.Success)
                {
                    _logger.LogInfo($"更新语音识别记录成功: {id}");
                    // Data is returned as is, so the server can report success with false.
                    return response.Data;
                }
                else
                {
                    _logger.LogError($"更新语音识别记录失败: {response.Message}");
                    // A server-side failure returns false rather than throwing, so the caller gets
                    // neither the message nor the code, which differs from
                    // RecognizeAudioFileAsync.
                    return false;
                }
            }
            catch (APIResponseException)
            {
                throw;
            }
            catch (ArgumentException ex)
            {
                _logger.LogError($"参数错误: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError($"更新语音识别记录异常: {ex.Message}");
                // As in recognition, non-API failures are wrapped with the original exception and
                // code 0.
                throw new APIResponseException(
                    APIResponseErrorType.UnknownError,
                    $"更新识别记录失败: {ex.Message}",
                    ex,
                    0);
            }
        }

        #endregion


    }
}
