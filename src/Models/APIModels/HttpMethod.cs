using System.Net.Http;
using Newtonsoft.Json;

namespace wisper.Models.APIModels
{
    /// <summary>
    /// HTTP请求方法枚举
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// Inside this namespace, HttpMethod means this enum, not System.Net.Http.HttpMethod from
        /// the using directive.
        /// </summary>
        GET = 0,
        POST = 1,
        PUT = 2,
        DELETE = 3
    }
}
