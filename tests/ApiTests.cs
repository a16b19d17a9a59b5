/*
 * Runs the client services against the test server that TestServer starts, and checks the main
 * window's response to server results. Login stores the token and phone number. Server failures
 * become APIResponseException types. Recognition and hotword calls round-trip, and the dashboard
 * and update buttons react to what the server returns. The tests share singletons:
 * AuthService.Shared, ConfigManager.Shared and the one App window. So each test logs in with its
 * own phone number and restores any token it overwrites. Blocking on the async APIs wraps failures
 * in AggregateException, which ThrowsApi unwraps.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using wisper.Core.ConfigManager;
using wisper.Models.APIModels;
using wisper.Services.AuthService;
using wisper.Services.HotwordService;
using wisper.Services.QASRService;
using Xunit;

namespace wisper.Tests
{
    public class ApiTests
    {
        /// <summary>
        /// Blocking with Wait() or Result rethrows a faulted task's exception inside an
        /// AggregateException. This asserts that wrapper, then asserts that its inner exception is
        /// exactly T, since IsType rejects subclasses. It returns that inner exception so the test
        /// can check its fields.
        /// </summary>
        private static T ThrowsApi<T>(Action call) where T : Exception
        {
            var ex = Assert.Throws<AggregateException>(call);
            return Assert.IsType<T>(ex.InnerException);
        }

        [Fact]
        public void LoginStoresTokenAndPhoneAndTheNextCallCarriesTheToken()
        {
            // Goes through the SMS code flow and returns the issued token. The assertions check
            // that the token and phone were persisted in ConfigManager and not just held by the
            // call.
            var token = TestServer.Login("13800000001");

            Assert.Equal(token, ConfigManager.Shared.GetJWTToken());
            Assert.Equal("13800000001", ConfigManager.Shared.GetUserPhone());
            // No token is passed here, so a successful answer shows the stored token went out with
            // the request. A 6-character invite code and an inactive status are what this test
            // expects for a newly used phone.
            var user = AuthService.Shared.GetUserInfoV2Async().Result;
            Assert.Equal(6, user.Invite.Code.Length);
            Assert.Equal("inactive", user.Vip2.Status);
        }

        [Fact]
        public void ServerFailureCodesBecomeServerErrorAndUnknownTokensUnauthorized()
        {
            var phone = "13800000002";
            Assert.True(AuthService.Shared.SendVerificationCodeAsync(phone).Result.Success);
            // Picks a code that surely differs from the one sent: 0001 if the real code is 0000,
            // otherwise 0000.
            var wrong = TestServer.WaitForSmsCode(phone) == "0000" ? "0001" : "0000";
            var login = ThrowsApi<APIResponseException>(() => AuthService.Shared.VerifyCodeLoginAsync(phone, wrong).Wait());
            // A rejected code comes back as 400. The client must classify that as ServerError, not
            // Unauthorized.
            Assert.Equal(APIResponseErrorType.ServerError, login.ErrorType);
            Assert.Equal(400, login.ErrorCode);

            // The finally block copies the token held in ConfigManager back into AuthService. This
            // keeps later tests from running with this bogus token.
            AuthService.Shared.SetJWTToken("not-a-token");
            try
            {
                // A token the server does not recognise must map to Unauthorized with code 401.
                var me = ThrowsApi<APIResponseException>(() => AuthService.Shared.GetUserInfoV2Async().Wait());
                Assert.Equal(APIResponseErrorType.Unauthorized, me.ErrorType);
                Assert.Equal(401, me.ErrorCode);
            }
            finally
            {
                AuthService.Shared.SetJWTToken(ConfigManager.Shared.GetJWTToken());
            }
        }

        [Fact]
        public void RecognitionSendsItsFieldsAndFileAndReturnsTheServersText()
        {
            TestServer.Login("13800000003");
            // The service takes raw bytes, so the 1.5 second tone written to disk is read back in.
            var audio = File.ReadAllBytes(Desktop.WriteToneWav(1.5));

            // The assertions below depend on the server reflecting the request: the 1.5 second
            // length shows up in Text, and OverOver comes back true.
            var response = QASRService.Shared.RecognizeAudioFileAsync("wav", audio, "app.id", "app", "Windows", null, true).Result;

            Assert.Contains("1.5", response.Text);
            Assert.True(response.OverOver);
            // Updating the record just created succeeds. An id the server never issued yields
            // false, not an exception.
            Assert.True(QASRService.Shared.UpdateRecognizeRecordAsync(response.Id, "app.id", "app", "Clipboard", "Windows").Result);
            Assert.False(QASRService.Shared.UpdateRecognizeRecordAsync("r-unknown").Result);
        }

        [Fact]
        public void HotwordAddedShowsInTheListIsRefusedTwiceAndGoesOnDelete()
        {
            TestServer.Login("13800000004");
            var service = HotwordService.Shared;

            // The second add uses the same text with a different weight and is still refused as
            // ServerError, so duplicates are judged by text alone.
            Assert.True(service.AddHotwordAsync("耳语", 100).Result);
            Assert.Contains(service.GetHotwordListAsync().Result, h => h.Text == "耳语" && h.Weight == 100);
            var duplicate = ThrowsApi<APIResponseException>(() => service.AddHotwordAsync("耳语", 8).Wait());
            Assert.Equal(APIResponseErrorType.ServerError, duplicate.ErrorType);

            // Delete is passed both text and weight. Afterwards no entry with that text may
            // remain.
            Assert.True(service.DeleteHotwordAsync("耳语", 100).Result);
            Assert.DoesNotContain(service.GetHotwordListAsync().Result, h => h.Text == "耳语");
        }

        [Fact]
        public void DashboardRefreshShowsTheWordsTranscribedAndLogsOutOnUnauthorized()
        {
            TestServer.Login("13800000005");
            // Recognises a one second tone first so the dashboard has a count to show. The
            // expected count is the length of the returned text.
            var text = QASRService.Shared.RecognizeAudioFileAsync("wav", File.ReadAllBytes(Desktop.WriteToneWav(1))).Result.Text;
            // Blanks the label so the wait below can only succeed once the refresh has written it.
            Ui.Run(() => App.Find<Label>("lblWordCountValue").Text = "");

            // Clicks are posted and not awaited, so WaitFor polls the label until the refresh
            // result lands.
            App.Click("btnDashboard");
            App.Click("btnRefreshDashboard");
            Assert.True(Ui.WaitFor(() => App.Find<Label>("lblWordCountValue").Text == text.Length.ToString()));

            // With a token the server rejects, the refresh must log out. The user label shows the
            // logged-out text and the stored phone becomes an empty string.
            AuthService.Shared.SetJWTToken("expired-token");
            Ui.Run(() => App.Find<Label>("lblUserInfo").Text = "");
            App.Click("btnRefreshDashboard");
            Assert.True(Ui.WaitFor(() => App.Find<Label>("lblUserInfo").Text == "用户: 未登录"));
            Assert.Equal("", ConfigManager.Shared.GetUserPhone());

            // 启动时的刷新在线程池线程上运行（构造函数的 Task.Run），401 时的退出登录也在UI线程更新用户标签
            TestServer.Login("13800000005");
            AuthService.Shared.SetJWTToken("expired-token");
            // Captures the UI thread so the TextChanged handler can show which thread changed the
            // label.
            var uiThread = Ui.Run(() => Thread.CurrentThread);
            Thread changedOn = null;
            Ui.Run(() => App.Find<Label>("lblUserInfo").Text = "");
            // Assert.Same later fails if the logout set the label from the pool thread instead of
            // the UI thread.
            EventHandler changed = (s, e) => changedOn = Thread.CurrentThread;
            Ui.Run(() => App.Find<Label>("lblUserInfo").TextChanged += changed);
            try
            {
                // RefreshDashboardData is private, so it is found by reflection. Invoking it
                // inside Task.Run reproduces a refresh that starts off the UI thread. The 10
                // second limit fails the test if the returned task never completes.
                var refresh = typeof(wisper.UI.MainWindow.MainWindow).GetMethod("RefreshDashboardData", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.True(Task.Run(() => (Task)refresh.Invoke(App.Window, null)).Wait(10000), "启动时的刷新没有结束");
                Assert.Equal("用户: 未登录", Ui.Run(() => App.Find<Label>("lblUserInfo").Text));
                Assert.Same(uiThread, changedOn);
            }
            finally
            {
                // Detaches the handler so the shared window's label keeps no reference into this
                // finished test.
                Ui.Run(() => App.Find<Label>("lblUserInfo").TextChanged -= changed);
            }
        }

        [Fact]
        public void CheckUpdateButtonShowsTheServersNewVersion()
        {
            // Forces the shared main window to exist before clicks are posted to it.
            _ = App.Window;
            App.Click("btnSettings");
            App.Click("btnCheckUpdate");
            try
            {
                // The update check opens a modal whose title must be the new-version text.
                // Answering No closes it.
                Assert.Equal("发现新版本", Ui.AnswerDialog(DialogResult.No));
            }
            finally
            {
                // Returns to the dashboard so later tests start from the view they expect.
                App.Click("btnDashboard");
            }
        }
    }
}
