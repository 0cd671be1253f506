using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace FMComparison_Core
{
    /// <summary>
    /// Writes free text from the compared files as a JSON string whose quotes, apostrophes and
    /// angle brackets are escaped, so the text stays valid in the page's JSON and in its markup.
    /// The \u escapes that display names carry on purpose (zero-width non-joiners) are passed
    /// through as escapes rather than as literal text.
    /// </summary>
    public class EscapeQuoteConverter_JSON : JsonConverter<string>
    {
        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            string escaped = JsonConvert.ToString(value, '"', StringEscapeHandling.EscapeHtml);
            writer.WriteRawValue(Regex.Replace(escaped, @"\\\\(u[0-9A-Fa-f]{4})", @"\$1"));
        }

        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return reader.Value as string;
        }
    }
}
