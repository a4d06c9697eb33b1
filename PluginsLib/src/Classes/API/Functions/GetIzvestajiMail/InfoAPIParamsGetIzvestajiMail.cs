/*
 * Request parameters for the getizvestajimail call, asking for a PLAIN_OBJ result; Datum holds the
 * moment the object was constructed.
 */
using InfoAPILib;
using System;

namespace PluginsLib.Classes.API.Functions.GetIzvestajiMail
{
    internal class InfoAPIParamsGetIzvestajiMail : InfoAPIParams
    {
        public DateTime Datum = DateTime.Now;
        public InfoAPIParamsGetIzvestajiMail()
        {
            this.app_option = "getizvestajimail";
            database_format = "PLAIN_OBJ";
        }
    }
}
