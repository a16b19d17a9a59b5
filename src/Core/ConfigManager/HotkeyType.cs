using System.Security.Cryptography;
using Newtonsoft.Json;
using wisper.Utils.Logger;

namespace wisper.Core.ConfigManager
{
    /// <summary>
    /// 热键类型枚举
    /// </summary>
    public enum HotkeyType
    {
        /// <summary>
        /// Explicit numbers fix each key's value. Json.NET writes enums as these numbers unless
        /// configured otherwise.
        /// </summary>
        Fn = 0,
        RightCtrl = 1,
        LeftCtrl = 2,
        CapsLock = 3,
        LeftAlt = 4,
        RightAlt = 5
    }
}
