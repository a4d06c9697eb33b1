/*
 * Drives each plugin's settings panel through a real WinForms window. A test writes settings JSON
 * into a fresh folder, builds the plugin, hosts the control from GetForm in the window, edits
 * child controls found by name, clicks a button, and then reads the JSON back from disk to check
 * what the panel saved. Find and Click search the whole control tree by name, so the tests depend
 * on those control names staying unique. xUnit creates a new instance for each test, so each test
 * gets its own window, which Dispose closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FolderWatcherPluginLib;
using GetIzvestajiMailPluginLib;
using Newtonsoft.Json.Linq;
using PluginsLib.Plugin;
using SocketRecieveSettings = PluginsLib.Settings.SocketRecieveSettings;
using Xunit;

namespace InfoWatcher.Tests
{
    /// <summary>
    /// The settings panels as a plugin's GetForm() gives them, shown in a window (under Xvfb).
    /// </summary>
    public class PanelTests : IDisposable
    {
        readonly Form window = new Form();

        Control Show(UserControl pPanel)
        {
            window.Controls.Add(pPanel);
            // The window must be shown, because Button.PerformClick only raises Click when the
            // button can be selected, which needs it visible.
            window.Show();
            return pPanel;
        }

        static T Find<T>(Control pRoot, string pName) where T : Control
        {
            // The search covers all descendants, and Single throws if the name is missing or
            // appears twice, so a renamed or duplicated control fails here rather than at a later
            // assertion.
            return (T)pRoot.Controls.Find(pName, true).Single();
        }

        static void Click(Control pRoot, string pName)
        {
            Find<Button>(pRoot, pName).PerformClick();
            // Pumps pending window messages so that anything the click queued is handled before
            // the test reads the saved file.
            Application.DoEvents();
        }

        public void Dispose()
        {
            window.Close();
        }

        [Fact]
        public void SocketRecievePanelSavesEditedValues()
        {
            string dir = Helpers.NewDir("panel-recv");
            // Seeds the Recv.json file that the plugin reads when it is constructed, so the panel
            // opens showing these values.
            new SocketRecieveSettings(dir, "Recv") { DestinationFolder = "/in", IPAdress = "127.0.0.1", Port = "9000" }.SaveToJSON();
            Control panel = Show(new SocketRecievePlugin(dir, "Recv").GetForm());

            Assert.Equal("/in", Find<TextBox>(panel, "DestinationFolderTextBox").Text);
            // Only the port is edited, so the check on IPAdress afterwards shows that untouched
            // fields are saved as they were loaded.
            Find<TextBox>(panel, "PortTextBox").Text = "9001";
            Click(panel, "SaveParamsButton");

            JObject json = JObject.Parse(File.ReadAllText(Path.Combine(dir, "Recv.json")));
            Assert.Equal("9001", (string)json["Port"]);
            Assert.Equal("127.0.0.1", (string)json["IPAdress"]);
        }

        [Fact]
        public void FolderWatcherPanelShowsRowsOfChosenFunctionAndSavesThem()
        {
            string dir = Helpers.NewDir("panel-fw");
            var settings = new FolderWatcherSettings(dir, "Watch") { SourceFolder = "/src", FunctionName = "Move", FunctionParams = new object[] { "/dst" } };
            settings.FileExtensions.Add(".txt");
            settings.SaveToJSON();
            Control panel = Show(new FolderWatcherPlugin(dir, "Watch").GetForm());

            FlowLayoutPanel rows = Find<FlowLayoutPanel>(panel, "FunctionParamsPanel");
            // Each saved parameter is shown as one FunctionParamForm row, and Move has exactly
            // one, the target folder.
            Assert.Equal("/dst", rows.Controls.Cast<FunctionParamForm>().Single().GetParamValue());
            Assert.Equal(".txt", Find<TextBox>(panel, "FileExtensionsTextBox").Text);

            // Selecting another function rebuilds the rows. SendOverSocket gives two, filled below
            // as address then port.
            Find<ComboBox>(panel, "FunctionNameComboBox").SelectedItem = "SendOverSocket";
            Assert.Equal(2, rows.Controls.Count);
            Find<TextBox>(rows.Controls[0], "ParamValueTextBox").Text = "127.0.0.1";
            Find<TextBox>(rows.Controls[1], "ParamValueTextBox").Text = "9100";
            // Expected to be split on the comma and trimmed into the two entries "a" and "b".
            Find<TextBox>(panel, "NameStartsWithFilterTextBox").Text = "a, b";
            Find<CheckBox>(panel, "OnRenamedCheckBox").Checked = true;
            Click(panel, "SaveParamsButton");

            var saved = (FolderWatcherSettings)new FolderWatcherSettings(dir, "Watch").ReadFromJSON();
            Assert.Equal("SendOverSocket", saved.FunctionName);
            // Both values stay strings, so the panel saves the port text without converting it.
            Assert.Equal(new object[] { "127.0.0.1", "9100" }, saved.FunctionParams);
            Assert.Equal(new[] { "a", "b" }, saved.NameStartsWithFilter);
            Assert.True(saved.OnRenamed);
        }

        [Fact]
        public void GetIzvestajiMailPanelSavesSettingsAndLoginFields()
        {
            string dir = Helpers.NewDir("panel-mail");
            // No JSON is seeded, so the panel shows the settings defaults, such as port 587.
            Control panel = Show(new GetIzvestajiMailPlugin(dir, "Mail").GetForm());

            Assert.Equal("587", Find<TextBox>(panel, "emailPort").Text);
            Find<TextBox>(panel, "emailPort").Text = "2525";
            Find<CheckBox>(panel, "emailIsSSL").Checked = false;
            Find<TextBox>(panel, "APIServerURL").Text = "http://127.0.0.1";
            Click(panel, "SaveParamsButton");

            var saved = (GetIzvestajiMailSettings)new GetIzvestajiMailSettings(dir, "Mail").ReadFromJSON();
            // The port box text "2525" comes back as the number 2525, so saving parses it.
            Assert.Equal(2525, saved.emailPort);
            Assert.False(saved.emailIsSSL);
            Assert.Equal("http://127.0.0.1", saved.loginSettings.APIServerURL);
        }

        [Fact]
        public void TestRunStartsPluginByPanelNameAndTestStopStopsIt()
        {
            Helpers.CaptureLog();
            string dir = Helpers.NewDir("panel-run");
            string source = Helpers.NewDir("panel-run-in");
            string target = Helpers.NewDir("panel-run-out");
            new FolderWatcherSettings(dir, "Watch") { SourceFolder = source, FunctionName = "Copy", FunctionParams = new object[] { target } }.SaveToJSON();
            Control panel = Show(new FolderWatcherPlugin(dir, "Watch").GetForm());

            // Starts the plugin that the panel belongs to with its saved Copy settings, so a
            // dropped file should appear in the target.
            Click(panel, "TestRunButton");
            Helpers.DropFile(source, "a.txt", "a");
            Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(target, "a.txt"))));

            Click(panel, "TestStopButton");
            Helpers.DropFile(source, "b.txt", "b");
            // The absence of a file cannot be polled for, so the test waits a fixed 1.5 seconds
            // before checking that the stopped watcher copied nothing.
            System.Threading.Thread.Sleep(1500);
            Assert.False(File.Exists(Path.Combine(target, "b.txt")));
        }
    }
}
