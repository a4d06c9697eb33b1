/*
 * Request parameters for the report-mail call: a fixed app_option and database_format, plus Datum
 * set to the local time at construction.
 */
using InfoAPILib;
using System;

namespace GetIzvestajiMailPluginLib.API.Functions.GetIzvestajiMail
{
    class InfoAPIParamsGetIzvestajiMail : InfoAPIParams
    {
        public DateTime Datum = DateTime.Now;

        public InfoAPIParamsGetIzvestajiMail()
        {
            base.app_option = "getizvestajimail";
            base.database_format = "PLAIN_OBJ";
        }
    }
}
