/*
 * Exercises file jobs end to end against real folders: moving and copying a file named by a
 * Created event, sending a file to a socket receiver, printing an order to a PDF queue, and a
 * folder watcher's name filters. Each test writes its input through For, which also builds the
 * Functions object aimed at that file, then checks the output folder, the input folder or the
 * captured log. The socket and watcher tests start plugins from settings saved to JSON first, so
 * saving must come before constructing the plugin.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FolderWatcherPluginLib;
using SocketRecievePlugin = PluginsLib.Plugin.SocketRecievePlugin;
using Xunit;
using SocketRecieveSettings = PluginsLib.Settings.SocketRecieveSettings;

namespace InfoWatcher.Tests
{
    /// <summary>
    /// Move, Copy, SendOverSocket with SocketRecievePlugin, RestoranPrint, and FolderWatcherPlugin's filters.
    /// </summary>
    public class FileJobTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own pair of empty
        /// folders.
        /// </summary>
        readonly string input = Helpers.NewDir("files-in");
        readonly string output = Helpers.NewDir("files-out");

        /// <summary>
        /// Writes the file into the input folder before building the event args, because Functions
        /// acts on the file the Created event names, relative to input.
        /// </summary>
        Functions For(string pName, string pText)
        {
            File.WriteAllText(Path.Combine(input, pName), pText);
            return new Functions(new FileSystemEventArgs(WatcherChangeTypes.Created, input, pName));
        }

        [Fact]
        public void MoveRefusesExistingTargetAndCopyOverwrites()
        {
            For("a.txt", "new").Move(output);
            Assert.Equal("new", File.ReadAllText(Path.Combine(output, "a.txt")));
            Assert.False(File.Exists(Path.Combine(input, "a.txt")));

            // The target already holds "new", so the second move must throw and leave that file
            // untouched.
            Assert.Throws<IOException>(() => For("a.txt", "second").Move(output));
            Assert.Equal("new", File.ReadAllText(Path.Combine(output, "a.txt")));

            For("a.txt", "copied").Copy(output);
            Assert.Equal("copied", File.ReadAllText(Path.Combine(output, "a.txt")));
            Assert.True(File.Exists(Path.Combine(input, "a.txt")));

            // A file gone before the move is reported, not waited for (both Functions classes).
            var gone = new FileSystemEventArgs(WatcherChangeTypes.Created, input, "gone.txt");
            // Running the call on a task with a 5 second limit turns an endless wait for the
            // missing file into a failed assertion rather than a hung test run.
            Assert.True(Task.Run(() => Assert.Throws<FileNotFoundException>(() => new Functions(gone).Move(output))).Wait(5000));
            // This Functions keeps its file in a static FileArgs, so it must be set before Copy,
            // and it stays set for later callers.
            PluginsLib.Plugin.Functions.FileArgs = gone;
            Assert.True(Task.Run(() => Assert.Throws<FileNotFoundException>(() => PluginsLib.Plugin.Functions.Copy(output))).Wait(5000));
        }

        [Fact]
        public void SentFileIsReceivedWholeAndExistingNameGetsCounter()
        {
            int port = RunningProcess.FreePort();
            new SocketRecieveSettings(input, "Recv") { DestinationFolder = output, IPAdress = "127.0.0.1", Port = port.ToString() }.SaveToJSON();
            var receiver = new SocketRecievePlugin(input, "Recv");
            receiver.Start();
            RunningProcess.WaitForPort(port);
            // A second receiver on the same port must fail to bind, so the first one holds the
            // port alone.
            Assert.ThrowsAny<System.Net.Sockets.SocketException>(() => new SocketRecievePlugin(input, "Recv").Start());
            string content = new string('x', 1000000) + "end";

            For("s.bin", content).SendOverSocket("127.0.0.1", port.ToString());
            // The file may appear before all bytes arrive, so the wait also needs its length to
            // reach 1,000,003; the text is ASCII, so characters equal bytes.
            Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(output, "s.bin")) && new FileInfo(Path.Combine(output, "s.bin")).Length == content.Length));
            Assert.Equal(content, File.ReadAllText(Path.Combine(output, "s.bin")));

            For("s.bin", "again").SendOverSocket("127.0.0.1", port.ToString());
            // The existing s.bin is kept and the new file gets a numeric suffix, so the pattern
            // accepts s.bin followed by any digits.
            Assert.True(Helpers.WaitFor(() => Directory.GetFiles(output).Any(f => Regex.IsMatch(Path.GetFileName(f), @"^s\.bin\d+$") && File.ReadAllText(f) == "again")));

            For("čaj.txt", "local letters").SendOverSocket("127.0.0.1", port.ToString());
            Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(output, "čaj.txt"))));

            receiver.Stop();
            // After Stop nothing listens on the port, so connecting is refused.
            Assert.ThrowsAny<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.1", port));
        }

        [Fact]
        public void RestoranPrintPrintsTicketToPdfQueueAndDeletesInput()
        {
            // Files already in the queue folder are recorded so the new PDF can be told apart.
            string pdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(pdfFolder);
            string[] before = Directory.GetFiles(pdfFolder);
            Functions order = For("order.json", @"{ ""ImePrintera"": ""PDF"", ""ImeKonobara"": ""Marko"", ""Sto"": ""12"", ""BrojTure"": ""3"",
                ""ListaStavki"": [ { ""Sifra"": ""101"", ""Kolicina"": 2, ""Naziv"": ""Espresso sa mlekom i secerom"", ""Opis"": ""bez secera"" },
                                   { ""Sifra"": ""205"", ""Kolicina"": 1.5, ""Naziv"": ""Pizza"", ""Opis"": """" } ] }");

            order.RestoranPrint("10", "22");

            Assert.False(File.Exists(Path.Combine(input, "order.json")));
            Assert.True(Helpers.WaitFor(() => Directory.GetFiles(pdfFolder).Except(before).Any(f => new FileInfo(f).Length > 0), 30000));
            // A file with some bytes may still be growing; the pause gives the writer time before
            // the text is extracted.
            Thread.Sleep(500);
            string pdf = Directory.GetFiles(pdfFolder).Except(before).First();
            Process text = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            string ticket = text.StandardOutput.ReadToEnd();
            Assert.Contains("Konobar: Marko", ticket);
            Assert.Contains("Sto: 12", ticket);
            // Quantities are expected with two decimals, so 2 shows as 2.00 and 1.5 as 1.50.
            Assert.Matches(@"1\. 101 +2\.00", ticket);
            Assert.Matches(@"2\. 205 +1\.50", ticket);
            // The expected text is the first 22 characters of the item name followed by a line
            // break, the same count as the second argument given to RestoranPrint.
            Assert.Contains("Espresso sa mlekom i s\n", ticket);

            StringWriter log = Helpers.CaptureLog();
            // Input that is not an order must not be deleted, and the log line names the file.
            For("not-an-order.json", "garbage").RestoranPrint();
            Assert.True(File.Exists(Path.Combine(input, "not-an-order.json")));
            Assert.Contains("RestoranPrint [not-an-order.json]", log.ToString());
        }

        [Fact]
        public void WatcherAppliesAllFiltersAndDropsRepeatedEvent()
        {
            StringWriter log = Helpers.CaptureLog();
            var settings = new FolderWatcherSettings(input, "Watch") { SourceFolder = input, FunctionName = "Copy", FunctionParams = new object[] { output } };
            settings.FileExtensions.Add(".txt");
            settings.NameStartsWithFilter.Add("inv");
            settings.NameEndsWithFilter.Add("_OK");
            settings.SaveToJSON();
            var plugin = new FolderWatcherPlugin(input, "Watch");
            plugin.Start();

            // Only inv1_ok.txt passes all three filters, which means the "_OK" suffix is expected
            // to match without case and before the extension; the .dat file fails the extension,
            // x_ok the prefix, inv3_no the suffix.
            foreach (string name in new[] { "inv1_ok.txt", "inv2_ok.dat", "x_ok.txt", "inv3_no.txt" })
                Helpers.DropFile(input, name, name);

            Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(output, "inv1_ok.txt"))));
            Assert.True(Helpers.WaitFor(() => Regex.Matches(log.ToString(), "FILE NOT SUPPORTED").Count == 3));
            Assert.Single(Directory.GetFiles(output));
            plugin.Stop();

            // The 500 ms are measured when the handler's task runs, so the pool must not delay it.
            ThreadPool.SetMinThreads(32, 32);
            // OnCreated is private, so reflection is the only way to feed it the same event again
            // at chosen times.
            MethodInfo onCreated = typeof(FolderWatcherPlugin).GetMethod("OnCreated", BindingFlags.Instance | BindingFlags.NonPublic);
            var again = new FileSystemEventArgs(WatcherChangeTypes.Created, input, "inv3_no.txt");
            Func<int> handled = () => Regex.Matches(log.ToString(), "inv3_no.txt FILE ADDED").Count;
            // Waits past 500 ms so the earlier inv3_no.txt event no longer counts as a repeat.
            Thread.Sleep(600);
            onCreated.Invoke(plugin, new object[] { null, again });
            Assert.True(Helpers.WaitFor(() => handled() == 2), log.ToString());
            // Comes right after a handled event, so it must be dropped; 300 ms later the count is
            // still 2.
            onCreated.Invoke(plugin, new object[] { null, again });
            Thread.Sleep(300);
            Assert.Equal(2, handled());
            Thread.Sleep(400);
            // About 700 ms after the last two events, so this one must be handled again.
            onCreated.Invoke(plugin, new object[] { null, again });
            Assert.True(Helpers.WaitFor(() => handled() == 3), log.ToString());
        }
    }
}
