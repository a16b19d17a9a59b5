/*
 * Records microphone input to a 16-bit mono WAV file and reports loudness levels for a waveform
 * display. StartRecording opens a WaveFileWriter and then a WaveIn device. Each buffer the device
 * delivers is appended to the file under _writerLock, then reduced to 12 levels and passed to
 * OnAudioSamplesReceived. StopRecording releases the device and then closes the writer, so a
 * buffer that arrives late finds no writer and is dropped. Static helpers build timestamped paths
 * under Storage/Recordings and trim old files, and only one recording runs at a time.
 */
using System;
using System.IO;
using System.Linq;
using NAudio.Wave;
using wisper.Utils.Logger;

namespace wisper.Core.AudioManager
{
    /// <summary>
    /// 录音器：16kHz、16位、单声道 WAV，经 NAudio WaveIn（函数回调）录制
    /// 缓冲区在回调线程到达，StopRecording 在UI线程执行，写入器用锁保护
    /// </summary>
    public class AudioRecorder
    {
        #region Singleton

        private static readonly Lazy<AudioRecorder> _instance = new Lazy<AudioRecorder>(() => new AudioRecorder());

        /// <summary>
        /// 共享实例
        /// </summary>
        public static AudioRecorder Shared => _instance.Value;

        private AudioRecorder()
        {
            _logger = LoggerFactory.GetLogger("AudioRecorder");
        }

        #endregion

        #region Fields

        /// <summary>
        /// 每个缓冲区分成的波形电平段数
        /// </summary>
        private const int LevelCount = 12;

        /// <summary>
        /// Resolved against the executable's folder, not the current working directory.
        /// </summary>
        private static readonly string RecordingsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Storage", "Recordings");

        private readonly ILogger _logger;
        private readonly object _writerLock = new object();
        private WaveIn _waveIn;
        /// <summary>
        /// Shared with the device callback thread. It is created and replaced only while
        /// _writerLock is held.
        /// </summary>
        private WaveFileWriter _writer;
        /// <summary>
        /// Kept after recording stops, so StopRecording can return the path of the file just
        /// closed.
        /// </summary>
        private string _currentPath;

        /// <summary>
        /// 录音时的音频电平（0 到 1），供波形显示
        /// </summary>
        public Action<float[]> OnAudioSamplesReceived;

        #endregion

        #region 文件管理

        /// <summary>
        /// 生成新的录音文件路径（Storage/Recordings 下）
        /// </summary>
        public static string GenerateAudioFilePath()
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(RecordingsDirectory);
            var fileType = ConfigManager.ConfigManager.Shared.GetAudioFileType();
            // The timestamp includes milliseconds, so two paths made in the same second still
            // differ. The extension is the configured audio file type.
            return Path.Combine(RecordingsDirectory, $"recording_{DateTime.Now:yyyyMMdd_HHmmss_fff}.{fileType}");
        }

        /// <summary>
        /// 清理旧录音，只保留最新的 keep 个文件
        /// </summary>
        public static void CleanupOldAudioFiles(int keep)
        {
            if (!Directory.Exists(RecordingsDirectory))
            {
                return;
            }
            // Files are ordered newest first by last write time, and every file after the first
            // keep entries is deleted. With five files and keep 3, the two oldest go. A keep of 0
            // or less deletes them all.
            var oldFiles = new DirectoryInfo(RecordingsDirectory).GetFiles()
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Skip(keep);
            foreach (var file in oldFiles)
            {
                // Only IOException is swallowed here. Other failures, such as access being denied,
                // propagate to the caller.
                try
                {
                    file.Delete();
                }
                catch (IOException)
                {
                    // 正在使用的文件留到下次清理
                }
            }
        }

        /// <summary>
        /// 读取录音文件，失败时返回 null
        /// </summary>
        public byte[] ReadAudioFile(string path)
        {
            try
            {
                // Any failure, including a missing file, is logged and turned into null, so
                // callers must check for null.
                return File.ReadAllBytes(path);
            }
            catch (Exception ex)
            {
                _logger.LogError($"读取录音文件失败: {ex.Message}");
                return null;
            }
        }

        #endregion

        #region 录音

