/*
 * Restores content missing from exported XML records by copying it from separate catalog
 * documents. Image references lacking a sibling StreamList get the catalog's StreamList with the
 * same key, imported in place. A value list lacking its source-specific element gets that element
 * from the options document, matched by id, spliced after </Source> and reparsed, and a new
 * document or null is returned.
 */
using System;
using System.Threading.Tasks;
using System.Xml;

namespace FMComparison_Core
{
    public class FMC_RecordReconstitutor
    {
        public static void ReconstituteImageDataFromLibraryCatalog(XmlDocument currentXMLDoc, XmlNode? imageCatalog)
        {
            if (imageCatalog == null)
            {
                return;
            }
            // Every LibraryReference is checked, and one that already has a sibling StreamList is
            // skipped so its data is not added twice.
            currentXMLDoc.nodeArrayForPath("//LibraryReference").ForEach(imageRef =>
            {
                if (imageRef.nodeFirstForPath("../StreamList") == null)
                {
                    String key = imageRef.attributeStringForName("key");
                    XmlNode? imageData = imageCatalog.nodeFirstForPath("/LibraryCatalog/BinaryData/LibraryReference[@key='" + key + "']/../StreamList");
                    if (imageData != null)
                    {
                        // ImportNode is needed because the catalog node belongs to another
                        // XmlDocument, and the deep copy brings its whole subtree.
                        XmlNode newNode = currentXMLDoc.ImportNode(imageData, deep: true);
                        imageRef.ParentNode?.AppendChild(newNode);
                    }
                }
            });
        }
        public static async Task<XmlDocument?> ReconstituteValueListFromOptionsForValueLists(XmlDocument currentXMLDoc, XmlNode? optionsForValueLists)
        {
            String id = currentXMLDoc.stringForPath("/ValueList/@id");
            String source = currentXMLDoc.stringForPath("/ValueList/Source/@value");
            String node;
            // Maps the Source value to the element that holds the list's entries, e.g. Custom maps
            // to CustomValues.
            switch (source)
            {
                case "External":
                    node = "External";
                    break;
                case "Custom":
                    node = "CustomValues";
                    break;
                case "FromField":
                    node = "Field";
                    break;
                default:
                    node = "";
                    FMC_Log.WriteLine("Will crash due to value list source of '" + source + "'");
                    break;
            }
            if (currentXMLDoc.nodeFirstForPath("/ValueList/" + node) == null)
            {
                XmlNode? valueList = optionsForValueLists!.nodeFirstForPath("/OptionsForValueLists/ValueList/ValueListReference[@id='" + id + "']/../" + node);
                if (valueList != null)
                {
                    String addition = valueList.OuterXml;
                    String str = currentXMLDoc.OuterXml;
                    String sourceString = "</Source>";
                    // String.Replace inserts the addition after every </Source> in the text, then
                    // the whole text is parsed into a new document.
                    XmlDocument? list = await FMC_XMLManipulation.XMLParse(str.Replace(sourceString, sourceString + addition));
                    return list;
                }

            }
            // Null means nothing was added: the element was already present or the options held no
            // match.
            return null;
        }
    }
}
