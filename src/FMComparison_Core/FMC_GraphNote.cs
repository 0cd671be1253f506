/*
 * Carries one graph note's position, size, text and change state for JSON output through
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FMComparison_Core
{
    public class FMC_GraphNote
    {
        public string P_ID;
        /// <summary>
        /// Text is written through a custom converter rather than default string serialization.
        /// </summary>
        [JsonConverter(typeof(EscapeQuoteConverter_JSON))]
        public string Text;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public string CSS;
        public string P_ID_Linked;
        /// <summary>
        /// The enum is excluded from JSON; the read-only DisplayType property emits its name, such
        /// as "Move", in its place.
        /// </summary>
        [JsonIgnore]
        public FMC_GraphDisplayType DisplayTypeEnumerated;
        public string DisplayType
        {
            get { return DisplayTypeEnumerated.ToString(); }
        }

        public FMC_GraphNote(string p_id, string text, int x, int y, int width, int height, string css, string p_idLinked, FMC_GraphDisplayType displayType)
        {
            this.P_ID = p_id;
            this.Text = text;
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
            this.CSS = css;
            this.P_ID_Linked = p_idLinked;
            this.DisplayTypeEnumerated = displayType;
        }
    }
}
