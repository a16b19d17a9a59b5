using Newtonsoft.Json;

namespace wisper.Models.APIModels
{
    /// <summary>
    /// API请求错误类型
    /// </summary>
    public enum APIResponseErrorType
    {
        /// <summary>
        /// ServerError is 0, so a default-initialized value reads as a server error.
        /// </summary>
        ServerError = 0,
        ParsingError = 1,
        UnknownError = 2,
        NetworkError = 3,
        Timeout = 4,
        Unauthorized = 5
    }
}
