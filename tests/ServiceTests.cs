/*
 * Runs the service in-process through a subclass that calls the protected OnStart and invokes
 * private members by reflection. The constructor rebuilds a fixed settings folder for each test.
 * It writes a plugin list with one folder watcher that moves .txt files from Source to Target plus
 * one unknown class, the watcher's settings, and an empty DLL list, and then creates the service.
 * Dispose stops all plugins, so no watcher stays active into the next test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Timers;
using Newtonsoft.Json;
using PluginsLib.Classes;
using Portable;
using Xunit;

namespace InfoWatcher.Tests
{
    /// <summary>
    /// The service as mono-service runs it, on the settings folder its App.config names.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// The path is fixed instead of coming from NewDir because the service reads the location
        /// it is configured with. The constructor wipes it before every test.
        /// </summary>
        const string SettingsPath = "/tmp/iws-tests/settings";
        readonly string ControlFile = Path.Combine(SettingsPath, "ServiceControl.json");
        readonly string Source = Helpers.NewDir("svc-in");
        readonly string Target = Helpers.NewDir("svc-out");
        readonly StringWriter Log;
        Service service;

        class Service : global::InfoWatcherStarter.InfoWatcherStarter
        {
            public void Start() { OnStart(new string[0]); }
            public object Call(string pMethod, params object[] pArgs)
            {
                // The lookup is done on the base type because GetMethod on the derived type does
                // not return the base class's private methods.
                return typeof(global::InfoWatcherStarter.InfoWatcherStarter).GetMethod(pMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, pArgs);
            }
        }

        public ServiceTests()
        {
            if (Directory.Exists(SettingsPath))
                Directory.Delete(SettingsPath, true);
            Directory.CreateDirectory(SettingsPath);
            File.WriteAllText(Path.Combine(SettingsPath, "AddedPlugins.json"), JsonConvert.SerializeObject(new[] {
                new SerializablePlugin("FolderWatcherPlugin", "MoveTxt", SettingsPath),
                new SerializablePlugin("NoSuchPlugin", "Unknown", SettingsPath) }));
            WriteMoveSettings(Target);
            File.WriteAllText(Path.Combine(SettingsPath, "DLLsForLoading.txt"), "");
            service = new Service();
            // The log is captured after construction, so the assertions only see messages from the
            // test's own calls.
            Log = Helpers.CaptureLog();
        }

        void WriteMoveSettings(string pTarget)
        {
            var settings = new FolderWatcherPluginLib.FolderWatcherSettings(SettingsPath, "MoveTxt")
            {
                SourceFolder = Source,
                FunctionName = "Move",
                FunctionParams = new object[] { pTarget },
            };
            settings.FileExtensions.Add(".txt");
            settings.SaveToJSON();
        }

        public void Dispose()
        {
            service.Call("StopAllPlugins");
        }

        [Fact]
        public void StartRunsListedPluginsAndSkipsUnknownClass()
        {
            Assert.True(File.Exists(ControlFile));
            // The control file exists right after construction with RestartService false, before
            // Start has been called.
            Assert.False(JsonConvert.DeserializeObject<IWSControl>(File.ReadAllText(ControlFile)).RestartService);

            service.Start();
            Helpers.DropFile(Source, "a.txt", "a");
            Helpers.DropFile(Source, "b.dat", "b");

            Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(Target, "a.txt"))));
            // The b.dat file is not in FileExtensions, so it stays in the source folder.
            Assert.True(File.Exists(Path.Combine(Source, "b.dat")));
            Assert.Contains("Plugin class not found: NoSuchPlugin", Log.ToString());
            Assert.Contains("MoveTxt Started.", Log.ToString());

            service.Call("OnStop");
            Assert.Contains("All plugins stopped.", Log.ToString());
            Helpers.DropFile(Source, "e.txt", "e");
            System.Threading.Thread.Sleep(1000);
            // After OnStop the watcher is gone, so e.txt must not be moved.
            Assert.False(File.Exists(Path.Combine(Target, "e.txt")));
        }

        [Fact]
        public void ControlFileRestartRereadsSettingsAndClearsFlag()
        {
            service.Start();
            string newTarget = Helpers.NewDir("svc-out2");
            WriteMoveSettings(newTarget);
            // The control-file watcher must outlive a garbage collection.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // Deleting the file first means the control file is written anew rather than edited in
            // place.
            File.Delete(ControlFile);
            Helpers.DropFile(SettingsPath, "ServiceControl.json", JsonConvert.SerializeObject(new IWSControl { RestartService = true, LoggingLevel = 2 }));

            Assert.True(Helpers.WaitFor(() => Log.ToString().Contains("All plugins stopped.")), Log.ToString());
            // After restarting, the service writes the flag back as false, and it applies the
            // logging level from the file.
            Assert.True(Helpers.WaitFor(() => File.ReadAllText(ControlFile).Contains("\"RestartService\":false")), File.ReadAllText(ControlFile) + Log);
            Assert.Equal(2, Utility.LoggingLevel);
            Helpers.DropFile(Source, "c.txt", "c");
            // The c.txt file goes to the new target, which shows the restart reread the plugin
            // settings.
            Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(newTarget, "c.txt"))));
        }

        [Fact]
        public void LicenceCheckRunsHourlyAndKeepsPluginsWithoutAValidFile()
        {
            service.Start();
            Timer timer = (Timer)typeof(global::InfoWatcherStarter.InfoWatcherStarter).GetField("licenceTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service);
            Assert.True(timer.Enabled);
            // An interval of 3,600,000 ms is one hour.
            Assert.Equal(3600000, timer.Interval);

            // Calls the check directly with two null arguments instead of waiting for the timer.
            // With no IWS.config present, nothing is logged.
            service.Call("CheckLicence", null, null);
            Assert.DoesNotContain("CheckLicence", Log.ToString());

            File.WriteAllText(Path.Combine(SettingsPath, "IWS.config"), "not a licence");
            service.Call("CheckLicence", null, null);
            // An unreadable licence file is logged.
            Assert.Contains("CheckLicence: ", Log.ToString());

            Helpers.DropFile(Source, "d.txt", "d");
            // The plugins keep running after a failed licence check, so d.txt is still moved.
            Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(Target, "d.txt"))));
        }
    }
}
