/*
 * Maps a class-name string to a new INFO test params instance. Every other name yields null,
 * including the result type's name, and matching is case-sensitive.
 */
using InfoAPILib;

namespace GetIzvestajiMailPluginLib.API.Functions.InfoTest
{
    public class INFOClassFactory : InfoAPIClassFactoryBase
    {
        public override object GetObject(string pClassName)
        {
            object result;
            switch (pClassName)
            {
                case "InfoAPIParamsINFO":
                    result = new InfoAPIParamsINFO();
                    break;
                default:
                    result = null;
                    break;
            }
            return result;
        }
    }
}
