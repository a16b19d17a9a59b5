/*
 * Shared plumbing for the tests: a dedicated STA thread running a WinForms message loop, a server
 * process started once per run, a server that holds one request open, a tone writer and the single
 * main window. Forms are created and touched only through Ui, which marshals calls onto that loop
 * with Invoke or BeginInvoke. Anything that talks to the API first reads TestServer.BaseUrl. That
 * read lazily starts the server and points WISPER_API_BASE_URL at it. Parallel test runs are
 * disabled for the assembly because all of this is process-wide state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NAudio.Wave;
using wisper.Services.AuthService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace wisper.Tests
{
    /// <summary>
    /// 一个常驻的 WinForms UI 线程：所有窗体都在这里创建和操作
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// The static initialiser starts the UI thread the first time Ui is used. Every later call
        /// is marshalled through this control.
        /// </summary>
        private static readonly Control _marshal = Start();

        private static Control Start()
        {
            Control control = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                // Reading Handle forces the window handle to exist, which Invoke and BeginInvoke
                // require, before the waiting caller is released.
                var handle = control.Handle;
                ready.Set();
                // Application.Run without a form keeps pumping messages until ExitThread is called
                // on this thread.
                Application.Run();
            }) { IsBackground = true };
            // WinForms and OLE-based features such as the clipboard need a single-threaded
            // apartment, which must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks until the handle exists, so the returned control is ready for Invoke.
            ready.Wait();
            // 卸载测试域前先结束消息循环，否则卸载会一直等这个线程
            AppDomain.CurrentDomain.DomainUnload += (s, e) =>
            {
                control.BeginInvoke(new Action(Application.ExitThread));
                thread.Join(5000);
            };
            return control;
        }

        /// <summary>
        /// Invoke blocks the caller until func finishes on the UI thread, and rethrows any
        /// exception on the calling thread.
        /// </summary>
        public static T Run<T>(Func<T> func) => (T)_marshal.Invoke(func);

        public static void Run(Action action) => _marshal.Invoke(action);

        /// <summary>
        /// Returns at once. This is used where the action opens a modal dialog that would otherwise
        /// block the caller.
        /// </summary>
        public static void Post(Action action) => _marshal.BeginInvoke(action);

        /// <summary>
        /// 在UI线程启动异步操作，在测试线程等待结果
        /// </summary>
        public static T Await<T>(Func<Task<T>> func, int timeoutMs = 20000)
        {
            // The task starts on the UI thread, so its awaits resume there through the WinForms
            // synchronization context. Meanwhile this thread only blocks on Wait.
            var task = Run(func);
            Assert.True(task.Wait(timeoutMs), "UI 上的异步操作超时");
            return task.Result;
        }

        /// <summary>
        /// 等待条件成立（条件在UI线程上求值）
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            // Polls every 50 ms, evaluating the condition on the UI thread so it may read
            // controls. It returns false at the timeout instead of throwing.
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (Run(condition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// 等一个模态对话框（如 MessageBox）出现并以给定结果关闭它，返回它的标题
        /// </summary>
        public static string AnswerDialog(DialogResult answer, int timeoutMs = 10000)
        {
            string text = null;
            Assert.True(WaitFor(() =>
            {
                // Takes the first form in Application.OpenForms that is both modal and visible.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog == null)
                {
                    return false;
                }
                text = dialog.Text;
                // Setting DialogResult on a modal form closes it, and ShowDialog returns that
                // answer to the code that opened it.
                dialog.DialogResult = answer;
                return true;
            }, timeoutMs), "没有出现对话框");
            return text;
        }
    }

    /// <summary>
    /// stubs/server 的服务器替身：整个测试运行期间一个进程，端口随机
    /// </summary>
    public static class TestServer
    {
        /// <summary>
        /// Passed to the server process as its second command-line argument.
        /// </summary>
        public const string LatestVersion = "9.9.9.9";
        /// <summary>
        /// Lines from the server's standard output, appended on the reader thread. Every access
        /// locks the list.
        /// </summary>
        private static readonly List<string> _output = new List<string>();
        private static readonly Lazy<string> _baseUrl = new Lazy<string>(Start);

        public static string BaseUrl => _baseUrl.Value;

        private static string Start()
        {
            // Binding port 0 lets the OS choose a free port, which is then released for the server
            // to take.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Runs the server under mono from the test output directory with the port and version
            // as arguments. Standard output is redirected so SMS codes can be read from it.
            var process = Process.Start(new ProcessStartInfo("mono", $"wisper-server.exe {port} {LatestVersion}")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            process.OutputDataReceived += (s, e) => { lock (_output) { if (e.Data != null) _output.Add(e.Data); } };
            process.BeginOutputReadLine();
            // Kill can throw once the process has already exited, and that is ignored.
            EventHandler stop = (s, e) => { try { process.Kill(); } catch (Exception) { } };
            AppDomain.CurrentDomain.DomainUnload += stop;
            AppDomain.CurrentDomain.ProcessExit += stop;

            var url = $"http://127.0.0.1:{port}";
            // Set before the server answers, so clients created afterwards use this address.
            Environment.SetEnvironmentVariable("WISPER_API_BASE_URL", url);
            // Tries up to 100 connections 100 ms apart, about 10 seconds, and stops early if the
            // process exits.
            for (int i = 0; i < 100 && !process.HasExited; i++)
            {
                try
                {
                    using (var client = new TcpClient("127.0.0.1", port))
                    {
                        return url;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("服务器替身没有启动");
        }

        /// <summary>
        /// 从服务器替身的输出里读出发给该手机号的最新验证码
        /// </summary>
        public static string WaitForSmsCode(string phone)
        {
            // Retries 100 times at 50 ms, about 5 seconds, before throwing.
            for (int i = 0; i < 100; i++)
            {
                lock (_output)
                {
                    // Takes the latest line mentioning the phone and requires it to end in four
                    // digits. The line is then removed, so the next call for the same phone waits
                    // for a new code instead of returning this one again.
                    var line = _output.LastOrDefault(l => l.Contains(phone));
                    var match = line == null ? null : Regex.Match(line, @"(\d{4})\s*$");
                    if (match != null && match.Success)
                    {
                        _output.Remove(line);
                        return match.Groups[1].Value;
                    }
                }
                Thread.Sleep(50);
            }
            throw new InvalidOperationException("没有收到验证码");
        }

        /// <summary>
        /// 服务器替身的输出里是否有含该文本的一行
        /// </summary>
        public static bool Printed(string text)
        {
            lock (_output)
            {
                return _output.Any(l => l.Contains(text));
            }
        }

        /// <summary>
        /// 经 AuthService 用短信验证码登录
        /// </summary>
        public static string Login(string phone)
        {
            // Reading BaseUrl first starts the server and sets the base URL before AuthService
            // sends anything.
            _ = BaseUrl;
            var auth = AuthService.Shared;
            Assert.True(auth.SendVerificationCodeAsync(phone).Result.Success);
            // Blocks on both async calls, so a failure surfaces as an AggregateException.
            return auth.VerifyCodeLoginAsync(phone, WaitForSmsCode(phone)).Result.Token;
        }
    }

    /// <summary>
    /// 扣住一个请求的服务器：程序的下一个请求发到这里，收到后服务器地址改回原来的，Dispose 时才以 500 回答
    /// </summary>
    public sealed class HeldServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly TaskCompletionSource<bool> _release = new TaskCompletionSource<bool>();
        private readonly Task _answered;
        /// <summary>
        /// Set once the held request has arrived. Tests can wait on it to know the program is
        /// blocked on its request.
        /// </summary>
        public readonly ManualResetEventSlim Received = new ManualResetEventSlim();

        /// <summary>
        /// Points the client at a listener on a fresh port. The first request switches the base URL
        /// back to the test server and sets Received. Its response is then held until Dispose
        /// releases it, and is answered with 500.
        /// </summary>
        public HeldServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Environment.SetEnvironmentVariable("WISPER_API_BASE_URL", $"http://127.0.0.1:{port}");
            _answered = Task.Run(async () =>
            {
                var context = await _listener.GetContextAsync();
                Environment.SetEnvironmentVariable("WISPER_API_BASE_URL", TestServer.BaseUrl);
                Received.Set();
                await _release.Task;
                context.Response.StatusCode = 500;
                context.Response.Close();
            });
        }

        public void Dispose()
        {
            // Restores the URL even if no request came, then releases the held response. It waits
            // for the 500 only when a request was received, since otherwise _answered is still
            // waiting in GetContextAsync.
            Environment.SetEnvironmentVariable("WISPER_API_BASE_URL", TestServer.BaseUrl);
            _release.TrySetResult(true);
            if (Received.IsSet)
            {
                _answered.Wait(5000);
            }
            // Closing the listener stops a GetContextAsync that is still pending.
            _listener.Close();
        }
    }

    /// <summary>
    /// 虚拟显示上的按键（xdotool）与测试音频
    /// </summary>
    public static class Desktop
    {
        /// <summary>
        /// Runs xdotool with the given arguments and waits for it to exit. The exit code is not
        /// read.
        /// </summary>
        public static void Xdotool(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// 写一个 16kHz 单声道的 440Hz 正弦波 WAV
        /// </summary>
        public static string WriteToneWav(double seconds)
        {
            var path = Path.Combine(Path.GetTempPath(), $"wisper-tone-{Guid.NewGuid():N}.wav");
            using (var writer = new WaveFileWriter(path, new WaveFormat(16000, 16, 1)))
            {
                // Sample count is 16000 times the length, truncated; for example, 1.5 seconds
                // gives 24000 samples. Each sample is a 440 Hz sine at half amplitude, written as
                // 16-bit PCM.
                for (int n = 0; n < (int)(16000 * seconds); n++)
                {
                    writer.WriteSample((float)(0.5 * Math.Sin(2 * Math.PI * 440 * n / 16000)));
                }
            }
            return path;
        }
    }
}

namespace wisper.Tests
{
    /// <summary>
    /// 像 Program.Main 那样启动的主窗口，整个测试运行共用一个
    /// </summary>
    public static class App
    {
        /// <summary>
        /// Created once per run. The server is started first so the window's constructor sees the
        /// base URL, then the window is built and shown on the UI thread.
        /// </summary>
        private static readonly Lazy<wisper.UI.MainWindow.MainWindow> _window = new Lazy<wisper.UI.MainWindow.MainWindow>(() =>
        {
            _ = TestServer.BaseUrl;
            return Ui.Run(() =>
            {
                var window = new wisper.UI.MainWindow.MainWindow();
                window.Show();
                return window;
            });
        });

        /// <summary>
        /// The first access creates and shows the window. Later accesses return the same instance.
        /// </summary>
        public static wisper.UI.MainWindow.MainWindow Window => _window.Value;

        /// <summary>
        /// 按设计器名称找主窗口里的控件（须在UI线程调用）
        /// </summary>
        public static T Find<T>(string name) where T : Control => (T)Window.Controls.Find(name, true).Single();

        /// <summary>
        /// 在UI线程上点击按钮，不等待它弹出的对话框
        /// </summary>
        public static void Click(string name) => Ui.Post(() => Find<Button>(name).PerformClick());
    }
}
