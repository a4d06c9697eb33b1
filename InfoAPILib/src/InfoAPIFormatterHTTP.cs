/*
 * Formatter whose Serialize returns the object's ToString text and whose Deserialize leaves the
 * object unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;

namespace InfoAPILib
{
    class InfoAPIFormatterHTTP : IInfoAPIFormatter
    {
        public Formatting Formatting = Formatting.None;

        public string Serialize<T>(T pObject)
        {
            return pObject.ToString();
        }

        public void Deserialize(string pSerializedInput, object pObject)
        {
        }
    }
}
