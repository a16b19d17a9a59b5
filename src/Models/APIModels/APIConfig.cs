using System;

namespace wisper.Models.APIModels
{
    /// <summary>
    /// API配置：服务器地址、各接口地址与请求头
    /// </summary>
    public static class APIConfig
    {
        /// <summary>
        /// 默认服务器地址（产品域名）
        /// </summary>
        private const string DefaultBaseUrl = "https://api.wisper.example";

        /// <summary>
        /// 服务器基础地址，取自环境变量 WISPER_API_BASE_URL，未设置时使用默认地址
        /// </summary>
        public static string BaseUrl
        {
            get
            {
                var configured = Environment.GetEnvironmentVariable("WISPER_API_BASE_URL");
                return (string.IsNullOrEmpty(configured) ? DefaultBaseUrl : configured).TrimEnd('/');
            }
        }

        /// <summary>
        /// 接口地址（绝对地址）
        /// </summary>
        public static class Endpoints
        {
            public static string SendVerificationCode => BaseUrl + "/api/v1/auth/send_code";
            public static string VerifyCodeLogin => BaseUrl + "/api/v1/auth/login";
            public static string MeV2 => BaseUrl + "/api/v2/me";
            public static string AddHotword => BaseUrl + "/api/v1/hotword/add";
            public static string DeleteHotword => BaseUrl + "/api/v1/hotword/delete";
            public static string HotwordList => BaseUrl + "/api/v1/hotword/list";
            public static string QASRRecognize => BaseUrl + "/api/v1/qasr/recognize";
            public static string QASRUpdateRecord => BaseUrl + "/api/v1/qasr/update_record";
            public static string CheckUpdate => BaseUrl + "/api/v1/app/check_update";
        }

        /// <summary>
        /// 请求头
        /// </summary>
        public static class Headers
        {
            public const string ContentType = "application/json";
        }
    }
}
