/*
 * Holds one graph link as four string ids and a display type. Json.NET skips the enum field and
 * writes its name through the read-only DisplayType property instead.
 */
using Newtonsoft.Json;

namespace FMComparison_Core {
	public class FMC_GraphLink {
		public string P_ID;
		public string P_ID1;
		public string P_ID2;
		public string P_ID_Linked;

		[JsonIgnore]
		public FMC_GraphDisplayType DisplayTypeEnumerated;

		public string DisplayType { get{ return DisplayTypeEnumerated.ToString(); }}

		public FMC_GraphLink(string p_id, string p_id1, string p_id2, string p_idLinked, FMC_GraphDisplayType displayType) {
			P_ID = p_id;
			P_ID1 = p_id1;
			P_ID2 = p_id2;
			P_ID_Linked = p_idLinked;
			
			DisplayTypeEnumerated = displayType;
		}
	}
}
