using System.Windows.Forms;

namespace PluginsLib.Plugin
{
	/// <summary>
	/// Base of every plugin the service creates by class name with (settings path, plugin name);
	/// the plugin reads SettingsPath/PluginName.json.
	/// </summary>
	public abstract class PluginBase
	{
		public string SettingsPath { get; protected set; }
		public string PluginName { get; protected set; }

		protected PluginBase( string pSettingsPath, string pPluginName )
		{
			SettingsPath = pSettingsPath;
			PluginName = pPluginName;
		}

		public abstract void Start();
		public abstract void Stop();
		public abstract UserControl GetForm();
	}
}
