using System;
using System.IO;
using System.Reflection;
using NAudio.Wave;
using wisper.Utils.Logger;
using wisper.Core.ConfigManager;

namespace wisper.Core.AudioManager
{
    /// <summary>
    /// 音效播放器 - 使用NAudio播放音效
    /// </summary>
    public class SoundEffectPlayer
    {
        private readonly ILogger _logger;
        private readonly SettingsService _settingsService;
        private WaveOutEvent waveOut;
        /// <summary>
        /// Lazy creates one shared instance on first use of Shared. The default mode makes that
        /// creation thread-safe.
        /// </summary>
        private static readonly Lazy<SoundEffectPlayer> _instance = new Lazy<SoundEffectPlayer>(() => new SoundEffectPlayer());
        public static SoundEffectPlayer Shared => _instance.Value;
        private SoundEffectPlayer()
        {
            _logger = LoggerFactory.GetLogger("SoundEffectPlayer");
            // The settings object is taken once here, but EnableSoundEffects is read on every
            // call, so each cue follows the current value.
            _settingsService = SettingsService.Shared;
        }

        /// <summary>
        /// 播放音效文件
        /// </summary>
        /// <param name="filePath">WAV文件路径</param>
        public void PlaySoundEffect(string filePath)
        {
            // Plays one file at a time: a cue still playing is stopped first. A missing file or a
            // playback error is logged and never thrown to the caller.
            AudioFileReader audioFile = null;
            try
            {
                if (!File.Exists(filePath))
                {
                    _logger.LogWarning($"音效文件不存在: {filePath}");
                    return;
                }

                // 停止当前播放
                StopCurrentPlayback();

                // 创建音频文件读取器
                audioFile = new AudioFileReader(filePath);
                
                // 创建播放器
                waveOut = new WaveOutEvent();
                waveOut.Init(audioFile);
                // Capture this player so the handler disposes the instance it was attached to, not
                // whatever the field holds when the event fires.
                var player = waveOut;
                
                // 播放完成后清理资源
                waveOut.PlaybackStopped += (sender, e) =>
                {
                    audioFile?.Dispose();
                    player.Dispose();
                    // Clear the field only if no newer cue has replaced it since; otherwise this
                    // handler would drop the player that is now playing.
                    if (waveOut == player)
                    {
                        waveOut = null;
                    }
                };

                // 开始播放
                waveOut.Play();
                _logger.LogInfo($"播放音效: {filePath}");
            }
            catch (Exception ex)
            {
                _logger.LogError($"播放音效失败: {ex.Message}");
                // 初始化失败时不会触发 PlaybackStopped，读取器在此释放
                audioFile?.Dispose();
            }
        }

        /// <summary>
        /// 从内存流播放音效
        /// </summary>
        private void PlaySoundEffectFromStream(Stream audioStream)
        {
            // Takes ownership of audioStream, which must hold WAV data. The stream is disposed
            // when playback stops, or right away if setup fails.
            try
            {
                StopCurrentPlayback();

                var waveStream = new WaveFileReader(audioStream);
                waveOut = new WaveOutEvent();
                waveOut.Init(waveStream);
                var player = waveOut;

                waveOut.PlaybackStopped += (sender, e) =>
                {
                    waveStream?.Dispose();
                    audioStream?.Dispose();
                    player.Dispose();
                    if (waveOut == player)
                    {
                        waveOut = null;
                    }
                };

                waveOut.Play();
                _logger.LogInfo("播放嵌入音效资源");
            }
            catch (Exception ex)
            {
                _logger.LogError($"播放嵌入音效失败: {ex.Message}");
                // No PlaybackStopped handler will run after a failed setup, so the stream is
                // released here.
                audioStream?.Dispose();
            }
        }

        /// <summary>
        /// 播放热键激活音效
        /// </summary>
        public void PlayHotkeySound()
        {
            // 检查是否启用音效
            if (!_settingsService.CurrentSettings.EnableSoundEffects)
            {
                _logger.LogDebug("音效已禁用，跳过热键音效");
                return;
            }

            string audioPath = GetHotkeySoundFilePath();
            if (!string.IsNullOrEmpty(audioPath))
            {
                PlaySoundEffect(audioPath);
                _logger.LogInfo("播放录音开始音效");
            }
            else
            {
                _logger.LogWarning("热键音效资源不存在");
            }
        }

