using System;
using System.IO;
using System.Text;

namespace wisper.Utils.Logger
{
    /// <summary>
    /// 日志工厂：所有日志写入程序目录下 Storage/Logs/ 的按日日志文件
    /// </summary>
    public static class LoggerFactory
    {
        /// <summary>
        /// 所有日志器共用一把锁，多线程写入同一文件时逐行写入
        /// </summary>
        private static readonly object _fileLock = new object();

        /// <summary>
        /// 日志目录：与 Storage/Config/app.json 同在 Storage 下
        /// </summary>
        private static readonly string LogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Storage", "Logs");

        /// <summary>
        /// 获取指定名称的日志器
        /// </summary>
        /// <param name="name">日志器名称（通常为类名）</param>
        public static ILogger GetLogger(string name)
        {
            return new FileLogger(name);
        }

        /// <summary>
        /// 写入一行日志：时间、级别、名称、内容
        /// </summary>
        private static void Write(string level, string name, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{name}] {message}{Environment.NewLine}";
            try
            {
                lock (_fileLock)
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(Path.Combine(LogDirectory, $"wisper_{DateTime.Now:yyyyMMdd}.log"), line, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                // 日志写入失败不能影响程序运行
                System.Diagnostics.Debug.WriteLine($"日志写入失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 文件日志器
        /// </summary>
        private class FileLogger : ILogger
        {
            private readonly string _name;

            public FileLogger(string name)
            {
                _name = name;
            }

            public void LogInfo(string message) => Write("INFO", _name, message);
            public void LogError(string message) => Write("ERROR", _name, message);
            public void LogWarning(string message) => Write("WARN", _name, message);
            public void LogDebug(string message) => Write("DEBUG", _name, message);
        }
    }
}
