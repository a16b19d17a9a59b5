using Newtonsoft.Json;

namespace wisper.Models.APIModels
{
    /// <summary>
    /// 发送验证码请求
    /// </summary>
    public class SendVerificationCodeRequest
    {
        [JsonProperty("phone")]
        public string Phone { get; set; }

        public SendVerificationCodeRequest(string phone)
        {
            Phone = phone;
        }
    }

    /// <summary>
    /// 发送短信验证码请求
    /// </summary>
    public class SendSMSCodeRequest
    {
        [JsonProperty("phone")]
        public string Phone { get; set; }

        public SendSMSCodeRequest(string phone)
        {
            Phone = phone;
        }
    }

    /// <summary>
    /// 验证码登录请求
    /// </summary>
    public class VerifyCodeLoginRequest
    {
        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("invite_code")]
        public string InviteCode { get; set; }

        public VerifyCodeLoginRequest(string phone, string code, string inviteCode)
        {
            Phone = phone;
            Code = code;
            InviteCode = inviteCode;
        }
    }

    /// <summary>
    /// 登录响应
    /// </summary>
    public class LoginResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>
    /// 用户信息（V2）
    /// </summary>
    public class User
    {
        [JsonProperty("generate_words_total")]
        public ulong? GenerateWordsTotal { get; set; }

        [JsonProperty("invite")]
        public InviteInfo Invite { get; set; }

        [JsonProperty("vip2")]
        public Vip2Info Vip2 { get; set; }
    }

    /// <summary>
    /// 邀请信息
    /// </summary>
    public class InviteInfo
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("total_invites")]
        public ulong TotalInvites { get; set; }
    }

    /// <summary>
    /// 订阅信息
    /// </summary>
    public class Vip2Info
    {
        [JsonProperty("end_time")]
        public string EndTime { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
