/*
 * Maps a class-name string to a new params or result instance for the report-mail call. Any other
 * name yields null, and names are matched case-sensitively.
 */
using InfoAPILib;

namespace GetIzvestajiMailPluginLib.API.Functions.GetIzvestajiMail
{
    class GetIzvestajiMailClassFactory : InfoAPIClassFactoryBase
    {
        public override object GetObject(string pClassName)
        {
            object result;
            switch (pClassName)
            {
                case "InfoAPIParamsGETIZVESTAJIMAIL":
                    result = new InfoAPIParamsGetIzvestajiMail();
                    break;
                case "InfoAPIResultGETIZVESTAJIMAIL":
                    result = new InfoAPIResultGetIzvestajiMail();
                    break;
                default:
                    result = null;
                    break;
            }
            return result;
        }
    }
}
