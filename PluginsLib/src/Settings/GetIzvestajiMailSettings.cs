/*
 * Settings holding SMTP account details, hour and minute values for vremeIzvesavanja and
 * ponovnoIzvrsavanje, a download folder and nested API login settings. The constructor fills in
 * defaults, and when a saved file exists ReadFromJSON returns a new object carrying the saved
 * values instead.
 */
using InfoAPILib;
using System.Configuration;


namespace PluginsLib.Settings
{
    public class GetIzvestajiMailSettings: SettingsBase
    {
        public LoginSettings loginSettings;

        public string sendersEmail ;
        public string emailSMTPServer ;
        public string emailUsername ;
        public string emailPassword ;
        public bool emailIsSSL = true;
        public int emailPort;
        public int vremeIzvesavanjaSat ;
        public int vremeIzvrsavanjaMinut;
        public int ponovnoIzvrsavanjeSat;
        public int ponovnoIzvrsavanjeMinut;
        public string downloadFolder;

        public GetIzvestajiMailSettings(string pSettingsPath, string pSettingsName)
            : base(pSettingsPath, pSettingsName)
        {
            // No initializer sets loginSettings, so it is always null here and a new LoginSettings
            // is created.
            if (this.loginSettings == null)
            {
                loginSettings = new LoginSettings();
            }
            sendersEmail = "reports.sender@mail.example";
            emailUsername = "reports.sender@mail.example";
            emailPassword = "<email-password>";
            emailIsSSL = true;
            emailSMTPServer = "smtp.live.com";
            emailPort = 587;

            vremeIzvesavanjaSat = 13;
            vremeIzvrsavanjaMinut = 0;
            ponovnoIzvrsavanjeMinut = 0;
            ponovnoIzvrsavanjeSat = 1;
            downloadFolder = @"C:\Izvestaji";

            loginSettings.username = "info";
            loginSettings.password = "<api-password>";
            loginSettings.client_id = "DEMO";
            loginSettings.client_pk = "<client-private-key>";
            loginSettings.client_version = "0.0.1";
            loginSettings.SerializeIdented = true;
            loginSettings.APIServerURL = "http://10.50.10.7";
            // This overrides the LoginSettings default port of "31000" with "31001" for these
            // settings.
            loginSettings.port = "31001";
        }
    }
}
