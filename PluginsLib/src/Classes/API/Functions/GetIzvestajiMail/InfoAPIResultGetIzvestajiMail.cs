/*
 * Result of the getizvestajimail call; Deserialize overwrites matching fields from JSON, and
 * InfoAPI casts the response result to this type before reading the 'izvestaji' table.
 */
using InfoAPILib;
using Newtonsoft.Json;
using PluginsLib.Classes.API.DTO;
using System.Collections.Generic;

namespace PluginsLib.Classes.API.Functions.GetIzvestajiMail
{
    internal class InfoAPIResultGetIzvestajiMail : InfoAPIResult
    {
        public List<GetIzvestajiMailDTO> listaPrimaoca;
        public void Deserialize(string JSON)
        {
            JsonConvert.PopulateObject(JSON, this);
        }
    }
}
