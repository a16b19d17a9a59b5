using Newtonsoft.Json;

namespace wisper.Models.APIModels
{
    /// <summary>
    /// 更新检查响应
    /// </summary>
    public class UpdateCheckResponse
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("data")]
        public UpdateData Data { get; set; }
    }

    /// <summary>
    /// 更新信息
    /// </summary>
    public class UpdateData
    {
        [JsonProperty("is_need_update")]
        public bool IsNeedUpdate { get; set; }

        [JsonProperty("update_version")]
        public string UpdateVersion { get; set; }

        [JsonProperty("update_desc")]
        public string UpdateDesc { get; set; }

        [JsonProperty("update_url")]
        public string UpdateUrl { get; set; }

        [JsonProperty("focus_update")]
        public bool FocusUpdate { get; set; }
    }
}