        /// <summary>
        /// 开始录音到指定文件
        /// </summary>
        public bool StartRecording(string path)
        {
            // A non-null _waveIn marks an active recording. It is cleared on failure and on stop,
            // so a new recording can start afterwards.
            if (_waveIn != null)
            {
                _logger.LogWarning("已经在录音中");
                return false;
            }

            try
            {
                // The value from GetAudioBitRate is passed as the sample rate. Bits per sample and
                // channel count are fixed at 16 and 1.
                var format = new WaveFormat(ConfigManager.ConfigManager.Shared.GetAudioBitRate(), 16, 1);
                lock (_writerLock)
                {
                    // The writer exists before the device starts, so the very first buffer already
                    // has a file to go into.
                    _writer = new WaveFileWriter(path, format);
                }
                _currentPath = path;
                // Function callbacks deliver buffers on a driver thread, not through window
                // messages. With 50 ms buffers there are about 20 level updates per second.
                _waveIn = new WaveIn(WaveCallbackInfo.FunctionCallback()) { WaveFormat = format, BufferMilliseconds = 50 };
                _waveIn.DataAvailable += WaveIn_DataAvailable;
                _waveIn.RecordingStopped += WaveIn_RecordingStopped;
                _waveIn.StartRecording();
                _logger.LogInfo($"开始录音: {path}");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"开始录音失败: {ex.Message}");
                // Same cleanup order as StopRecording: device first, then the writer, which also
                // closes the partly created file.
                ReleaseDevice();
                CloseWriter();
                return false;
            }
        }

        /// <summary>
        /// 停止录音，不等待回调线程（它可能正在等UI线程）
        /// </summary>
        /// <returns>已关闭的录音文件路径；未在录音时为空字符串</returns>
        public string StopRecording()
        {
            if (_waveIn == null)
            {
                return "";
            }

            try
            {
                // An error while stopping is only logged, and the device and file are still
                // released.
                _waveIn.StopRecording();
            }
            catch (Exception ex)
            {
                _logger.LogError($"停止录音设备失败: {ex.Message}");
            }
            ReleaseDevice();
            // Closing the writer after the device is released finalizes the WAV header. The lock
            // makes the close wait for any write that is in progress.
            CloseWriter();
            _logger.LogInfo($"录音已停止: {_currentPath}");
            return _currentPath;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            StopRecording();
        }

        #endregion

        #region Private Methods

        private void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            // Holding the lock across the null check and the write means CloseWriter cannot
            // dispose the writer mid-write.
            lock (_writerLock)
            {
                if (_writer == null)
                {
                    return;
                }
                _writer.Write(e.Buffer, 0, e.BytesRecorded);
            }
            // 在锁外回调，回调可能阻塞等待UI线程
            OnAudioSamplesReceived?.Invoke(ComputeLevels(e.Buffer, e.BytesRecorded));
        }

        private void WaveIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            if (e.Exception != null)
            {
                _logger.LogWarning($"录音设备停止: {e.Exception.Message}");
            }
        }

        /// <summary>
        /// 把16位PCM缓冲区分段，计算每段的 RMS 电平并放大到 0 到 1
        /// </summary>
        private static float[] ComputeLevels(byte[] buffer, int bytesRecorded)
        {
            var levels = new float[LevelCount];
            // Each 16-bit sample takes two bytes.
            int sampleCount = bytesRecorded / 2;
            // Example: a 50 ms buffer at 16000 Hz holds 800 samples, so each of the 12 segments
            // gets 66 and the last 8 samples are not measured. With fewer than 12 samples, each
            // segment gets 1 sample and the leftover segments read 0.
            int segmentLength = Math.Max(1, sampleCount / LevelCount);
            for (int i = 0; i < LevelCount; i++)
            {
                double sum = 0;
                int start = i * segmentLength;
                int end = Math.Min(sampleCount, start + segmentLength);
                for (int n = start; n < end; n++)
                {
                    // Each little-endian 16-bit PCM sample is scaled into the range -1 to just
                    // under 1.
                    double sample = BitConverter.ToInt16(buffer, n * 2) / 32768.0;
                    sum += sample * sample;
                }
                double rms = end > start ? Math.Sqrt(sum / (end - start)) : 0;
                // Multiplied by 4 so that quiet speech still moves the display. Any RMS of 0.25 or
                // more shows as full scale, 1.
                levels[i] = (float)Math.Min(1.0, rms * 4);
            }
            return levels;
        }

        private void ReleaseDevice()
        {
            if (_waveIn == null)
            {
                return;
            }
            // Unhooked before disposing so that buffers from this device cannot write into the
            // file of a later recording.
            _waveIn.DataAvailable -= WaveIn_DataAvailable;
            try
            {
                _waveIn.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogError($"释放录音设备失败: {ex.Message}");
            }
            // Cleared even when Dispose throws, so the recorder never stays stuck in the recording
            // state.
            _waveIn = null;
        }

        private void CloseWriter()
        {
            lock (_writerLock)
            {
                _writer?.Dispose();
                _writer = null;
            }
        }

        #endregion
    }
}