        /// <summary>
        /// 播放识别完成音效
        /// </summary>
        public void PlayRecognitionCompleteSound()
        {
            // 检查是否启用音效
            if (!_settingsService.CurrentSettings.EnableSoundEffects)
            {
                _logger.LogDebug("音效已禁用，跳过识别完成音效");
                return;
            }

            string audioPath = GetRecognitionCompleteSoundFilePath();
            if (!string.IsNullOrEmpty(audioPath))
            {
                PlaySoundEffect(audioPath);
                _logger.LogInfo("播放识别完成音效");
            }
            else
            {
                _logger.LogWarning("识别完成音效资源不存在");
            }
        }

        /// <summary>
        /// 播放识别成功音效（兼容旧方法名）
        /// </summary>
        public void PlayRecognitionSuccessSound()
        {
            PlayRecognitionCompleteSound();
        }

        /// <summary>
        /// 播放识别失败音效
        /// </summary>
        public void PlayRecognitionFailedSound()
        {
            if (!_settingsService.CurrentSettings.EnableSoundEffects)
            {
                _logger.LogDebug("音效已禁用，跳过识别失败音效");
                return;
            }

            // The lookup already falls back to ber.wav. A null here means neither failed.wav nor
            // ber.wav exists.
            string audioPath = GetRecognitionFailedSoundFilePath();
            if (!string.IsNullOrEmpty(audioPath))
            {
                PlaySoundEffect(audioPath);
                _logger.LogInfo("播放识别失败音效");
            }
            else
            {
                // 如果失败音效不存在，使用完成音效
                PlayRecognitionCompleteSound();
            }
        }

        /// <summary>
        /// 停止当前播放
        /// </summary>
        private void StopCurrentPlayback()
        {
            try
            {
                // Stop lets the old cue's PlaybackStopped handler release its reader. Clearing the
                // field here means that handler's check will not touch the next player.
                if (waveOut != null)
                {
                    waveOut.Stop();
                    waveOut.Dispose();
                    waveOut = null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"停止播放失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 获取热键音效文件路径
        /// </summary>
        private string GetHotkeySoundFilePath()
        {
            try
            {
                // Cue files are resolved next to the executing assembly, not the working
                // directory, so they must ship in an "audio" folder beside it.
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The hotkey cue uses ber.mov. The completion cue uses ber.wav.
                string audioPath = Path.Combine(assemblyPath, "audio", "ber.mov");
                
                if (File.Exists(audioPath))
                {
                    return audioPath;
                }

                _logger.LogWarning($"热键音效文件不存在: {audioPath}");
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError($"获取热键音效资源失败: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// 获取识别完成音效文件路径
        /// </summary>
        private string GetRecognitionCompleteSoundFilePath()
        {
            try
            {
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string audioPath = Path.Combine(assemblyPath, "audio", "ber.wav");
                
                if (File.Exists(audioPath))
                {
                    return audioPath;
                }

                _logger.LogWarning($"识别完成音效文件不存在: {audioPath}");
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError($"获取识别完成音效资源失败: {ex.Message}");
                return null;
            }
        }

        private string GetRecognitionSuccessSoundFilePath()
        {
            return GetRecognitionCompleteSoundFilePath();
        }


        /// <summary>
        /// 获取识别失败音效文件路径
        /// </summary>
        private string GetRecognitionFailedSoundFilePath()
        {
            try
            {
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string failedPath = Path.Combine(assemblyPath, "audio", "failed.wav");
                
                if (File.Exists(failedPath))
                {
                    return failedPath;
                }

                // 如果失败音效不存在，尝试使用完成音效
                string recognitionPath = Path.Combine(assemblyPath, "audio", "ber.wav");
                if (File.Exists(recognitionPath))
                {
                    return recognitionPath;
                }

                _logger.LogWarning($"识别失败音效文件不存在: {failedPath}");
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError($"获取识别失败音效资源失败: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Stops only the cue now playing; later calls to the Play methods still work.
            StopCurrentPlayback();
        }
    }
}
