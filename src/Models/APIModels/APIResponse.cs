using Newtonsoft.Json;

namespace wisper.Models.APIModels
{
    /// <summary>
    /// API统一响应：{"code": ..., "msg": ..., "data": ...}，code 为 200 表示成功
    /// </summary>
    /// <typeparam name="T">数据类型</typeparam>
    public class APIResponse<T>
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("msg")]
        public string Message { get; set; }

        /// <summary>
        /// 失败响应的 data 为 null，跳过它以免值类型（如 bool）反序列化失败
        /// </summary>
        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public T Data { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        [JsonIgnore]
        public bool Success => Code == 200;
    }
}
