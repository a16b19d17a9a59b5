namespace wisper.Utils.Logger 
{
    /// <summary>
    /// 日志接口
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// The sound player logs disabled cues at Debug, missing files at Warning and caught
        /// exceptions at Error.
        /// </summary>
        void LogInfo(string message);
        void LogError(string message);
        void LogWarning(string message);
        void LogDebug(string message);
    }
}
