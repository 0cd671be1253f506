using System;
using System.Text;
using Newtonsoft.Json;

namespace FMComparison_Core
{
    /// <summary>
    /// Hands element XML to the page as base64 of its UTF-8 bytes, so markup and line breaks
    /// travel through the JSON untouched. Null stays null.
    /// </summary>
    public class CustomBase64Converter : JsonConverter<string>
    {
        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
        }

        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            string encoded = reader.Value as string;
            return encoded == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
        }
    }
}
