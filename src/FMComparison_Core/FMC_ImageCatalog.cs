/*
 * Holds an image catalog's raw XML text and its parsed node.
 */
using System.Xml;

namespace FMComparison_Core
{
    public class FMC_ImageCatalog
    {
        public string? rawXML;
        public XmlNode? parsedXML;
    }
}
