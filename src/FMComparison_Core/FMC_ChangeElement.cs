/*
 * Holds one property-level difference: a description, the old and new values as strings, and enum
 * tags for row kind and display style. The three string properties are written through
 * EscapeQuoteConverter_JSON when serialized.
 */
namespace FMComparison_Core
{
    using Newtonsoft.Json;

    public class FMC_ChangeElement
    {
        public FMC_ChangeElement(string description, string origValue, string modValue, FMC_ChangeRowType rowType, FMC_ChangeDisplayType displayType = FMC_ChangeDisplayType.Text)
        {
            RowTypeEnumerated  = rowType;
            DisplayTypeEnumerated = displayType;
            Description = description;
            OrigValue = origValue;
            ModValue = modValue;
        }

        /// <summary>
        /// The enums are hidden from JSON. DisplayType and RowType expose their member names as
        /// strings instead, and since they have no setters, deserialization cannot set them.
        /// </summary>
        [JsonIgnore]
        public FMC_ChangeDisplayType        DisplayTypeEnumerated   {   get; set;   }
        public string                       DisplayType             {   get {  return DisplayTypeEnumerated.ToString(); }   }
        [JsonIgnore]
        public FMC_ChangeRowType            RowTypeEnumerated       {   get; set;   }
        public string                       RowType                 {   get { return RowTypeEnumerated.ToString(); } }

        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                       Description             {   get; set;   }
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                       OrigValue               {   get; set;   }
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string                       ModValue                {   get; set;   }

    }
}
