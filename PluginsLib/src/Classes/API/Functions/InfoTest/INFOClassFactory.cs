/*
 * Factory that creates the INFO params class by name; any other name, including a result class
 * name, gives null.
 */
using InfoAPILib;

namespace PluginsLib.Classes.API.Functions.InfoTest
{
    public class INFOClassFactory : InfoAPIClassFactoryBase
    {
        public override object GetObject(string pClassName)
        {
            switch (pClassName)
            {
                case "InfoAPIParamsINFO":
                    return new InfoAPIParamsINFO();
                default:
                    return null;
            }
        }
    }
}
