using System;

namespace wisper.Models.APIModels
{
    /// <summary>
    /// API请求异常
    /// </summary>
    public class APIResponseException : Exception
    {
        /// <summary>
        /// 错误类型
        /// </summary>
        public APIResponseErrorType ErrorType { get; }

        /// <summary>
        /// 错误码（服务器返回的 code 或 HTTP 状态码）
        /// </summary>
        public int ErrorCode { get; }

        public APIResponseException(APIResponseErrorType errorType, string message, int errorCode)
            : base(message)
        {
            ErrorType = errorType;
            ErrorCode = errorCode;
        }

        public APIResponseException(APIResponseErrorType errorType, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorType = errorType;
        }

        public APIResponseException(APIResponseErrorType errorType, string message, Exception innerException, int errorCode)
            : base(message, innerException)
        {
            ErrorType = errorType;
            ErrorCode = errorCode;
        }
    }
}
