using System.IO.Pipes;
using System.Security.Principal;
using System.Windows.Forms;
using wisper.Utils.Logger;

namespace wisper.Core.TextInputManager
{
    /// <summary>
    /// 文本输入结果枚举
    /// </summary>
    public enum TextInputMethod
    {
        /// <summary>
        /// Unknown = 0 is what an unset field of this type holds.
        /// </summary>
        Unknown = 0,
        SendKeys = 1,
        Clipboard = 2
    }
}
