/*
 * Holds value-list options as raw XML text and a parsed node.
 */
using System.Xml;

namespace FMComparison_Core
{
    public class FMC_OptionsForValueLists
    {
        public string? rawXML;
        public XmlNode? parsedXML;
    }
}
