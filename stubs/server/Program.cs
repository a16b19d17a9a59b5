// wisper-server：产品 API 服务器的替身（真正的服务器在这里无法获得）。
// 它只在运行期间把状态（用户、验证码、令牌、热词、识别记录）保存在内存中，退出即丢失。
// 这里提供的任何软件包都不能识别语音，因此识别接口不返回转写文字，
// 而是用中文回答它从音频中测得的内容：录音时长（秒）和响度（dBFS）。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WisperServer
{
    /// <summary>以手机号标识的用户。</summary>
    internal sealed class User
    {
        public string Phone = "", InviteCode = "";
        public DateTime Registered;
        public int TotalInvites;
        public ulong WordsTotal;
        public readonly List<Hotword> Hotwords = new List<Hotword>();
    }

    /// <summary>一条热词。</summary>
    internal sealed class Hotword { public string Text = ""; public int Weight; }

    /// <summary>一次识别的记录，由 update_record 补充来源信息。</summary>
    internal sealed class Record { public string Id = "", Phone = "", AppId, AppName, TextInputMethod, OsType; }

    /// <summary>一个请求的全部输入：方法、路径、头、正文和（已验证的）用户。</summary>
    internal sealed class Req
    {
        public HttpListenerRequest Raw;
        public byte[] Body = new byte[0];
        public User User;

        /// <summary>把正文解析为 JSON 对象；不是 JSON 对象时返回 null。</summary>
        public JObject Json()
        {
            try { return JToken.Parse(Encoding.UTF8.GetString(Body)) as JObject; }
            catch (JsonException) { return null; }
        }
    }

    /// <summary>一次回答：HTTP 状态码与信封 {code, msg, data}，或一段纯文本。</summary>
    internal sealed class Reply
    {
        public int Http = 200, Code = 200;
        public string Msg = "成功";
        public object Data;
        public string PlainText;

        public static Reply Ok(object data) => new Reply { Data = data };
        public static Reply Fail(int code, string msg) => new Reply { Code = code, Msg = msg };
        public static Reply Unauthorized() => new Reply { Http = 401, Code = 401, Msg = "未登录或登录已过期" };
        public static Reply NotFound() => new Reply { Http = 404, Code = 404, Msg = "接口不存在" };
    }

    /// <summary>服务器本体：监听、路由和各接口的处理。</summary>
    internal static class Program
    {
        private static readonly object Gate = new object();
        private static readonly Random Rng = new Random();
        private static readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        private static readonly Dictionary<string, Record> Records = new Dictionary<string, Record>();
        private static int _nextRecord = 1;
        private static int _port;
        private static string _latest = "1.0.0.0";

        /// <summary>路由表：键为“方法 路径”，值为（是否需要登录，处理函数）。</summary>
        private static readonly Dictionary<string, (bool auth, Func<Req, Reply> run)> Routes =
            new Dictionary<string, (bool, Func<Req, Reply>)>
            {
                ["POST /api/v1/auth/send_code"] = (false, SendCode),
                ["POST /api/v1/auth/login"] = (false, Login),
                ["GET /api/v2/me"] = (true, Me),
                ["GET /api/v1/hotword/list"] = (true, HotwordList),
                ["POST /api/v1/hotword/add"] = (true, HotwordAdd),
                ["DELETE /api/v1/hotword/delete"] = (true, HotwordDelete),
                ["POST /api/v1/qasr/recognize"] = (true, Recognize),
                ["POST /api/v1/qasr/update_record"] = (true, UpdateRecord),
                ["GET /api/v1/app/check_update"] = (false, CheckUpdate),
            };

        /// <summary>入口：wisper-server &lt;端口&gt; [最新版本]。</summary>
        private static int Main(string[] args)
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });
            if (args.Length < 1 || !int.TryParse(args[0], out _port) || _port < 1 || _port > 65535)
            {
                Console.WriteLine("用法: wisper-server <端口> [最新版本]");
                return 2;
            }
            if (args.Length > 1) _latest = args[1];
            if (!Version.TryParse(_latest, out _))
            {
                Console.WriteLine($"最新版本号无法解析: {_latest}");
                return 2;
            }
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{_port}/");
            try { listener.Start(); }
            catch (Exception e)
            {
                Console.WriteLine($"无法监听端口 {_port}: {e.Message}");
                return 1;
            }
            Console.WriteLine($"wisper-server 已启动: http://127.0.0.1:{_port}/ （最新版本 {_latest}）");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        /// <summary>处理一个连接：读正文、在锁内执行路由、写回答。</summary>
        private static void Serve(HttpListenerContext ctx)
        {
            Reply reply;
            string method = ctx.Request.HttpMethod.ToUpperInvariant();
            string path = ctx.Request.Url.AbsolutePath;
            if (path.Length > 1) path = path.TrimEnd('/');
            try
            {
                var req = new Req { Raw = ctx.Request };
                using (var ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    req.Body = ms.ToArray();
                }
                lock (Gate) reply = Dispatch(method, path, req);
            }
            catch (Exception e)
            {
                reply = new Reply { Http = 500, Code = 500, Msg = "服务器内部错误: " + e.Message };
            }
            lock (Gate) Console.WriteLine($"[请求] {method} {ctx.Request.Url.PathAndQuery} → {reply.Http}/{reply.Code} {reply.Msg}");
            try { Write(ctx.Response, reply); }
            catch (Exception e) { lock (Gate) Console.WriteLine($"[错误] 写回答失败: {e.Message}"); }
        }

        /// <summary>按方法和路径找到处理函数，并检查登录令牌。</summary>
        private static Reply Dispatch(string method, string path, Req req)
        {
            if (method == "GET" && path.StartsWith("/download/", StringComparison.Ordinal))
                return new Reply { PlainText = $"这里是安装包 {path.Substring(10)} 的下载地址；替身服务器不提供真正的安装包。\n" };
            if (!Routes.TryGetValue(method + " " + path, out var route)) return Reply.NotFound();
            string auth = req.Raw.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                && Tokens.TryGetValue(auth.Substring(7).Trim(), out string phone))
                req.User = Users[phone];
            if (route.auth && req.User == null) return Reply.Unauthorized();
            return route.run(req);
        }

        /// <summary>把回答写成 JSON 信封（或纯文本）。</summary>
        private static void Write(HttpListenerResponse resp, Reply r)
        {
            byte[] bytes;
            if (r.PlainText != null)
            {
                resp.ContentType = "text/plain; charset=utf-8";
                bytes = Encoding.UTF8.GetBytes(r.PlainText);
            }
            else
            {
                var env = new JObject
                {
                    ["code"] = r.Code,
                    ["msg"] = r.Msg,
                    ["data"] = r.Data == null ? JValue.CreateNull() : JToken.FromObject(r.Data),
                };
                resp.ContentType = "application/json; charset=utf-8";
                bytes = new UTF8Encoding(false).GetBytes(env.ToString(Formatting.None));
            }
            resp.StatusCode = r.Http;
            resp.ContentLength64 = bytes.Length;
            resp.OutputStream.Write(bytes, 0, bytes.Length);
            resp.OutputStream.Close();
        }

        /// <summary>读取 JSON 字段的字符串形式（数字也接受），缺失时为 null。</summary>
        private static string Str(JObject o, string name)
        {
            JToken t = o?[name];
            return t == null || t.Type == JTokenType.Null ? null : t.ToString().Trim();
        }

        /// <summary>POST /api/v1/auth/send_code：生成 4 位验证码，打印在控制台上代替短信。</summary>
        private static Reply SendCode(Req req)
        {
            JObject body = req.Json();
            if (body == null) return Reply.Fail(400, "请求体不是有效的 JSON");
            string phone = Str(body, "phone");
            if (string.IsNullOrEmpty(phone)) return Reply.Fail(400, "手机号不能为空");
            string code = Rng.Next(0, 10000).ToString("D4");
            Codes[phone] = code;
            Console.WriteLine($"[短信] 手机号 {phone} 的验证码: {code}");
            return Reply.Ok(true);
        }

        /// <summary>POST /api/v1/auth/login：核对验证码，首次登录时注册用户，签发令牌。</summary>
        private static Reply Login(Req req)
        {
            JObject body = req.Json();
            if (body == null) return Reply.Fail(400, "请求体不是有效的 JSON");
            string phone = Str(body, "phone");
            if (string.IsNullOrEmpty(phone)) return Reply.Fail(400, "手机号不能为空");
            if (!Codes.TryGetValue(phone, out string expected)) return Reply.Fail(400, "请先获取验证码");
            if (Str(body, "code") != expected) return Reply.Fail(400, "验证码错误");
            Codes.Remove(phone);
            if (!Users.TryGetValue(phone, out User user))
            {
                user = new User { Phone = phone, Registered = DateTime.Now, InviteCode = NewInviteCode() };
                string invite = Str(body, "invite_code")?.ToUpperInvariant();
                User inviter = string.IsNullOrEmpty(invite) ? null : Users.Values.FirstOrDefault(u => u.InviteCode == invite);
                if (inviter != null) inviter.TotalInvites++;
                Users[phone] = user;
                Console.WriteLine($"[注册] 新用户 {phone}，邀请码 {user.InviteCode}" +
                                  (inviter != null ? $"，由 {inviter.Phone} 邀请" : ""));
            }
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = phone;
            Console.WriteLine($"[登录] {phone} 登录成功");
            return Reply.Ok(new { token });
        }

        /// <summary>生成一个尚未被使用的 6 位邀请码（大写字母和数字）。</summary>
        private static string NewInviteCode()
        {
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            while (true)
            {
                var chars = new char[6];
                for (int i = 0; i < chars.Length; i++) chars[i] = alphabet[Rng.Next(alphabet.Length)];
                string code = new string(chars);
                if (Users.Values.All(u => u.InviteCode != code)) return code;
            }
        }

        /// <summary>GET /api/v2/me：用户资料；订阅是计费服务，替身总是回答未开通。</summary>
        private static Reply Me(Req req)
        {
            User u = req.User;
            return Reply.Ok(new
            {
                generate_words_total = u.WordsTotal,
                invite = new { code = u.InviteCode, total_invites = u.TotalInvites },
                vip2 = new { end_time = u.Registered.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), status = "inactive" },
            });
        }

        /// <summary>GET /api/v1/hotword/list：按添加顺序列出热词。</summary>
        private static Reply HotwordList(Req req) =>
            Reply.Ok(req.User.Hotwords.Select(h => new { text = h.Text, weight = h.Weight }).ToList());

        /// <summary>读取热词请求体中的文字和权重；权重缺失时为 null。</summary>
        private static bool ReadHotword(Req req, out string text, out int? weight)
        {
            JObject body = req.Json();
            text = Str(body, "text");
            weight = null;
            JToken w = body?["weight"];
            if (w != null && w.Type != JTokenType.Null && int.TryParse(w.ToString(), out int n)) weight = n;
            return body != null;
        }

        /// <summary>POST /api/v1/hotword/add：添加热词（不区分大小写去重）。</summary>
        private static Reply HotwordAdd(Req req)
        {
            if (!ReadHotword(req, out string text, out int? weight)) return Reply.Fail(400, "请求体不是有效的 JSON");
            if (string.IsNullOrEmpty(text)) return Reply.Fail(400, "热词不能为空");
            if (req.User.Hotwords.Any(h => string.Equals(h.Text, text, StringComparison.OrdinalIgnoreCase)))
                return Reply.Fail(409, "热词已存在");
            req.User.Hotwords.Add(new Hotword { Text = text, Weight = weight ?? 10 });
            Console.WriteLine($"[热词] {req.User.Phone} 添加 “{text}”（权重 {weight ?? 10}）");
            return Reply.Ok(true);
        }

        /// <summary>DELETE /api/v1/hotword/delete：删除文字和权重都相符的热词。</summary>
        private static Reply HotwordDelete(Req req)
        {
            if (!ReadHotword(req, out string text, out int? weight)) return Reply.Fail(400, "请求体不是有效的 JSON");
            int removed = req.User.Hotwords.RemoveAll(h =>
                string.Equals(h.Text, text, StringComparison.OrdinalIgnoreCase) && (weight == null || h.Weight == weight));
            if (removed == 0) return Reply.Fail(404, "热词不存在");
            Console.WriteLine($"[热词] {req.User.Phone} 删除 “{text}”");
            return Reply.Ok(true);
        }

        /// <summary>POST /api/v1/qasr/recognize：解析上传的 WAV，用中文回答测得的时长和响度。</summary>
        private static Reply Recognize(Req req)
        {
            string contentType = req.Raw.ContentType ?? "";
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                return Reply.Fail(400, "请求必须是 multipart/form-data");
            List<Part> parts = Media.ParseMultipart(req.Body, contentType);
            if (parts == null) return Reply.Fail(400, "无法解析 multipart 请求体");
            Part file = parts.FirstOrDefault(p => p.Name == "file");
            if (file == null) return Reply.Fail(400, "缺少音频文件");
            string Field(string name) => parts.FirstOrDefault(p => p.Name == name && p.FileName == null)?.Text;

            string error = Media.AnalyseWav(file.Data, out double seconds, out double dbfs);
            if (error != null) return Reply.Fail(400, error);
            string loud = double.IsNegativeInfinity(dbfs) ? "静音" : $"音量 {dbfs.ToString("0.0", CultureInfo.InvariantCulture)} dBFS";
            string text = $"收到 {seconds.ToString("0.0", CultureInfo.InvariantCulture)} 秒录音，{loud}";
            bool? overOver = bool.TryParse(Field("over_over")?.Trim(), out bool b) ? b : (bool?)null;

            var record = new Record { Id = "r" + _nextRecord++, Phone = req.User.Phone };
            Records[record.Id] = record;
            req.User.WordsTotal += (ulong)text.Length;
            Console.WriteLine($"[识别] {req.User.Phone} 上传 {file.FileName ?? "(无文件名)"}（{file.Data.Length} 字节，" +
                              $"file_type={Field("file_type")}，version={Field("version")}，app_name={Field("app_name")}，" +
                              $"os_type={Field("os_type")}，out_language={Field("out_language")}）→ {record.Id}: {text}");
            return Reply.Ok(new { id = record.Id, text, over_over = overOver });
        }

        /// <summary>POST /api/v1/qasr/update_record：为本用户的识别记录补充来源应用信息。</summary>
        private static Reply UpdateRecord(Req req)
        {
            JObject body = req.Json();
            if (body == null) return Reply.Fail(400, "请求体不是有效的 JSON");
            string id = Str(body, "id") ?? "";
            if (!Records.TryGetValue(id, out Record rec) || rec.Phone != req.User.Phone)
                return Reply.Fail(404, "识别记录不存在");
            rec.AppId = Str(body, "app_id");
            rec.AppName = Str(body, "app_name");
            rec.TextInputMethod = Str(body, "text_input_method");
            rec.OsType = Str(body, "os_type");
            Console.WriteLine($"[记录] {rec.Id}: app_id={rec.AppId}，app_name={rec.AppName}，" +
                              $"text_input_method={rec.TextInputMethod}，os_type={rec.OsType}");
            return Reply.Ok(true);
        }

        /// <summary>GET /api/v1/app/check_update：把客户端版本和启动参数给出的最新版本比较。</summary>
        private static Reply CheckUpdate(Req req)
        {
            string clientText = req.Raw.QueryString["version"];
            Version latest = Version.Parse(_latest);
            bool need = !Version.TryParse(clientText ?? "", out Version client) || client < latest;
            string desc = need
                ? $"发现新版本 {_latest}（当前 {clientText ?? "未知"}），建议更新。"
                : $"当前版本 {clientText} 已是最新（最新版本 {_latest}）。";
            return Reply.Ok(new
            {
                is_need_update = need,
                update_version = _latest,
                update_desc = desc,
                update_url = $"http://127.0.0.1:{_port}/download/wisper-{_latest}.exe",
                focus_update = false,
            });
        }
    }
}
