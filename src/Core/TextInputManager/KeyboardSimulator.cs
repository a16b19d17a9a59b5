using System;
using System.Threading.Tasks;
using wisper.Utils.Logger;

namespace wisper.Core.TextInputManager
{
    /// <summary>
    /// 按键模拟（Over Over 的回车类按键）
    /// </summary>
    public static class KeyboardSimulator
    {
        private static readonly ILogger _logger = LoggerFactory.GetLogger("KeyboardSimulator");

        /// <summary>
        /// 模拟按键："enter"、"shift_enter"、"ctrl_enter"
        /// </summary>
        /// <param name="keyType">按键类型</param>
        /// <param name="retryCount">失败后的重试次数</param>
        /// <returns>是否成功，未知的按键类型返回 false</returns>
        public static async Task<bool> SimulateKeyPress(string keyType, int retryCount)
        {
            byte[] keys;
            switch (keyType)
            {
                case "enter":
                    keys = new[] { TextInputManager.VK_RETURN };
                    break;
                case "shift_enter":
                    keys = new[] { TextInputManager.VK_SHIFT, TextInputManager.VK_RETURN };
                    break;
                case "ctrl_enter":
                    keys = new[] { TextInputManager.VK_CONTROL, TextInputManager.VK_RETURN };
                    break;
                default:
                    _logger.LogWarning($"未知的按键类型: {keyType}");
                    return false;
            }

            for (int attempt = 0; attempt <= retryCount; attempt++)
            {
                try
                {
                    TextInputManager.PressKeys(keys);
                    _logger.LogInfo($"已模拟按键: {keyType}");
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning($"模拟按键失败（第{attempt + 1}次）: {ex.Message}");
                    await Task.Delay(50);
                }
            }
            return false;
        }
    }
}
