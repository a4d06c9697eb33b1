/*
 * Result of the INFO test call; Deserialize fills this existing object's matching fields from
 * JSON.
 */
using InfoAPILib;
using Newtonsoft.Json;

namespace GetIzvestajiMailPluginLib.API.Functions.InfoTest
{
    public class InfoAPIResultINFO : InfoAPIResult
    {
        public void Deserialize(string JSON)
        {
            JsonConvert.PopulateObject(JSON, this);
        }
    }
}
