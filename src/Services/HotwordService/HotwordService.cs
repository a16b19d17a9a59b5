/*
 * Adds, deletes and lists hotwords through the shared APIClient using JSON requests. Every method
 * follows the same pattern: on Success it returns Data, and on failure it throws
 * APIResponseException with ServerError and the server's message and code. Any other exception is
 * wrapped as UnknownError with the original kept as the inner exception. APIResponseException is
 * caught first, so the ones thrown inside the try pass through unchanged. None of these methods
 * checks login state before sending.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using wisper.Core;
using wisper.Models.APIModels;
using wisper.Models;
using wisper.Utils.Logger;

namespace wisper.Services.HotwordService
{
    /// <summary>
    /// 热词服务实现
    /// </summary>
    public class HotwordService
    {
        #region Singleton

        /// <summary>
        /// The Lazy factory runs the private constructor once, on the first read of Shared.
        /// </summary>
        private static readonly Lazy<HotwordService> _instance = new Lazy<HotwordService>(() => new HotwordService());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static HotwordService Shared => _instance.Value;

        /// <summary>
        /// Unlike QASRService, this constructor does not check the APIClient or logger for null.
        /// </summary>
        private HotwordService()
        {
            _apiClient = Core.APIClient.Shared;
            _logger = LoggerFactory.GetLogger("HotwordService");
        }

        #endregion

        #region Fields

        private readonly Core.APIClient _apiClient;
        private readonly ILogger _logger;

        #endregion

        #region Public Methods

        /// <summary>
        /// 添加热词
        /// </summary>
        /// <param name="text">热词文本</param>
        /// <param name="weight">权重值</param>
        /// <returns>是否添加成功</returns>
        public async Task<bool> AddHotwordAsync(string text, int weight)
        {
            // Text and weight go into the request unchanged; any range check on weight is left to
            // the request type or the server.
            try
            {
                // 1. 构建请求
                var request = new AddHotwordRequest(text, weight);

                // 2. 发送请求
                var response = await _apiClient.SendJsonRequestAsync<bool>(
                    HttpMethod.POST,
                    APIConfig.Endpoints.AddHotword,
                    request
                );

                // 3. 处理响应
                if (response.Success)
                {
                    _logger.LogInfo($"热词添加成功: {text} (权重: {weight})");
                    // Data is returned as is, so a successful response carrying false yields false
                    // without an exception.
                    return response.Data;
                }
                else
                {
                    _logger.LogError($"热词添加失败: {response.Message}");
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
                _logger.LogError($"添加热词异常: {ex.Message}");
                throw new APIResponseException(
                    APIResponseErrorType.UnknownError,
                    $"添加热词失败: {ex.Message}",
                    ex
                );
            }
        }



        /// <summary>
        /// 删除热词
        /// </summary>
        /// <param name="text">热词文本</param>
        /// <param name="weight">权重值</param>
        /// <returns>是否删除成功</returns>
        public async Task<bool> DeleteHotwordAsync(string text, int weight)
        {
            // Deletion sends both text and weight, the same pair used when adding, with the HTTP
            // DELETE method.
            try
            {
                // 1. 构建请求
                var request = new DeleteHotwordRequest(text, weight);

                // 2. 发送请求
                var response = await _apiClient.SendJsonRequestAsync<bool>(
                    HttpMethod.DELETE,
                    APIConfig.Endpoints.DeleteHotword,
                    request
                );

                // 3. 处理响应
                if (response.Success)
                {
                    _logger.LogInfo($"热词删除成功: {text} (权重: {weight})");
                    // As with adding, a successful response whose Data is false returns false
                    // rather than throwing.
                    return response.Data;
                }
                else
                {
                    _logger.LogError($"热词删除失败: {response.Message}");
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
                _logger.LogError($"删除热词异常: {ex.Message}");
                throw new APIResponseException(
                    APIResponseErrorType.UnknownError,
                    $"删除热词失败: {ex.Message}",
                    ex
                );
            }
        }

        /// <summary>
        /// 获取热词列表
        /// </summary>
        /// <returns>热词列表</returns>
        public async Task<List<Hotword>> GetHotwordListAsync()
        {
            try
            {
                // A GET with a null body; the list is read entirely from the response's Data.
                var response = await _apiClient.SendJsonRequestAsync<List<Hotword>>(
                    HttpMethod.GET,
                    APIConfig.Endpoints.HotwordList,
                    null
                );

                // A null response is reported as UnknownError with code 0 instead of letting a
                // NullReferenceException reach the generic catch.
                if (response == null)
                {
                    _logger.LogError("API 响应为 null，无法获取热词列表。");
                    throw new APIResponseException(
                        APIResponseErrorType.UnknownError,
                        "API 响应为 null，无法获取热词列表。",
                        0
                    );
                }

                if (response.Success)
                {
                    _logger.LogInfo($"获取热词列表成功，共 {response.Data?.Count ?? 0} 个热词");
                    // A successful response with null Data becomes an empty list, so callers can
                    // always iterate the result; the count logged above uses the same fallback and
                    // shows 0 in that case.
                    return response.Data ?? new List<Hotword>();
                }
                else
                {
                    _logger.LogError($"获取热词列表失败: {response.Message}");
                    throw new APIResponseException(
                        APIResponseErrorType.ServerError,
                        response.Message,
                        response.Code
                    );
                }
            }
            catch (APIResponseException)
            {
                // This rethrows both the null-response and the server-failure exceptions without
                // rewrapping them.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError($"获取热词列表异常: {ex.Message}");
                throw new APIResponseException(
                    APIResponseErrorType.UnknownError,
                    $"获取热词列表失败: {ex.Message}",
                    ex
                );
            }
        }



        #endregion
    }
}
