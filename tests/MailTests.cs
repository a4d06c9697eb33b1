/*
 * Runs GetIzvestajiMailPlugin against a local InfoAPI service that returns three report rows and a
 * local SMTP receiver that prints each message. The plugin groups rows by address, attaches the
 * named files and sends one mail per address; the tests check the received text, the log, the
 * download folder and the test button's label. Each test starts its own processes through Start,
 * so Dispose stops them even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GetIzvestajiMailPluginLib;
using PluginsLib.Classes;
using Xunit;

namespace InfoWatcher.Tests
{
    /// <summary>
    /// Report mails: GetIzvestajiMailPlugin against the InfoAPI stand-in and an SMTP receiver.
    /// </summary>
    public class MailTests : IDisposable
    {
        readonly int apiPort = RunningProcess.FreePort();
        readonly int smtpPort = RunningProcess.FreePort();
        readonly string files = Helpers.NewDir("mail-files");
        readonly string settingsDir = Helpers.NewDir("mail-settings");
        readonly string downloads = Helpers.NewDir("mail-dl");
        /// <summary>
        /// Log capture starts when the instance is built, before any plugin runs.
        /// </summary>
        readonly StringWriter log = Helpers.CaptureLog();
        readonly List<RunningProcess> processes = new List<RunningProcess>();

        /// <summary>
        /// Two rows share one address, and the third names a path outside the files folder.
        /// </summary>
        const string Rows = @"[
 {""id_izv"":""1"",""naziv_izv"":""A"",""putanja"":""r1.txt"",""primalac"":""Ana"",""email"":""ana@example.test"",""body"":""Body for Ana""},
 {""id_izv"":""2"",""naziv_izv"":""B"",""putanja"":""r2.txt"",""primalac"":""Ana"",""email"":""ana@example.test"",""body"":""second body""},
 {""id_izv"":""3"",""naziv_izv"":""C"",""putanja"":""../r3.txt"",""primalac"":""Bojan"",""email"":""bojan@example.test"",""body"":""Body for Bojan""}]";

        public MailTests()
        {
            File.WriteAllText(Path.Combine(files, "r1.txt"), "report one");
            File.WriteAllText(Path.Combine(files, "r2.txt"), "report two");
        }

        /// <summary>
        /// Settings are saved to JSON first because the plugin reads them from the folder and name
        /// it is given.
        /// </summary>
        GetIzvestajiMailPlugin Plugin(string pClientKey = "demokey")
        {
            var settings = new GetIzvestajiMailSettings(settingsDir, "Mail")
            {
                emailSMTPServer = "127.0.0.1", emailPort = smtpPort, emailIsSSL = false, sendersEmail = "reports@example.test", downloadFolder = downloads,
            };
            settings.loginSettings.APIServerURL = "http://127.0.0.1";
            settings.loginSettings.port = apiPort.ToString();
            settings.loginSettings.client_id = "DEMO";
            settings.loginSettings.client_pk = pClientKey;
            settings.loginSettings.password = "apipass";
            settings.SaveToJSON();
            return new GetIzvestajiMailPlugin(settingsDir, "Mail");
        }

        RunningProcess Start(RunningProcess pProcess)
        {
            processes.Add(pProcess);
            return pProcess;
        }

        public void Dispose()
        {
            processes.ForEach(p => p.Dispose());
        }

        [Fact]
        public void MailsOnePerAddressWithFilesThenDeletesThem()
        {
            Start(RunningProcess.InfoAPIStub(apiPort, Rows, files));
            RunningProcess smtp = Start(RunningProcess.SmtpReceiver(smtpPort));

            Plugin().GetIzvestajiMail();

            // Two messages are expected: one for the shared address and one for the other.
            Assert.True(Helpers.WaitFor(() => Regex.Matches(smtp.Output, "END MESSAGE").Count == 2));
            string[] mails = smtp.Output.Split(new[] { "END MESSAGE" }, StringSplitOptions.None);
            Assert.Contains("To: ana@example.test", mails[0]);
            Assert.Contains("Body for Ana", mails[0]);
            // Only the first row's body is used for an address; the second row adds just its file.
            Assert.DoesNotContain("second body", mails[0]);
            Assert.Contains("filename=r1.txt", mails[0]);
            Assert.Contains("filename=r2.txt", mails[0]);
            Assert.Contains("Generisani izvestaji", mails[0]);
            Assert.Contains("To: bojan@example.test", mails[1]);
            // The third file's name is refused and logged, so its mail goes out with no
            // attachment.
            Assert.DoesNotContain("filename=", mails[1]);
            Assert.Contains("Invalid file name: ../r3.txt", log.ToString());
            // Downloaded report files are removed after sending.
            Assert.Empty(Directory.GetFiles(downloads, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void ServiceErrorSendsNoMail()
        {
            Start(RunningProcess.InfoAPIStub(apiPort, Rows, files));
            RunningProcess smtp = Start(RunningProcess.SmtpReceiver(smtpPort));

            Plugin("wrongkey").GetIzvestajiMail();

            Assert.Contains("checksum_error", log.ToString());
            // Waits so a late mail would have reached the receiver before checking there is none.
            System.Threading.Thread.Sleep(500);
            Assert.DoesNotContain("MESSAGE FOLLOWS", smtp.Output);
        }

        [Fact]
        public void InfoTestButtonShowsAnswerOrError()
        {
            RunningProcess api = Start(RunningProcess.InfoAPIStub(apiPort, Rows, files));
            GetIzvestajiMailPlugin plugin = Plugin();
            Form window = new Form();
            var panel = (GetIzvestajiMailForm)plugin.GetForm();
            window.Controls.Add(panel);
            // Showing the window creates the controls, so the button can be found and clicked.
            window.Show();
            Button button = (Button)panel.Controls.Find("InfoTestButton", true).Single();

            button.PerformClick();
            Assert.Equal("ok Logged in as info", panel.InfoTestResultLabel.Text);

            // With the service stopped, the label must show a non-empty message other than the
            // success text.
            api.Dispose();
            button.PerformClick();
            Assert.NotEqual("ok Logged in as info", panel.InfoTestResultLabel.Text);
            Assert.NotEqual("", panel.InfoTestResultLabel.Text);
            window.Close();
        }

        [Fact]
        public void SchedulerRunsAtTheNextSetMinuteNotAtOnePassed()
        {
            int runs = 0;
            DateTime passed = DateTime.Now.AddMinutes(-1);
            // This minute has passed, so the task must wait for the next day and never run here.
            CTaskScheduler.Instance.ScheduleTask(passed.Hour, passed.Minute, 24, () => runs++);
            DateTime next = DateTime.Now.AddMinutes(1);
            bool ranNext = false;
            CTaskScheduler.Instance.ScheduleTask(next.Hour, next.Minute, 24, () => ranNext = true);

            Assert.True(Helpers.WaitFor(() => ranNext, 65000));
            // The second task may only run once its set minute has begun, not at scheduling time.
            Assert.True(DateTime.Now >= new DateTime(next.Year, next.Month, next.Day, next.Hour, next.Minute, 0));
            Assert.Equal(0, runs);
            // The scheduler is a shared instance, so its tasks are stopped before other tests run.
            CTaskScheduler.Instance.StopTask();
        }
    }
}
