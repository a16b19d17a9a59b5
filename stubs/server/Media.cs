// wisper-server 的辅助部分：按字节解析 multipart/form-data 请求体，以及测量 WAV 音频的时长和响度。
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace WisperServer
{
    /// <summary>multipart 请求体中的一个部分。</summary>
    internal sealed class Part
    {
        public string Name, FileName;
        public byte[] Data = new byte[0];

        /// <summary>按 UTF-8 解读的内容（用于文本字段）。</summary>
        public string Text => Encoding.UTF8.GetString(Data);
    }

    /// <summary>multipart 解析与 WAV 测量。</summary>
    internal static class Media
    {
        private static readonly byte[] CrLf = { 13, 10 };
        private static readonly byte[] CrLfCrLf = { 13, 10, 13, 10 };

        /// <summary>在 <paramref name="hay"/> 中从 <paramref name="from"/> 起查找字节序列，找不到返回 -1。</summary>
        private static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = Math.Max(from, 0); i <= hay.Length - needle.Length; i++)
            {
                i = Array.IndexOf(hay, needle[0], i, hay.Length - needle.Length - i + 1);
                if (i < 0) return -1;
                int k = 1;
                while (k < needle.Length && hay[i + k] == needle[k]) k++;
                if (k == needle.Length) return i;
            }
            return -1;
        }

        /// <summary>按 Content-Type 中的 boundary 把请求体拆成各部分；格式不对时返回 null。</summary>
        public static List<Part> ParseMultipart(byte[] body, string contentType)
        {
            Match bm = Regex.Match(contentType, @"boundary=(?:""([^""]+)""|([^;\s]+))", RegexOptions.IgnoreCase);
            if (!bm.Success) return null;
            string boundary = bm.Groups[1].Success ? bm.Groups[1].Value : bm.Groups[2].Value;
            byte[] first = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] next = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            int pos = IndexOf(body, first, 0);
            if (pos < 0) return null;
            pos += first.Length;
            var parts = new List<Part>();
            while (pos + 2 <= body.Length && !(body[pos] == '-' && body[pos + 1] == '-'))
            {
                int lineEnd = IndexOf(body, CrLf, pos);
                if (lineEnd < 0) return null;
                int headEnd = IndexOf(body, CrLfCrLf, lineEnd);
                if (headEnd < 0) return null;
                string headers = headEnd > lineEnd ? Encoding.UTF8.GetString(body, lineEnd + 2, headEnd - lineEnd - 2) : "";
                int start = headEnd + 4;
                int end = IndexOf(body, next, start);
                if (end < 0) return null;
                var part = new Part { Data = new byte[end - start] };
                Buffer.BlockCopy(body, start, part.Data, 0, part.Data.Length);
                foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon < 0) continue;
                    string key = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                    if (!key.Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase)) continue;
                    part.Name = Param(value, "name");
                    part.FileName = Param(value, "filename");
                }
                parts.Add(part);
                pos = end + next.Length;
            }
            return parts;
        }

        /// <summary>取 Content-Disposition 中的参数值，带引号或不带引号均可；没有时返回 null。</summary>
        private static string Param(string header, string name)
        {
            Match m = Regex.Match(header, @"(?:^|;)\s*" + name + @"\s*=\s*(?:""([^""]*)""|([^;]*))", RegexOptions.IgnoreCase);
            return !m.Success ? null : m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim();
        }

        private static string Ascii(byte[] b, int at) => Encoding.ASCII.GetString(b, at, 4);
        private static int U16(byte[] b, int at) => b[at] | (b[at + 1] << 8);
        private static long U32(byte[] b, int at) => (uint)(b[at] | (b[at + 1] << 8) | (b[at + 2] << 16) | (b[at + 3] << 24));

        /// <summary>
        /// 解析 RIFF/WAVE：时长 = 数据字节数 / 每秒字节数，响度 = 全部样本的 RMS（dBFS，静音为负无穷）。
        /// 支持 8/16/24/32 位整数 PCM 和 32 位浮点。成功返回 null，否则返回中文错误信息。
        /// </summary>
        public static string AnalyseWav(byte[] b, out double seconds, out double dbfs)
        {
            seconds = 0;
            dbfs = double.NegativeInfinity;
            if (b.Length < 12 || Ascii(b, 0) != "RIFF" || Ascii(b, 8) != "WAVE") return "无法解析音频";
            int format = -1, channels = 0, rate = 0, bits = 0;
            long byteRate = 0, dataOff = -1, dataLen = 0;
            for (long p = 12; p + 8 <= b.Length;)
            {
                string id = Ascii(b, (int)p);
                long size = U32(b, (int)p + 4), body = p + 8;
                if (id == "fmt " && size >= 16 && body + 16 <= b.Length)
                {
                    int at = (int)body;
                    format = U16(b, at);
                    channels = U16(b, at + 2);
                    rate = (int)U32(b, at + 4);
                    byteRate = U32(b, at + 8);
                    bits = U16(b, at + 14);
                    if (format == 0xFFFE && size >= 26 && body + 26 <= b.Length) format = U16(b, at + 24);
                }
                else if (id == "data")
                {
                    dataOff = body;
                    dataLen = Math.Min(size, b.Length - body);
                    break;
                }
                p = body + size + (size & 1);
            }
            if (format < 0 || dataOff < 0) return "无法解析音频";
            bool isFloat = format == 3 && bits == 32;
            if (!(format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32)) && !isFloat)
                return $"不支持的音频格式（编码 {format}，{bits} 位）";
            int width = bits / 8;
            if (byteRate == 0) byteRate = (long)rate * channels * width;
            if (byteRate == 0) return "无法解析音频";
            seconds = (double)dataLen / byteRate;

            long count = dataLen / width;
            double sum = 0;
            for (long i = 0; i < count; i++)
            {
                int at = (int)(dataOff + i * width);
                double v;
                if (isFloat) v = BitConverter.ToSingle(b, at);
                else if (width == 1) v = (b[at] - 128) / 128.0;
                else if (width == 2) v = (short)U16(b, at) / 32768.0;
                else if (width == 3) v = ((b[at] << 8 | b[at + 1] << 16 | b[at + 2] << 24) >> 8) / 8388608.0;
                else v = (int)U32(b, at) / 2147483648.0;
                sum += v * v;
            }
            double rms = count > 0 ? Math.Sqrt(sum / count) : 0;
            if (rms > 0) dbfs = 20 * Math.Log10(rms);
            return null;
        }
    }
}
