/*
 * Holds one row of a side-by-side script comparison: a line number, old and new text, indents, and
 * enum values for change type, row type and the styles of each side. Each enum field is excluded
 * from JSON and exposed instead through a get-only string property carrying its name. The two text
 * fields are serialized through EscapeQuoteConverter_JSON. ToString produces a single-line summary
 * of the row.
 */
using System;
using Newtonsoft.Json;

namespace FMComparison_Core
{
    public class FMC_ScriptChangeRow
    {
        public Int32 LineNumber;

        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string OrigValue;

        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string ModValue;


        /// <summary>
        /// Serialized in place of ChangeTypeEnumerated as the enum member's name, for example "Add"
        /// rather than its numeric value.
        /// </summary>
        public string ChangeType
        {
            get { return ChangeTypeEnumerated.ToString(); }
        }
        [JsonIgnore]
        public ScriptChangeType ChangeTypeEnumerated;

        public string DisplayType
        {
            get { return RowTypeEnumerated.ToString(); }
        }
        [JsonIgnore]
        public ScriptRowType RowTypeEnumerated;

        public string OrigStyle
        {
            get { return OrigStyleEnumerated.ToString(); }
        }
        [JsonIgnore]
        public ScriptStyle OrigStyleEnumerated;
        public string ModStyle
        {
            get { return ModStyleEnumerated.ToString(); }
        }
        [JsonIgnore]
        public ScriptStyle ModStyleEnumerated;
        public Int32 OrigIndent;
        public Int32 ModIndent;

        /// <summary>
        /// The origDisplayType and modDisplayType arguments set the two style fields, while rowType
        /// sets RowTypeEnumerated.
        /// </summary>
        public FMC_ScriptChangeRow(Int32 lineNumber, string origValue, string modValue, ScriptChangeType changeType, ScriptStyle origDisplayType, ScriptStyle modDisplayType, ScriptRowType rowType, Int32 origIndent, Int32 modIndent)
        {
            LineNumber = lineNumber;
            OrigValue = origValue;
            ModValue = modValue;
            ChangeTypeEnumerated = changeType;
            RowTypeEnumerated = rowType;
            OrigStyleEnumerated = origDisplayType;
            ModStyleEnumerated = modDisplayType;
            OrigIndent = origIndent;
            ModIndent = modIndent;
        }

        public override string ToString()
        {
            return string.Format("{0} -> {1} ----------- {2}                 ({3}-{4}) {5}", LineNumber, OrigValue, ModValue, OrigStyleEnumerated, ModStyleEnumerated, ChangeTypeEnumerated);
        }
    }
}
