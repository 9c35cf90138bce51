/*
 * Serializes any object to JSON text and reads it back as T, using Json.NET's default settings
 * with no converters added.
 */
using Newtonsoft.Json;

namespace Core
{
    public static class CustomJavaScriptSerializer
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
