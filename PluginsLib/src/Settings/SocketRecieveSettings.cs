/*
 * Settings for the socket receiver: an address and port kept as strings and parsed in Start, and
 * the folder that receives files.
 */
namespace PluginsLib.Settings
{
    public class SocketRecieveSettings : SettingsBase
    {
        public string DestinationFolder;
        public string IPAdress;
        public string Port;

        public SocketRecieveSettings(string pSettingsPath, string pSettingsName) : base(pSettingsPath, pSettingsName)
        {

        }
    }
}
