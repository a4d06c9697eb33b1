/*
 * Plugin settings: the API login, the SMTP account, the schedule and the local download folder.
 * The constructor runs after the base constructor and assigns defaults; the plugin then reads the
 * stored settings through ReadFromJSON.
 */
using PluginsLib.Settings;

namespace GetIzvestajiMailPluginLib
{
    public class GetIzvestajiMailSettings : SettingsBase
    {
        public LoginSettings loginSettings;
        public string sendersEmail;
        public string emailSMTPServer;
        public string emailUsername;
        public string emailPassword;
        public int emailPort;
        public bool emailIsSSL = true;
        /// <summary>
        /// The first run's hour and minute, followed by the repeat interval as whole hours plus
        /// minutes. The defaults give a first run at 13:00 and then one every hour.
        /// </summary>
        public int vremeIzvesavanjaSat;
        public int vremeIzvrsavanjaMinut;
        public int ponovnoIzvrsavanjeSat;
        public int ponovnoIzvrsavanjeMinut;
        /// <summary>
        /// The plugin adds a year subfolder beneath this path for downloads and archives.
        /// </summary>
        public string downloadFolder;

        public GetIzvestajiMailSettings(string pSettingsPath, string pSettingsName) : base(pSettingsPath, pSettingsName)
        {
            // A loginSettings already present when this body runs is kept, but its fields are
            // still overwritten below.
            if (loginSettings == null)
            {
                loginSettings = new LoginSettings();
            }
            this.sendersEmail = "reports.sender@mail.example";
            this.emailUsername = "reports.sender@mail.example";
            this.emailPassword = "<smtp-password>";
            this.emailIsSSL = true;
            this.emailSMTPServer = "smtp.live.com";
            this.emailPort = 587;
            this.vremeIzvesavanjaSat = 13;
            this.vremeIzvrsavanjaMinut = 0;
            this.ponovnoIzvrsavanjeMinut = 0;
            this.ponovnoIzvrsavanjeSat = 1;
            this.downloadFolder = @"C:\Izvestaji";

            loginSettings.username = "info";
            loginSettings.password = "<api-password>";
            loginSettings.client_id = "<client-id>";
            loginSettings.client_pk = "<client-private-key>";
            loginSettings.client_version = "0.0.1";
            loginSettings.SerializeIdented = true;
            loginSettings.APIServerURL = "http://10.50.10.7";
            loginSettings.port = "31001";
        }
    }
}
