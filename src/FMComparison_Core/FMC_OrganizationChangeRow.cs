/*
 * Holds one row of a side-by-side comparison between an original and a modified organization
 * listing: each side's text, indent, line number and element, plus the display kind and change
 * kind. Rows are written to JSON with Newtonsoft. The element references and the two enums are
 * excluded, and their data leaves only through read-only properties derived from them. Five
 * contract resolvers each keep a fixed whitelist of member names, so the same row gives a
 * different JSON shape depending on which resolver the serializer is handed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FMComparison_Core
{
	public class FMC_OrganizationChangeRow
	{
		public int RowNumber;
		/// <summary>
		/// The constructor never sets this, so it stays 0 unless assigned after construction.
		/// </summary>
		public int RowNumberMoved;

		/// <summary>
		/// Kept out of JSON, so the element's state reaches output only through the Orig/Mod flag
		/// properties below.
		/// </summary>
		[JsonIgnore]
		public FMC_OrganizationElementWithIndent OrigChangeElem;

		[JsonIgnore]
		public FMC_OrganizationElementWithIndent ModChangeElem;

		/// <summary>
		/// Both value strings are written through EscapeQuoteConverter_JSON rather than plain
		/// string serialization.
		/// </summary>
		[JsonConverter(typeof(EscapeQuoteConverter_JSON))]
		public string OrigValue;

		[JsonConverter(typeof(EscapeQuoteConverter_JSON))]
		public string ModValue;

		public int OrigIndent;
		public int ModIndent;

		public int OrigLineNumber;
		public int ModLineNumber;

		public string DetailUUID;

		[JsonIgnore]
		public OrganizationRowType DisplayTypeEnumerated;

		[JsonIgnore]
		public OrganizationChangeType ChangeTypeEnumerated;

		/// <summary>
		/// Returns false in every case, so any resolver that lists it always emits false.
		/// </summary>
		public bool OrigIsSelected
		{
			get
			{
				return false;
			}
		}

		public bool ModIsSelected
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The null-conditional chain makes the flag read false when the wrapper or its element is
		/// null, so a row with one empty side serializes without throwing; the other flag pairs
		/// below follow the same pattern.
		/// </summary>
		public bool OrigIsBrokenReference
		{
			get
			{
				return OrigChangeElem?.element?.IsBrokenReference ?? false;
			}
		}

		public bool ModIsBrokenReference
		{
			get
			{
				return ModChangeElem?.element?.IsBrokenReference ?? false;
			}
		}

		public bool OrigIsVisibleInMenu
		{
			get
			{
				return OrigChangeElem?.element?.IsVisibleInMenu ?? false;
			}
		}

		public bool ModIsVisibleInMenu
		{
			get
			{
				return ModChangeElem?.element?.IsVisibleInMenu ?? false;
			}
		}

		public bool OrigIsAvailableToSiri
		{
			get
			{
				return OrigChangeElem?.element?.IsAvailableToSiri ?? false;
			}
		}

		public bool ModIsAvailableToSiri
		{
			get
			{
				return ModChangeElem?.element?.IsAvailableToSiri ?? false;
			}
		}

		public bool OrigIsFullAccess
		{
			get
			{
				return OrigChangeElem?.element?.IsFullAccess ?? false;
			}
		}

		public bool ModIsFullAccess
		{
			get
			{
				return ModChangeElem?.element?.IsFullAccess ?? false;
			}
		}

		/// <summary>
		/// The enum field is ignored, so this string is how the display kind reaches JSON. It is
		/// the member name, or the number if the value is undefined.
		/// </summary>
		public string DisplayType
		{
			get
			{
				return DisplayTypeEnumerated.ToString();
			}
		}

		public string ChangeType
		{
			get
			{
				return ChangeTypeEnumerated.ToString();
			}
		}



		/// <summary>
		/// Only detailUUID is optional and defaults to null; RowNumberMoved keeps its default of 0.
		/// </summary>
		public FMC_OrganizationChangeRow(int rowNumber, FMC_OrganizationElementWithIndent origChangeElem, FMC_OrganizationElementWithIndent modChangeElem, OrganizationRowType elemType, string origValue, string modValue, OrganizationChangeType changeType, int origIndent, int modIndent, int origLine, int modLine, string detailUUID = null)
		{
			this.RowNumber = rowNumber;
			this.OrigChangeElem = origChangeElem;
			this.ModChangeElem = modChangeElem;
			this.DisplayTypeEnumerated = elemType;
			this.OrigValue = origValue;
			this.ModValue = modValue;
			this.ChangeTypeEnumerated = changeType;
			this.OrigIndent = origIndent;
			this.ModIndent = modIndent;
			this.OrigLineNumber = origLine;
			this.ModLineNumber = modLine;
			this.DetailUUID = detailUUID;
		}

		/// <summary>
		/// With display kind Field, "a" and "b" this gives "Field -&gt; a ----------- b"; a null
		/// value concatenates as empty text.
		/// </summary>
		public override string ToString()
		{
			return this.DisplayType + " -> " + this.OrigValue + " ----------- " + this.ModValue;
		}


	}

	/// <summary>
	/// Among these resolvers, only this one emits the Siri and full-access flags, alongside the
	/// menu-visibility pair.
	/// </summary>
	public class ScriptOrganizationContractResolver : DefaultContractResolver
	{
		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			var selectedProperties = new List<string>
			{
				"RowNumber",
				"RowNumberMoved",
				"OrigValue",
				"ModValue",
				"OrigIndent",
				"ModIndent",
				"OrigLineNumber",
				"ModLineNumber",
				"DisplayType",
				"ChangeType",
				"OrigIsSelected",
				"ModIsSelected",
				"OrigIsVisibleInMenu",
				"ModIsVisibleInMenu",
				"OrigIsAvailableToSiri",
				"ModIsAvailableToSiri",
				"OrigIsFullAccess",
				"ModIsFullAccess"
			};

			// The base builds every serializable member first, and the filter then drops any whose
			// PropertyName is not listed. DetailUUID and the broken-reference flags are therefore
			// omitted here even though nothing ignores them.
			var properties = base.CreateProperties(type, memberSerialization);
			return properties.Where(p => selectedProperties.Contains(p.PropertyName)).ToList();
		}
	}

	/// <summary>
	/// The same list as the script resolver without the Siri and full-access flags, so layout rows
	/// carry menu visibility only.
	/// </summary>
	public class LayoutOrganizationContractResolver : DefaultContractResolver
	{
		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			var selectedProperties = new List<string>
			{
				"RowNumber",
				"RowNumberMoved",
				"OrigValue",
				"ModValue",
				"OrigIndent",
				"ModIndent",
				"OrigLineNumber",
				"ModLineNumber",
				"DisplayType",
				"ChangeType",
				"OrigIsSelected",
				"ModIsSelected",
				"OrigIsVisibleInMenu",
				"ModIsVisibleInMenu"
			};

			var properties = base.CreateProperties(type, memberSerialization);
			return properties.Where(p => selectedProperties.Contains(p.PropertyName)).ToList();
		}
	}
	/// <summary>
	/// This list is identical to the CustomMenu resolver's; each keeps the broken-reference flags
	/// and no visibility flags.
	/// </summary>
	public class CustomMenuSetOrganizationContractResolver : DefaultContractResolver
	{
		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			var selectedProperties = new List<string>
			{
				"RowNumber",
				"RowNumberMoved",
				"OrigValue",
				"ModValue",
				"OrigIndent",
				"ModIndent",
				"OrigLineNumber",
				"ModLineNumber",
				"DisplayType",
				"ChangeType",
				"OrigIsSelected",
				"ModIsSelected",
				"OrigIsBrokenReference",
				"ModIsBrokenReference"
			};

			var properties = base.CreateProperties(type, memberSerialization);
			return properties.Where(p => selectedProperties.Contains(p.PropertyName)).ToList();
		}
	}

	public class CustomMenuOrganizationContractResolver : DefaultContractResolver
	{
		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			var selectedProperties = new List<string>
			{
				"RowNumber",
				"RowNumberMoved",
				"OrigValue",
				"ModValue",
				"OrigIndent",
				"ModIndent",
				"OrigLineNumber",
				"ModLineNumber",
				"DisplayType",
				"ChangeType",
				"OrigIsSelected",
				"ModIsSelected",
				"OrigIsBrokenReference",
				"ModIsBrokenReference"
			};

			var properties = base.CreateProperties(type, memberSerialization);
			return properties.Where(p => selectedProperties.Contains(p.PropertyName)).ToList();
		}
	}

	/// <summary>
	/// This is the only resolver that emits DetailUUID; apart from the constant selection flags, it
	/// carries no element flags.
	/// </summary>
	public class LayoutObjectOrganizationContractResolver : DefaultContractResolver
	{
		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			var selectedProperties = new List<string>
			{
				"RowNumber",
				"RowNumberMoved",
				"OrigValue",
				"ModValue",
				"OrigIndent",
				"ModIndent",
				"OrigLineNumber",
				"ModLineNumber",
				"DisplayType",
				"ChangeType",
				"OrigIsSelected",
				"ModIsSelected",
				"DetailUUID"
			};

			var properties = base.CreateProperties(type, memberSerialization);
			return properties.Where(p => selectedProperties.Contains(p.PropertyName)).ToList();
		}
	}
}
