namespace wisper.Core.ConfigManager
{
    /// <summary>
    /// 识别语言选项
    /// </summary>
    public class LanguageOption
    {
        /// <summary>
        /// 语言代码，"default" 表示自动识别
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 语言名称
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 下拉框显示文本
        /// </summary>
        public string DisplayText { get; set; }
    }
}
