/*
 * Converts model objects to and from JSON with one shared Newtonsoft settings object, so every
 * caller gets the same handling of enums, qualified names and nulls.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace evremex_csharp_model
{
    /// <summary>
    /// JSON form of the model: enums by name, qualified names as "{namespace}local", nulls left
    /// out.
    /// </summary>
    public class JSONMarshaller
    {
        /// <summary>
        /// Static and read-only so every call shares one configuration; null properties are left
        /// out when writing, and null JSON values leave defaults when reading.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new StringEnumConverter(), new QNameConverter() }
        };

        public static string marshall<T>(T value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        public static T unmarshall<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        private class QNameConverter : JsonConverter<XmlQualifiedName>
        {
            public override void WriteJson(JsonWriter writer, XmlQualifiedName value, JsonSerializer serializer)
            {
                writer.WriteValue(value.Namespace.Length > 0 ? "{" + value.Namespace + "}" + value.Name : value.Name);
            }

            public override XmlQualifiedName ReadJson(JsonReader reader, Type objectType, XmlQualifiedName existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                string text = (string)reader.Value;
                if (text == null)
                    return null;
                int end = text.IndexOf('}');
                return text.StartsWith("{") && end > 0 ? new XmlQualifiedName(text.Substring(end + 1), text.Substring(1, end - 1)) : new XmlQualifiedName(text);
            }
        }
    }
}
