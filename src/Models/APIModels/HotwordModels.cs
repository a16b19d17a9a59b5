using Newtonsoft.Json;

namespace wisper.Models.APIModels
{
    /// <summary>
    /// 热词
    /// </summary>
    public class Hotword
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("weight")]
        public int Weight { get; set; }
    }

    /// <summary>
    /// 添加热词请求
    /// </summary>
    public class AddHotwordRequest
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("weight")]
        public int Weight { get; set; }

        public AddHotwordRequest(string text, int weight)
        {
            Text = text;
            Weight = weight;
        }
    }

    /// <summary>
    /// 删除热词请求
    /// </summary>
    public class DeleteHotwordRequest
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("weight")]
        public int Weight { get; set; }

        public DeleteHotwordRequest(string text, int weight)
        {
            Text = text;
            Weight = weight;
        }
    }
}
