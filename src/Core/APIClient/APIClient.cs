/*
 * Sends the app's HTTP requests through one shared HttpClient and turns each reply body into an
 * APIResponse<T>. The two public methods only build the request: one sends a JSON body, the other
 * a multipart form with one file. Both hand the request to SendAsync, which adds the bearer token,
 * sends, logs and maps failures. The token is the only mutable shared state, and each send reads
 * it once. A 401 status and an unreadable body become APIResponseException, while other statuses
 * are still parsed as a normal response.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using wisper.Models.APIModels;
using wisper.Utils.Logger;
using HttpMethod = wisper.Models.APIModels.HttpMethod;

namespace wisper.Core
{
    /// <summary>
    /// API客户端：发送JSON与multipart请求，解析统一响应
    /// </summary>
    public class APIClient
    {
        #region Singleton

        private static readonly Lazy<APIClient> _instance = new Lazy<APIClient>(() => new APIClient());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static APIClient Shared => _instance.Value;

        private APIClient()
        {
            _logger = LoggerFactory.GetLogger("APIClient");
            // One client serves every request for the life of the process. The 10-second timeout
            // covers the whole send, including buffering the body. A timeout surfaces as the
            // HttpClient cancellation exception, not as APIResponseException.
            _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        }

        #endregion

        #region Fields

        private readonly ILogger _logger;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Volatile so that a token set on one thread is seen by sends started on other threads.
        /// Null means no Authorization header is added.
        /// </summary>
        private volatile string _jwtToken;

        #endregion

        #region Public Methods

        /// <summary>
        /// 设置JWT令牌，null 或空字符串表示清除
        /// </summary>
        /// <param name="token">JWT令牌</param>
        public void SetJWTToken(string token)
        {
            // Null and empty both clear the token, so no request carries a Bearer header with an
            // empty value.
            _jwtToken = string.IsNullOrEmpty(token) ? null : token;
        }

        /// <summary>
        /// 发送JSON请求
        /// </summary>
        /// <param name="method">请求方法</param>
        /// <param name="url">接口地址</param>
        /// <param name="body">请求体，为 null 时不发送</param>
        public Task<APIResponse<T>> SendJsonRequestAsync<T>(HttpMethod method, string url, object body)
        {
            // The verb text is the name of the enum member, so the member names must be valid HTTP
            // method names.
            var request = new HttpRequestMessage(new System.Net.Http.HttpMethod(method.ToString()), url);
            if (body != null)
            {
                // Serialized with Newtonsoft defaults and sent as UTF-8 with the configured
                // content type. A null body leaves the request with no content at all.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, APIConfig.Headers.ContentType);
            }
            return SendAsync<T>(request);
        }

        /// <summary>
        /// 发送multipart/form-data请求（表单字段加一个文件）
        /// </summary>
        /// <param name="url">接口地址</param>
        /// <param name="fields">表单字段</param>
        /// <param name="fileData">文件内容</param>
        /// <param name="fileName">文件名</param>
        /// <param name="mimeType">文件类型</param>
        public Task<APIResponse<T>> SendMultipartRequestAsync<T>(string url, Dictionary<string, string> fields, byte[] fileData, string fileName, string mimeType)
        {
            var content = new MultipartFormDataContent();
            foreach (var field in fields)
            {
                // Field names are wrapped in quotes for the Content-Disposition header. A null
                // value is sent as an empty string, not dropped.
                content.Add(new StringContent(field.Value ?? "", Encoding.UTF8), $"\"{field.Key}\"");
            }
            var fileContent = new ByteArrayContent(fileData);
            // Parse throws on a malformed type string, so the failure happens before anything is
            // sent.
            fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse(mimeType);
            // The file always goes under the part name "file", with the caller's file name.
            content.Add(fileContent, "\"file\"", fileName);

            return SendAsync<T>(new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url) { Content = content });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 发送请求并解析响应；HTTP 401 抛出 Unauthorized，无法解析的响应抛出 ParsingError
        /// </summary>
        private async Task<APIResponse<T>> SendAsync<T>(HttpRequestMessage request)
        {
            // Copied once into a local so that the header uses a single token even if SetJWTToken
            // runs during the send.
            var token = _jwtToken;
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            _logger.LogInfo($"发送请求: {request.Method} {request.RequestUri}");
            // Disposing the request also disposes its content, so a message built by the public
            // methods cannot be sent twice.
            using (request)
            using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
            {
                // The whole body is read as text before any status check. ConfigureAwait(false)
                // keeps the continuations here off the caller's synchronization context.
                var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                _logger.LogDebug($"响应: {(int)response.StatusCode} {responseText}");

                // Checked before parsing because a 401 body need not match the response shape.
                // Other error statuses fall through and are parsed like a success.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _logger.LogWarning($"请求未授权: {request.RequestUri}");
                    throw new APIResponseException(APIResponseErrorType.Unauthorized, "登录已失效，请重新登录", 401);
                }

                try
                {
                    var result = JsonConvert.DeserializeObject<APIResponse<T>>(responseText);
                    // Newtonsoft returns null for an empty or "null" body. Throwing
                    // JsonSerializationException here sends that case into the catch below, so it
                    // also becomes ParsingError.
                    if (result == null)
                    {
                        throw new JsonSerializationException("响应内容为空");
                    }
                    return result;
                }
                catch (JsonException ex)
                {
                    _logger.LogError($"响应解析失败: {ex.Message}");
                    // The HTTP status is kept so callers can tell a malformed success from a
                    // malformed error reply.
                    throw new APIResponseException(APIResponseErrorType.ParsingError, $"响应解析失败: {ex.Message}", ex, (int)response.StatusCode);
                }
            }
        }

        #endregion
    }
}
