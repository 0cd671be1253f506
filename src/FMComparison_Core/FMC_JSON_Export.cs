/*
 * Four Json.NET contract resolvers restrict serialization to whitelisted property names: two serve
 * list rows and two serve detail views, each with an _Export variant. Each override asks
 * DefaultContractResolver for the normal properties of whatever type is being serialized and keeps
 * only those whose JSON name appears in its list. The same list therefore governs the element, its
 * Changes rows and any nested script rows.
 */
namespace FMComparison_Core
{
    using Newtonsoft.Json.Serialization;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Minimal row payload of identifiers, change state, display names and the sort key, leaving
    /// out Changes, ScriptChanges and all XML snapshots.
    /// </summary>
    public class ElementListContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Matching is on JsonProperty.PropertyName, so renamed members must be listed by their
        /// JSON names, such as OldName_Display rather than Name_Display. A member missing from the
        /// list is silently dropped.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            List<string> selectedProperties = new List<string>
            {
                "P_ID",
                "ChangeType",
                "OldName_Display",
                "NewName_Display",
                "OldName_DisplayTrunc",
                "NewName_DisplayTrunc",
                "OldName_Prepend",
                "NewName_Prepend",
                "NameChangeType",
                "IsSelected",
                "IsPinned",
                "Category",
                "Resolution",
                "Name_Sort"
            };
            return base.CreateProperties(type, memberSerialization).Where(p => selectedProperties.Contains(p.PropertyName)).ToList();
        }
    }

    /// <summary>
    /// Export row payload: it adds parent names, the FMP_ID fields and ScriptChanges, and drops the
    /// truncated names, prepends, NameChangeType, Name_Sort, IsSelected and IsPinned.
    /// </summary>
    public class ElementListContractResolver_Export : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            // Entries such as LineNumber, OrigStyle and ModIndent match no member of
            // FMC_FileElement or FMC_ChangeElement; they admit members of nested objects
            // serialized under this resolver. Repeated entries have no effect, since only Contains
            // is checked.
            List<string> selectedProperties = new List<string>
            {
                "P_ID",
                "ChangeType",
                "OldName_Display",
                "NewName_Display",
                "Category",
                "Resolution",
                "OldName_Parent",
                "NewName_Parent",
                "FMP_ID",
                "FMP_ID_Parent",
                "NewFMP_ID",
                "NewFMP_ID_Parent",
                "ScriptChanges",
                "LineNumber",
                "ChangeType",
                "DisplayType",
                "OrigValue",
                "OrigStyle",
                "OrigIndent",
                "ModValue",
                "ModStyle",
                "ModIndent",
            };
            return base.CreateProperties(type, memberSerialization).Where(p => selectedProperties.Contains(p.PropertyName)).ToList();
        }
    }

    /// <summary>
    /// Detail payload that adds source files, CorrectionNote, all eight XML snapshots, Changes,
    /// ScriptChanges with their row fields, and Category_Display. It drops IsSelected, the
    /// truncated names and Name_Sort.
    /// </summary>
    public class ElementDetailContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            List<string> selectedProperties = new List<string>
            {
                "P_ID",
                "ChangeType",
                "OldName_Display",
                "NewName_Display",
                "OldName_Prepend",
                "NewName_Prepend",
                "NameChangeType",
                "IsPinned",
                "Category",
                "Resolution",
                "CorrectionNote",
                "OldSourceFile",
                "NewSourceFile",
                "OldEntireXML",
                "NewEntireXML",
                "OldEntireXML_Remapped",
                "NewEntireXML_Remapped",
                "Changes",
                "ScriptChanges",
                "Description",
                "DisplayType",
                "OrigValue",
                "ModValue",
                "RowType",
                "Category_Display",
                "LineNumber",
                "ChangeType",
                "DisplayType",
                "OrigValue",
                "OrigStyle",
                "OrigIndent",
                "ModValue",
                "ModStyle",
                "ModIndent",
                "DetailOldEntireXML",
                "DetailNewEntireXML",
                "DetailOldEntireXML_Remapped",
                "DetailNewEntireXML_Remapped"
            };
            return base.CreateProperties(type, memberSerialization).Where(p => selectedProperties.Contains(p.PropertyName)).ToList();
        }
    }

    /// <summary>
    /// Export detail payload: it keeps source files, Changes, ScriptChanges and row fields and adds
    /// parent names and FMP_ID fields, but omits XML snapshots, prepends, NameChangeType, IsPinned,
    /// CorrectionNote and Category_Display.
    /// </summary>
    public class ElementDetailContractResolver_Export : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
        {
            List<string> selectedProperties = new List<string>
            {
                "P_ID",
                "ChangeType",
                "OldName_Display",
                "NewName_Display",
                "Category",
                "Resolution",
                "OldSourceFile",
                "NewSourceFile",
                "Changes",
                "ScriptChanges",
                "Description",
                "DisplayType",
                "OrigValue",
                "ModValue",
                "RowType",
                "LineNumber",
                "ChangeType",
                "DisplayType",
                "OrigValue",
                "OrigStyle",
                "OrigIndent",
                "ModValue",
                "ModStyle",
                "ModIndent",
                "OldName_Parent",
                "NewName_Parent",
                "FMP_ID",
                "FMP_ID_Parent",
                "NewFMP_ID",
                "NewFMP_ID_Parent",
            };
            return base.CreateProperties(type, memberSerialization).Where(p => selectedProperties.Contains(p.PropertyName)).ToList();
        }
    }

}
