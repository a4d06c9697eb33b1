/*
 * Login data for the API. URL joins the server address, a colon, the port and a fixed path, so
 * with port "31000" it ends in ":31000/InfoAPI.aspx".
 */
namespace PluginsLib.Settings
{
    public class LoginSettings
    {
        public string URL
        {
            get
            {
                return APIServerURL + ":" + port + URI;
            }
        }
        public string username = "info";
        public string password = "<api-password>";
        public string client_id = "DEMO";
        public string client_pk = "<client-private-key>";
        public string client_version = "0.0.1";
        public bool SerializeIdented = true;
        public string APIServerURL = "http://10.50.10.7";
        public string port = "31000";
        /// <summary>
        /// A private field, so Json.NET's default settings neither save nor load it.
        /// </summary>
        private string URI = @"/InfoAPI.aspx";
    }
}
