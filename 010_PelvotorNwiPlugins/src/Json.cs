/*
 * Converts objects to and from JSON text with Json.NET, using one shared settings object so both
 * directions map .NET property names to camelCase keys.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pelvotor.Nwi.Plugins
{
    public static class Json
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        public static string Serialise(object obj)
        {
            return JsonConvert.SerializeObject(obj, JsonSettings);
        }

        public static TObj Deserialise<TObj>(string json)
        {
            return JsonConvert.DeserializeObject<TObj>(json, JsonSettings);
        }
    }
}
