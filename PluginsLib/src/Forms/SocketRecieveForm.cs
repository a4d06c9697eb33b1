/*
 * Copies the destination folder, IP address and port between the settings object and three text
 * boxes; the port is kept as text both ways, and nothing is checked before saving.
 */
using PluginsLib.Settings;

namespace PluginsLib.Forms
{
	/// <summary>
	/// Settings panel of SocketRecievePlugin: destination folder, IP address and port.
	/// </summary>
	public partial class SocketRecieveForm : BasePluginForm
	{
		public SocketRecieveForm( SocketRecieveSettings pSettings ) : base( pSettings )
		{
			InitializeComponent();
			DestinationFolderTextBox.Text = pSettings.DestinationFolder;
			IPAdressTextBox.Text = pSettings.IPAdress;
			PortTextBox.Text = pSettings.Port;
		}

		protected override void SaveParamsToSettingsObj()
		{
			SocketRecieveSettings tmpSettings = (SocketRecieveSettings)PluginSettings;
			tmpSettings.DestinationFolder = DestinationFolderTextBox.Text;
			tmpSettings.IPAdress = IPAdressTextBox.Text;
			tmpSettings.Port = PortTextBox.Text;
		}

		protected override string GetPluginName()
		{
			return "SocketRecievePlugin";
		}
	}
}
