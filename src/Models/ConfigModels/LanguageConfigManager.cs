using System.Collections.Generic;
using wisper.Core.ConfigManager;

namespace wisper.Models.ConfigModels
{
    /// <summary>
    /// 识别语言配置
    /// </summary>
    public static class LanguageConfigManager
    {
        /// <summary>
        /// 获取所有识别语言，第一项为默认（自动识别）
        /// </summary>
        public static List<LanguageOption> GetAllLanguages()
        {
            return new List<LanguageOption>
            {
                new LanguageOption { Code = "default", Title = "自动识别", DisplayText = "自动识别（默认）" },
                new LanguageOption { Code = "zh", Title = "中文", DisplayText = "中文（普通话）" },
                new LanguageOption { Code = "yue", Title = "粤语", DisplayText = "粤语" },
                new LanguageOption { Code = "en", Title = "英语", DisplayText = "English 英语" },
                new LanguageOption { Code = "ja", Title = "日语", DisplayText = "日本語 日语" },
                new LanguageOption { Code = "ko", Title = "韩语", DisplayText = "한국어 韩语" }
            };
        }
    }
}
