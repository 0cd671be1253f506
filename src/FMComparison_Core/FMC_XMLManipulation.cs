/*
 * Static helpers that format and parse XML and edit an XmlDocument by path: removing, clearing,
 * reading or renaming the nodes a path selects. Path lookups use the extension methods
 * nodeArrayForPath, elementArrayForPath and nodeFirstForPath imported from FMC_Extensions. Parse
 * and format errors are logged and turned into a return value, while the editing methods let
 * exceptions propagate. All methods but XMLParseSync return a Task, yet none of their bodies
 * awaits anything, so they run synchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using static FMComparison_Core.FMC_Extensions;

namespace FMComparison_Core
{
    // // https://www.codeproject.com/Questions/5256035/Formatting-xml-Format-xml-is-not-well-performed
    public class FMC_XMLManipulation
    {
        /// <summary>
        /// Re-serializes the XML through XDocument, whose ToString indents the output. Null or
        /// empty input gives null, and input that fails to parse is logged and returned unchanged.
        /// </summary>
        public static async Task<string> XMLReadWriteFormat(string rawXML)
        {
            if (rawXML == null || rawXML == "")
            {
                return null;
            }
            try
            {
                System.Xml.Linq.XDocument xDoc = System.Xml.Linq.XDocument.Parse(rawXML);
                string formattedXML = xDoc.ToString();
                return formattedXML;
            }
            catch (Exception ex)
            {
                FMC_Log.WriteLine(string.Format("XMLReadWriteFormat ERROR - {0} - {1}", ex.Message, ex.InnerException));
                return rawXML;
            }
        }


        /// <summary>
        /// Null or empty input gives null, and malformed XML is logged and also gives null, so
        /// callers must check the result before using it.
        /// </summary>
        public static async Task<XmlDocument> XMLParse(string rawXML)
        {
            if (rawXML == null || rawXML == "")
            {
                return null;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(rawXML);
                return xmlDoc;
            }
            catch (Exception ex)
            {
                FMC_Log.WriteLine(string.Format("XMLParse ERROR - {0} - {1}", ex.Message, ex.InnerException));
                return null;
            }
        }

        /// <summary>
        /// Behaves like XMLParse but returns the document directly, for callers that cannot await.
        /// </summary>
        public static XmlDocument XMLParseSync(string rawXML)
        {
            if (rawXML == null || rawXML == "")
            {
                return null;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(rawXML);
                return xmlDoc;
            }
            catch (Exception ex)
            {
                FMC_Log.WriteLine(string.Format("XMLParse ERROR - {0} - {1}", ex.Message, ex.InnerException));
                return null;
            }
        }

        /// <summary>
        /// Detaches each node the path selects from its own parent and then returns true.
        /// </summary>
        public static async Task<bool> RemoveNodesByPath(XmlDocument xmlDoc, string path)
        {
            var nodesByPathToRemove = xmlDoc.nodeArrayForPath(path);

            foreach (XmlNode xn in nodesByPathToRemove)
            {
                // EXCISE NODE : https://stackoverflow.com/a/957941/1658226

                xn.ParentNode.RemoveChild(xn);
            }
            return true;
        }

        public static async Task<bool> ClearNodesByPath(XmlDocument xmlDoc, string path)
        {
            var nodesByPathToClear = xmlDoc.nodeArrayForPath(path);

            foreach (XmlNode xn in nodesByPathToClear)
            {
                try
                {
                    // On an element, setting InnerText replaces all of its child content, child
                    // elements included, with nothing.
                    xn.InnerText = "";
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    // The exception is printed and rethrown, so the first failure ends the loop
                    // and leaves the nodes already handled cleared.
                    throw;
                }
            }
            return true;
        }

        public static async Task<bool> RemoveAttributeFromNodesByPath(XmlDocument xmlDoc, string elementPath, string attributeName)
        {
            List<XmlElement> elementsByPathToModify = xmlDoc.elementArrayForPath(elementPath);
            var count = elementsByPathToModify.Count;
            foreach (XmlElement xe in elementsByPathToModify)
            {
                // XmlElement.RemoveAttribute does nothing when the element has no such attribute.
                xe.RemoveAttribute(attributeName);
            }
            return true;
        }

        /// <summary>
        /// Builds a new element with the new name, deep-copies the children into it, moves the
        /// attributes over and puts it in the old node's place. It returns false only for a null
        /// node.
        /// </summary>
        public static async Task<bool> RenameXMLNode(XmlDocument doc, XmlNode oldRoot, string newName)
        {
            if (oldRoot == null)
            {
                return false;
            }

            // https://stackoverflow.com/a/2017170/1658226
            XmlNode newRoot = doc.CreateElement(newName);

            // Move children nodes
            foreach (XmlNode child in oldRoot.ChildNodes)
            {
                // Children are cloned rather than moved, because appending a child removes it from
                // oldRoot.ChildNodes while this loop is walking that list.
                newRoot.AppendChild(child.CloneNode(true));
            }

            // Move attributes
            var attrs = oldRoot.Attributes;
            // Prepend detaches each attribute from oldRoot, so attrs shrinks. Going from last to
            // first keeps the lower indexes valid, and prepending in reverse keeps the original
            // order.
            if (attrs != null)
                for (var i = attrs.Count - 1; i >= 0; i--)
                    newRoot.Attributes.Prepend(attrs[i]);

            // Replace node in doc tree
            var parent = oldRoot.ParentNode;
            if (parent != null)
            {
                // Inserting before removing keeps the new node at the old node's position among
                // its siblings. With no parent, the renamed copy is built but never attached, and
                // true is still returned.
                parent.InsertBefore(newRoot, oldRoot);
                parent.RemoveChild(oldRoot);
            }
            return true;
        }

        /// <summary>
        /// Renames each node in the list as RenameXMLNode does, but puts each new element after the
        /// node that placeAfterNode selects, looked up relative to the old node. Null entries are
        /// skipped.
        /// </summary>
        public static async Task<bool> RenameXMLNodeWithExplicitTargetLocation(XmlDocument doc, List<XmlNode> oldRoots, string newName, string placeAfterNode)
        {

            foreach (XmlNode oldRoot in oldRoots)
            {
                if (oldRoot != null)
                {
                    // https://stackoverflow.com/a/2017170/1658226
                    XmlNode newRoot = doc.CreateElement(newName);

                    // Move children nodes
                    foreach (XmlNode child in oldRoot.ChildNodes)
                    {
                        newRoot.AppendChild(child.CloneNode(true));
                    }

                    // Move attributes
                    var attrs = oldRoot.Attributes;
                    if (attrs != null)
                        for (var i = attrs.Count - 1; i >= 0; i--)
                            newRoot.Attributes.Prepend(attrs[i]);

                    // Replace node in doc tree
                    var parent = oldRoot.ParentNode;

                    if (parent != null)
                    {
                        // InsertAfter with a null reference node puts newRoot first among the
                        // parent's children. A reference node that is not a child of parent makes
                        // InsertAfter throw.
                        XmlNode tgtNode = FMC_Extensions.nodeFirstForPath(oldRoot, placeAfterNode);
                        parent.InsertAfter(newRoot, tgtNode);

                        // Removal comes after insertion, so the reference node is still in the
                        // tree when newRoot is placed, even when the path resolves to oldRoot
                        // itself.
                        parent.RemoveChild(oldRoot);
                    }
                }
            }

            
            return true;
        }


        /// <summary>
        /// Collects the InnerText of each selected node in the order nodeArrayForPath returns them.
        /// An empty selection gives an empty list.
        /// </summary>
        public static async Task<List<string>> ReadNodesByPath(XmlDocument xmlDoc, string path)
        {
            var nodesByPathToRead = xmlDoc.nodeArrayForPath(path);

            var returnStrings = new List<string>();
            foreach (XmlNode xn in nodesByPathToRead)
            {
                returnStrings.Add(xn.InnerText);
            }

            return returnStrings;
        }
    }
}
