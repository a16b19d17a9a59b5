using Newtonsoft.Json;

namespace wisper.Models.APIModels
{
    /// <summary>
    /// 语音识别响应
    /// </summary>
    public class RecognizeAudioFileResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("over_over")]
        public bool? OverOver { get; set; }
    }

    /// <summary>
    /// 更新识别记录请求
    /// </summary>
    public class UpdateRecognizeRecordRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("app_id")]
        public string AppId { get; set; }

        [JsonProperty("app_name")]
        public string AppName { get; set; }

        [JsonProperty("text_input_method")]
        public string TextInputMethod { get; set; }

        [JsonProperty("os_type")]
        public string OsType { get; set; }
    }
}
