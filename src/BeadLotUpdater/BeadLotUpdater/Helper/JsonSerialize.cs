/*
 * Wraps Json.NET so that property names are camelCase both when writing and reading, which lets
 * ToJson output and FromJson input share one naming rule. ToJson can also write type names where a
 * value's runtime type differs from its declared type. FromJson returns default(T) for null, empty
 * or whitespace text instead of parsing it.
 */
using System;

namespace BeadLotUpdater.Helper
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;

    public static class JsonSerialize
    {
        public static string ToJson(object value, bool storeTypesInJson = false)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            if (storeTypesInJson)
            {
                settings.TypeNameHandling = TypeNameHandling.Auto;
            }

            return JsonConvert.SerializeObject(value, settings);
        }

        public static T FromJson<T>(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return default(T);
            }

            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            return JsonConvert.DeserializeObject<T>(value, settings);
        }
    }
}
