/*
 * Request parameters for the INFO test call, setting only app_option.
 */
using InfoAPILib;

namespace GetIzvestajiMailPluginLib.API.Functions.InfoTest
{
    public class InfoAPIParamsINFO : InfoAPIParams
    {
        public InfoAPIParamsINFO()
        {
              base.app_option = "INFO";
        }
    }
}
