/*
 * Holds one graph node's ids, name, position, size, color and linked id, plus a display type that
 * is serialized by name through DisplayType while the enum field itself is skipped.
 */
using Newtonsoft.Json;

namespace FMComparison_Core {
	public class FMC_GraphTO {
		public string P_ID;
		public string UUID;
		/// <summary>
		/// Name alone goes through a custom converter when serialized; Json.NET writes the other
		/// fields by its defaults.
		/// </summary>
		[JsonConverter(typeof(EscapeQuoteConverter_JSON))]
		public string Name;
		public string FMPID;
		public int X;
		public int Y;
		public int Width;
		public int Height;
		public string Color;
		public string P_ID_Linked;
		[JsonIgnore]
		public FMC_GraphDisplayType DisplayTypeEnumerated;
		
		public string DisplayType { get{ return DisplayTypeEnumerated.ToString(); }}
		
		
		public FMC_GraphTO(string p_id, string uuid, string name, string fmpid, int x, int y, int width, int height, string color, string p_idLinked, FMC_GraphDisplayType displayType) {
			
			P_ID = p_id;
			UUID = uuid;
			Name = name;
			FMPID = fmpid;
			X = x;
			Y = y;
			Width = width;
			Height = height;
			Color = color;
			P_ID_Linked = p_idLinked;
			DisplayTypeEnumerated = displayType;
		}
	}
}
