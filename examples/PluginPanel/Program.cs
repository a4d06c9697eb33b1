using System;
using System.IO;
using System.Windows.Forms;
using PluginsLib.Classes;
using PluginsLib.Plugin;

namespace PluginPanel
{
    /// <summary>
    /// Example of the settings program's part: loads the plugin DLLs as the service does, creates a
    /// plugin by class name and shows its settings panel in a window.
    /// Usage: PluginPanel.exe SettingsPath ClassName PluginName
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string settingsPath = args[0];
            Utility.LoadDllsFromFiles(Path.Combine(settingsPath, "DLLsForLoading.txt"), Path.Combine(settingsPath, "DLL"));
            PluginBase plugin = Utility.CreatePluginInstance(new SerializablePlugin(args[1], args[2], settingsPath));
            Form window = new Form { Text = args[2] + " (" + args[1] + ")", AutoSize = true };
            window.Controls.Add(plugin.GetForm());
            Application.Run(window);
        }
    }
}
