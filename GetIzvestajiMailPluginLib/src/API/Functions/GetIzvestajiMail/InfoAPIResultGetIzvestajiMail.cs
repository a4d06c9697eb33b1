/*
 * Result of the report-mail call. Deserialize uses Json.NET to fill listaPrimaoca and any other
 * matching fields of this existing object from the JSON text.
 */
using GetIzvestajiMailPluginLib.API.DTO;
using InfoAPILib;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GetIzvestajiMailPluginLib.API.Functions.GetIzvestajiMail
{
    class InfoAPIResultGetIzvestajiMail : InfoAPIResult
    {
        public List<GetIzvestajiMailDTO> listaPrimaoca;
        public void Deserialize(string JSON)
        {
            JsonConvert.PopulateObject(JSON, this);
        }
    }
}
