/*
 * Checks the loading helpers that service start relies on, both by return value and by the
 * messages written to the log captured through Helpers.CaptureLog. The exact logged texts are
 * asserted, so changing those messages breaks these tests. Each test writes its input files into a
 * fresh folder from Helpers.NewDir.
 */
using System;
using System.IO;
using System.Linq;
using FolderWatcherPluginLib;
using PluginsLib.Classes;
using PluginsLib.Settings;
using Xunit;

namespace InfoWatcher.Tests
{
    /// <summary>
    /// The rules the service start rests on: plugin list, DLL list, settings JSON.
    /// </summary>
    public class PluginsLibTests
    {
        [Fact]
        public void PluginListCreatesKnownClassesAndSkipsUnknown()
        {
            StringWriter log = Helpers.CaptureLog();
            string dir = Helpers.NewDir("list");
            string list = Path.Combine(dir, "plugins.json");
            // The list names one known and one unknown class, and both point at the same settings
            // folder.
            File.WriteAllText(list, "[{\"ClassName\":\"SocketRecievePlugin\",\"PluginName\":\"Recv\",\"SettingsPath\":\"" + dir + "\"},{\"ClassName\":\"Nope\",\"PluginName\":\"X\",\"SettingsPath\":\"" + dir + "\"}]");

            var plugins = Utility.ReadPluginListFromJSON(list);

            Assert.Single(plugins);
            Assert.Equal("SocketRecievePlugin", plugins[0].GetType().Name);
            Assert.Equal("Recv", plugins[0].PluginName);
            Assert.Equal(dir, plugins[0].SettingsPath);
            Assert.Contains("Plugin class not found: Nope", log.ToString());
            // A missing list file gives null, not an empty list.
            Assert.Null(Utility.ReadPluginListFromJSON(Path.Combine(dir, "missing.json")));
            // The other Utility's instance factory also returns null for an unknown class name
            // instead of throwing.
            Assert.Null(FolderWatcherLib.Classes.Utility.CreatePluginInstance(new SerializablePlugin("Nope", "X", dir)));
        }

        [Fact]
        public void DllListLoadsEachLineAndLogsFailures()
        {
            StringWriter log = Helpers.CaptureLog();
            string dir = Helpers.NewDir("dll");
            // The DLL list names files relative to dir, so the assembly is copied there under its
            // own name.
            File.Copy(typeof(FolderWatcherPlugin).Assembly.Location, Path.Combine(dir, "FolderWatcherPluginLib.dll"));
            string list = Path.Combine(dir, "dlls.txt");
            File.WriteAllText(list, "missing.dll\nFolderWatcherPluginLib.dll\n");
            // The test project already loads this assembly by reference, so loading the copy from
            // its new path adds a second entry and the count grows by exactly one.
            Func<int> loaded = () => AppDomain.CurrentDomain.GetAssemblies().Count(a => a.GetName().Name == "FolderWatcherPluginLib");
            int before = loaded();

            // The first line fails and is logged, yet the second line is still loaded, so one bad
            // entry does not stop the rest.
            Utility.LoadDllsFromFiles(list, dir);

            Assert.Equal(before + 1, loaded());
            Assert.Contains("Fail loading dll: missing.dll", log.ToString());
            // A missing list file is only logged, with no exception.
            Utility.LoadDllsFromFiles(Path.Combine(dir, "none.txt"), dir);
            Assert.Contains("File with dlls not found", log.ToString());
        }

        [Fact]
        public void SettingsRoundTripThroughJson()
        {
            StringWriter log = Helpers.CaptureLog();
            // The sub folder does not exist yet, so SaveToJSON has to create it.
            string dir = Path.Combine(Helpers.NewDir("settings"), "sub");
            var settings = new SocketRecieveSettings(dir, "Recv") { DestinationFolder = "/x", IPAdress = "127.0.0.1", Port = "9000" };
            settings.SaveToJSON();

            var read = (SocketRecieveSettings)new SocketRecieveSettings(dir, "Recv").ReadFromJSON();
            Assert.Equal("/x", read.DestinationFolder);
            Assert.Equal("9000", read.Port);
            Assert.Equal(dir, read.SettingsPath);

            var missing = new SocketRecieveSettings(dir, "Other");
            // Both a missing file and malformed JSON leave ReadFromJSON returning the same
            // instance it was called on, and the malformed case is also logged.
            Assert.Same(missing, missing.ReadFromJSON());
            File.WriteAllText(Path.Combine(dir, "Bad.json"), "{ not json");
            var bad = new SocketRecieveSettings(dir, "Bad");
            Assert.Same(bad, bad.ReadFromJSON());
            Assert.Contains("ReadFromJSON EXC", log.ToString());
        }
    }
}
