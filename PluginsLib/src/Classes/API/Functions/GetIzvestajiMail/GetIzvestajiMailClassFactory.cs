/*
 * Maps the class names the API handler asks for to new params and result objects for the
 * getizvestajimail call; InfoAPI registers it before CallAPI, and any other name yields null.
 */
using InfoAPILib;

namespace PluginsLib.Classes.API.Functions.GetIzvestajiMail
{
    internal class GetIzvestajiMailClassFactory : InfoAPIClassFactoryBase
    {
        public override object GetObject(string pClassName)
        {
            switch (pClassName)
            {
                case "InfoAPIParamsGETIZVESTAJIMAIL":
                    return new InfoAPIParamsGetIzvestajiMail();
                case "InfoAPIResultGETIZVESTAJIMAIL":
                    return new InfoAPIResultGetIzvestajiMail();
                default:
                    return null;
            }
        }
    }
}
