/*
 * Result type for the INFO call; Deserialize copies matching JSON values onto this object.
 */
using InfoAPILib;
using Newtonsoft.Json;

namespace PluginsLib.Classes.API.Functions.InfoTest
{
    public class InfoAPIResultINFO : InfoAPIResult
    {
        public void Deserialize(string JSON)
        {
            JsonConvert.PopulateObject(JSON, this);
        }
    }
}
