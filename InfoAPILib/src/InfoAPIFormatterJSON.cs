/*
 * JSON formatter built on Json.NET: Serialize writes compact JSON without null members, and
 * Deserialize fills an existing object in place rather than creating one.
 */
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
            // Dates are written as year-month-day, a literal T, hours:minutes:seconds and the zone
            // designator from K, without fractions of a second.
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
                // A dynamic contract cannot be populated, so the object's own members are filled as
                // for a plain object.
                JsonConvert.PopulateObject(pSerializedInput, pObject, new JsonSerializerSettings { ContractResolver = new ObjectContractResolver() });
            }
            else
            {
                JsonConvert.PopulateObject(pSerializedInput, pObject);
            }
        }

        class ObjectContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override Newtonsoft.Json.Serialization.JsonContract CreateContract(System.Type objectType)
            {
                // Only InfoAPIBase types get a plain object contract; all other types, including
                // nested ones, keep Json.NET's usual choice.
                return typeof(InfoAPIBase).IsAssignableFrom(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);
            }
        }
    }
}
