/*
 * Gives a dictionary view of the configuration ConfigManager holds. Reading turns ConfigManager's
 * exported JSON into a fresh dictionary, and writing serializes the dictionary and imports it
 * back. Nothing is cached, so each read reflects the current state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace wisper.Core.ConfigManager
{
    /// <summary>
    /// 应用配置存储：读写的就是 ConfigManager 持有的 app.json，键名相同
    /// </summary>
    public class StorageManager
    {
        private static readonly Lazy<StorageManager> _instance = new Lazy<StorageManager>(() => new StorageManager());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static StorageManager Shared => _instance.Value;

        private StorageManager()
        {
        }

        /// <summary>
        /// 读取应用配置（ConfigManager 当前全部配置的副本）
        /// </summary>
        public Dictionary<string, object> ReadAppConfig()
        {
            // Newtonsoft leaves nested values as JSON tokens and numbers as long or double, so
            // callers must convert them. A "null" export yields an empty dictionary.
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(ConfigManager.Shared.ExportSettings())
                   ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// 写入应用配置（合并进 ConfigManager 并保存）
        /// </summary>
        public void WriteAppConfig(Dictionary<string, object> config)
        {
            ConfigManager.Shared.ImportSettings(JsonConvert.SerializeObject(config));
        }
    }
}
