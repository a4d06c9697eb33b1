using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;

namespace InfoAPILib
{
    class InfoAPIFormatterJSON : IInfoAPIFormatter
    {
        public string Serialize<T>(T pObject)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ssK"
            };
            return JsonConvert.SerializeObject(pObject, Newtonsoft.Json.Formatting.None, settings);
        }

        public void Deserialize(string pSerializedInput, object pObject)
        {
            if (pObject is IDynamicMetaObjectProvider)
            {
                object parsed = JObject.Parse(pSerializedInput);
                pObject = parsed;
            }
            else
            {
                JsonConvert.PopulateObject(pSerializedInput, pObject);
            }
        }
    }
}
