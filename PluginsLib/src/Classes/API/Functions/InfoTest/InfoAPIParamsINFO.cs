/*
 * Parameters for the INFO call, with app_option set to 'INFO'.
 */
using InfoAPILib;

namespace PluginsLib.Classes.API.Functions.InfoTest
{
    public class InfoAPIParamsINFO : InfoAPIParams
    {
        public InfoAPIParamsINFO()
        {
            this.app_option = "INFO"; 
        }
    }
}
