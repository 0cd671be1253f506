/*
 * Stores a description, an XPath string, a display type (Text by default) and an optional
 * string-to-string filter that is null when not given; the constructor only assigns the fields.
 */
namespace FMComparison_Core
{
    using Newtonsoft.Json;
    using System;

    public class FMC_ChangePropertyQuery
    {
        public string description;
        public string xPath;
        public FMC_ChangeDisplayType displayTypeEnumerated;
        public Func<string, string> postProcessFilter;

        public FMC_ChangePropertyQuery (string desc, string xpath, FMC_ChangeDisplayType displayType = FMC_ChangeDisplayType.Text, Func<string, string> filter = null)
        {
            description = desc;
            xPath = xpath;
            displayTypeEnumerated = displayType;
            postProcessFilter = filter;
        }
    }
}
