/*
 * Holds a plugin's class name, plugin name and settings path; the constructor overwrites all three
 * empty-string defaults, null included.
 */
namespace PluginsLib.Classes
{
    public class SerializablePlugin
    {
        public string ClassName = "";
        public string PluginName = "";
        public string SettingsPath = "";

        public SerializablePlugin(string pClassName, string pPluginName, string pSettingsPath)
        {
            ClassName = pClassName;
            PluginName = pPluginName;
            SettingsPath = pSettingsPath;
        }
    }
}
