using System;
using System.Windows.Forms;
using PluginsLib.Classes;
using PluginsLib.Plugin;
using PluginsLib.Settings;

namespace PluginsLib.Forms
{
	public partial class BasePluginForm : UserControl
	{
		/// <summary>
		/// Set only by the test-run button and used by test-stop to stop the instance started last.
		/// </summary>
		protected PluginBase PluginInstance;
		protected SettingsBase PluginSettings;

		/// <summary>
		/// This constructor also builds the designer controls; the parameterless one does not, and
		/// leaves PluginSettings null.
		/// </summary>
		public BasePluginForm( SettingsBase pSettings )
		{
			InitializeComponent();
			PluginSettings = pSettings;
		}

		public BasePluginForm()
		{
		}

		/// <summary>
		/// Each panel writes its editors' values into PluginSettings here, before Save writes the JSON.
		/// </summary>
		protected virtual void SaveParamsToSettingsObj()
		{
		}

		/// <summary>
		/// The short class name of the panel's plugin, used by Test RUN.
		/// </summary>
		protected virtual string GetPluginName()
		{
			return "";
		}

		private void SaveParamsButton_Click( object sender, EventArgs e )
		{
			SaveParamsToSettingsObj();
			PluginSettings.SaveToJSON();
		}

		private void TestRunButton_Click( object sender, EventArgs e )
		{
			( sender as Button ).Enabled = false;
			// The class name comes from GetPluginName, so it must match the plugin type's short
			// name exactly.
			var tmpSerObj = new SerializablePlugin( GetPluginName(), PluginSettings.SettingsName, PluginSettings.SettingsPath );
			PluginInstance = Utility.CreatePluginInstance( tmpSerObj );
			if( PluginInstance != null )
				PluginInstance.Start();
			else
			{
				( sender as Button ).Enabled = true;
				MessageBox.Show( "Plugin " + GetPluginName() + " not initialized! Class not found." );
			}
		}

		/// <summary>
		/// Does nothing before a successful test run.
		/// </summary>
		private void TestStopButton_Click( object sender, EventArgs e )
		{
			if( PluginInstance != null )
				PluginInstance.Stop();
			TestRunButton.Enabled = true;
		}
	}
}
