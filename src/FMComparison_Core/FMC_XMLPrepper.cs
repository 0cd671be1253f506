/*
 * Turns the XML fragment of one design element into a record for comparison. A forward-only reader
 * finds the first element with the requested name and takes its id and name, then pairs them with
 * a hash of the whole fragment and the fragment itself. PrepNodeWithNameAndIDAsync refines the
 * category from the folder, marker and separator attributes, fills in names for kinds without a
 * usable name attribute, and for scripts and layouts adds flags from a second, DOM-based parse.
 * The three typed Prep methods also add each node they build to a list the caller passes in. When
 * no matching element turns up, each method returns an error record that still carries the raw
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using static FMComparison_Core.FMC_Extensions;

namespace FMComparison_Core
{
    /* 
     * CLASS PURPOSE
     * ~ Creates proper Nodes as we iterate through our XML DataSource. 
     * ~ Gathers them into arrays and gives back to App
     */

    public class GeneralNode
    {
        public string key = "";
        public string id = "";
        public string name = "";
        public string hash = "";
        public string xml = "";

        /// <summary>
        /// Plain holder; the constructor copies its five arguments into the same-named fields.
        /// </summary>
        public GeneralNode(string key, string id, string name, string hash, string xml)
        {
            this.key = key;
            this.id = id;
            this.name = name;
            this.hash = hash;
            this.xml = xml;
        }
    }

    /// <summary>
    /// Record for one table field. toID and toName are not read from the XML: PrepTableFieldNode
    /// stores them as its caller passes them.
    /// </summary>
    public class TableFieldNode
    {
        public string key = "";
        public string id = "";
        public string name = "";
        public string hash = "";
        public string xml = "";
        public string toID = "";
        public string toName = "";

        /// <summary>
        /// The argument order differs from the field order: toID and toName come before hash and
        /// xml.
        /// </summary>
        public TableFieldNode(string key, string id, string name, string toID, string toName, string hash, string xml)
        {
            this.key = key;
            this.id = id;
            this.name = name;
            this.hash = hash;
            this.xml = xml;
            this.toID = toID;
            this.toName = toName;
        }
    }


    /// <summary>
    /// Record for one script step. scrID and scrName come from the caller of PrepScriptStepNode,
    /// not from the step's XML.
    /// </summary>
    public class ScriptStepNode
    {
        public string key = "";
        public string id = "";
        public string name = "";
        public string hash = "";
        public string xml = "";
        public string scrID = "";
        public string scrName = "";

        /// <summary>
        /// As with TableFieldNode, scrID and scrName come before hash and xml in the argument list.
        /// </summary>
        public ScriptStepNode(string key, string id, string name, string scrID, string scrName, string hash, string xml)
        {
            this.key = key;
            this.id = id;
            this.name = name;
            this.hash = hash;
            this.xml = xml;
            this.scrID = scrID;
            this.scrName = scrName;
        }
    }

    /// <summary>
    /// Record built by PrepAuthorizationNode: id, type and self come from attributes of the target
    /// element, and display comes from the CDATA text inside its Display child.
    /// </summary>
    public class AuthorizationNode
    {
        public string key = "";
        public string id = "";
        public string type = "";
        public string self = "";
        public string display = "";
        public string hash = "";
        public string xml = "";

        public AuthorizationNode(string key, string id, string type, string self, string display, string hash, string xml)
        {
            this.key = key;
            this.id = id;
            this.type = type;
            this.self = self;
            this.display = display;
            this.hash = hash;
            this.xml = xml;
        }
    }


    public class FMC_XMLPrepper
    {
        /// <summary>
        /// Copied into SourceFile on every FMC_FileElement this class builds. Set it before
        /// preparing nodes, or the records carry this placeholder.
        /// </summary>
        public string FMPFileName = "[UNDEFINED]";
        public FMC_XMLPrepper()
        {

        }

        /// <summary>
        /// Reads rawXML as a stream and returns as soon as it has built a record from the first
        /// element named targetNodeName, so later matches are ignored. A non-empty alternateKey
        /// replaces targetNodeName as the starting category. The hash covers the whole rawXML
        /// string rather than just the matched element, so any change anywhere in the fragment
        /// changes EntireHash.
        /// </summary>
        public async Task<FMC_FileElement> PrepNodeWithNameAndIDAsync(string oldNew, string rawXML, string targetNodeName, string alternateKey = "", int ordinal = 0)
        {
            using (Stream stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                // This category is refined by the attribute checks below before it goes into the
                // one record that is returned.
                string insertionKey = alternateKey == "" ? targetNodeName : alternateKey;

                XmlTextReader reader = new XmlTextReader(stream);
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // Node
                            if (reader.Name == targetNodeName)
                            {
                                string idAttr = reader.GetAttribute("id");
                                string name = reader.GetAttribute("name");
                                bool brokenReference = false;

                                // Only the values True and Marker change the category, and only
                                // for Script and Layout. For example, a Script with isFolder
                                // Marker becomes ScriptMarker, while any other value or key leaves
                                // the category as it is.
                                var isFolder = reader.GetAttribute("isFolder");
                                if (isFolder != null)
                                {
                                    if (isFolder == "True" && insertionKey == "Script")
                                    {
                                        insertionKey = "ScriptFolder";
                                    } else if (isFolder == "True" && insertionKey == "Layout")
                                    {
                                        insertionKey = "LayoutFolder";
                                    } else if (isFolder == "Marker" && insertionKey == "Script")
                                    {
                                        insertionKey = "ScriptMarker";
                                    }
                                    else if (isFolder == "Marker" && insertionKey == "Layout")
                                    {
                                        insertionKey = "LayoutMarker";
                                    }

                                }


                                // Checked after the folder test, so a key already changed to
                                // ScriptFolder or LayoutFolder no longer matches Script or Layout
                                // here and does not become a separator. A separator under
                                // CustomMenuItem becomes CustomMenuItemSeparator.
                                var isSeparator = reader.GetAttribute("isSeparatorItem");
                                if (isSeparator != null)
                                {
                                    if (isSeparator == "True" && insertionKey == "Script")
                                    {
                                        insertionKey = "ScriptSeparator";
                                    }
                                    else if (isSeparator == "True" && insertionKey == "Layout")
                                    {
                                        insertionKey = "LayoutSeparator";
                                    }
                                    else if (isSeparator == "True" && insertionKey == "CustomMenuItem")
                                    {
                                        insertionKey = "CustomMenuItemSeparator";
                                    }
                                }

                                // A layout object with an empty name attribute falls back to its
                                // type attribute. A layout part falls back only when name is
                                // missing altogether (null), so an empty part name is kept.
                                if (insertionKey == "LayoutObject" && name == "")
                                {
                                    name = reader.GetAttribute("type");
                                } else if (insertionKey == "LayoutPart" && name == null)
                                {
                                    name = reader.GetAttribute("type");
                                } else if (insertionKey == "TableOccurrenceNote" && name == "")
                                {
                                    // A table occurrence note takes its name from a second,
                                    // DOM-based parse of rawXML: the inner text of every
                                    // StyledText/Data node, joined with no separator.
                                    var parsedNode = await FMC_XMLManipulation.XMLParse(rawXML);
                                    var bitsNPieces = parsedNode.nodeArrayForPath("//StyledText/Data").ConvertAll<string>(node => node.InnerText);
                                    name = string.Join(string.Empty, bitsNPieces.ToArray());
                                }
                                else if (insertionKey == "CustomMenuItemSeparator")
                                {
                                    // Menu separators have no name of their own, so they are
                                    // listed under a single dash.
                                    name = "-";
                                }
                                else if (insertionKey == "CustomMenuItem")
                                {
                                    // The id from the menu-item helper replaces the element's id
                                    // attribute. When the helper finds no name, the item is named
                                    // <unknown> and marked as a broken reference. Items with a
                                    // custom name get an empty id, because the helper fills the id
                                    // only for Command and CustomMenuReference items.
                                    var parsedNode = await FMC_XMLManipulation.XMLParse(rawXML);
                                    var named = GetIdAndNameForCustomMenuItemFromXMLDoc(parsedNode);

                                    idAttr = named.Item1;
                                    var customMenuName = named.Item2;
                                    if (customMenuName == "")
                                    {
                                        name = "<unknown>";
                                        brokenReference = true;
                                    } else
                                    {
                                        name = customMenuName;
                                    }
                                    
                                } else if (insertionKey == "Theme")
                                {
                                    // Theme names come from the Display attribute of the root
                                    // Theme element rather than from a name attribute.
                                    var parsedNode = await FMC_XMLManipulation.XMLParse(rawXML);
                                    name = parsedNode.stringForPath("/Theme/@Display");
                                }

                                string hashedString = FMC_Toolbox.MyHash(rawXML);

                                FMC_FileElement returnVal = new FMC_FileElement
                                {
                                    Category = insertionKey,
                                    FMP_ID = idAttr,
                                    Name = name,
                                    EntireHash = hashedString,
                                    EntireXML = rawXML,
                                    OldNew = oldNew,
                                    Ordinal = ordinal,
                                    SourceFile = FMPFileName,
                                    IsBrokenReference = brokenReference
                                };

                                if (insertionKey != null)
                                {
                                    switch (insertionKey)
                                    {
                                        // Add Visibility in Handy Spot
                                        case "Script":
                                        // Folders and separators go through the same absolute
                                        // /Script/Options paths, so these flags only pick up
                                        // values when rawXML's root element is Script.
                                        // ToBooleanReverse turns the hidden flag into visibility.
                                        case "ScriptFolder":
                                        case "ScriptSeparator":
                                            {
                                                var newXMLDoc = await FMC_XMLManipulation.XMLParse(rawXML);
                                                returnVal.IsVisibleInMenu = newXMLDoc.stringForPath("/Script/Options/@hidden").TrueFalseStringToBoolean().ToBooleanReverse();
                                                returnVal.IsAvailableToSiri = newXMLDoc.stringForPath("/Script/Options/@SiriShortcutVisible").TrueFalseStringToBoolean();
                                                returnVal.IsFullAccess = newXMLDoc.stringForPath("/Script/Options/@runwithfullaccess").TrueFalseStringToBoolean();
                                            }
                                            break;
                                        case "Layout":
                                        case "LayoutFolder":
                                        case "LayoutSeparator":
                                            {
                                                // Layouts get only the visibility flag, read from
                                                // /Layout/Options/@hidden and turned into visibility
                                                // in the same way.
                                                var newXMLDoc = await FMC_XMLManipulation.XMLParse(rawXML);
                                                returnVal.IsVisibleInMenu = newXMLDoc.stringForPath("/Layout/Options/@hidden").TrueFalseStringToBoolean().ToBooleanReverse();
                                                
                                            }
                                            break;
                                        default:
                                            {
                                                break;
                                            }
                                    }
                                }

                                return returnVal;
                            }
                            // An element with another name is passed over, and reading goes on to
                            // the next node.
                            break;
                        default:
                            // Do nothing
                            break;
                    }
                }
            }

            // Reached when the stream ends without an element named targetNodeName. Category ERROR
            // marks the record, and IsBrokenReference and the script flags are not set here.
            return new FMC_FileElement
            {
                Category = "ERROR",
                FMP_ID = "",
                Name = "",
                EntireHash = "",
                EntireXML = rawXML,
                OldNew = oldNew,
                Ordinal = ordinal,
                SourceFile = FMPFileName
            };
        }

        /// <summary>
        /// Hands the root CustomMenuItem element to the node helper. If the lookup yields null, the
        /// helper returns two empty strings.
        /// </summary>
        internal static (string, string) GetIdAndNameForCustomMenuItemFromXMLDoc(XmlDocument itemDoc)
        {
            return GetIdAndNameForCustomMenuItemFromXMLNode(itemDoc.nodeFirstForPath("/CustomMenuItem"));
        }

        /// <summary>
        /// Returns (id, name) for one menu item, both empty for a null node. A separator gets a
        /// fixed dash line as its name. With Override name True, the name is the text of
        /// Name/Calculation and the id stays empty. With Override name False, the Command's name
        /// and id are used, or the CustomMenuReference's when the command name is empty. Any other
        /// Override value leaves the name empty. Worked case: the Leaf example below gives ("10",
        /// "Previous").
        /// </summary>
        internal static (string, string) GetIdAndNameForCustomMenuItemFromXMLNode(XmlNode itemNode)
        {
            
            // https://claris.com/blog/interpreting-custom-menu-xml/
            //----------------------------------------------
            // REGULAR
            // <CustomMenuItem id="1" isSubMenuItem="False" isSeparatorItem="False">
            //      <Override name="False"/> (<Command id="4" name="Manage Calculations…"/>)
            // </CustomMenuItem>
            //----------------------------------------------
            // SEPARATORS 
            // <CustomMenuItem id="0" isSubMenuItem="False" isSeparatorItem="True"/>
            //----------------------------------------------
            // SEPARATORS 
            // <CustomMenuItem id="2" isSubMenuItem="False" isSeparatorItem="False">
            //      <Override name="True"/>
            //      <Name>
            //          <Calculation><![CDATA["–––––––––––––––––––"]]></Calculation>
            //      </Name>
            // </CustomMenuItem>
            //----------------------------------------------
            // SUBMENU
            // <CustomMenuItem id="3" isSubMenuItem="True" isSeparatorItem="False">
            //      <Override name="True"/>
            //      <Name>
            //          <Calculation>
            //              <![CDATA["File → New Window"]]>
            //          </Calculation>
            //      </Name>
            //      <CustomMenuReference id="18" name="File → New Window" id1="7" name1="New"/>
            // </CustomMenuItem>
            //----------------------------------------------
            // Leaf
            // <CustomMenuItem id="10" isSubMenuItem="False" isSeparatorItem="False">
            //      <Override name="False"/>
            //      <Command id="10" name="Previous"/>
            // </CustomMenuItem>

            string foundName = "";
            string foundId = "";

            if (itemNode != null)
            {
                String isCustomName = itemNode.stringForPath("./Override/@name");
                String isSubMenu = itemNode.stringForPath("./@isSubMenuItem");
                String isSeparator = itemNode.stringForPath("./@isSeparatorItem");

                foundId = "";
                if (isSeparator == "True")
                {
                    foundName = "–––––––––––––––––––";
                }

                // Both branches require isSeparatorItem to be False, so a separator keeps the dash
                // name and an empty id.
                if (isCustomName == "True" && isSeparator == "False")
                {
                    foundName = itemNode.stringForPath("./Name/Calculation");
                    
                }
                else if (isCustomName == "False" && isSeparator == "False")
                {
                    string commandName = itemNode.stringForPath("./Command/@name");
                    string customMenuName = itemNode.stringForPath("./CustomMenuReference/@name");
                    // An empty command name switches to the CustomMenuReference, whose name and id
                    // then stand for the item.
                    if (commandName != "")
                    {
                        foundName = commandName;
                        foundId = itemNode.stringForPath("./Command/@id");
                    } else
                    {
                        foundName = customMenuName;
                        foundId = itemNode.stringForPath("./CustomMenuReference/@id");
                    }
                }
            }
            return (foundId, foundName);
        }


        /// <summary>
        /// Builds a node from the first element named targetNodeName that has an id attribute. The
        /// element name becomes the key, the whole fragment is hashed, and toID and toName are
        /// stored as given. The node is added to gatherer_TableFields before it is returned.
        /// </summary>
        public TableFieldNode PrepTableFieldNode(List<TableFieldNode> gatherer_TableFields, string rawXML, string targetNodeName, string toID, string toName)
        {
            using (Stream stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // Node
                            if (reader.Name == targetNodeName)
                            {
                                var id = reader.GetAttribute("id");
                                // A matching element without an id is skipped, and reading goes on
                                // to look for a later match.
                                if (id != null)
                                {
                                    var name = reader.GetAttribute("name");
                                    string hash = FMC_Toolbox.MyHash(rawXML);

                                    TableFieldNode node = new TableFieldNode(reader.Name, id, name, toID, toName, hash, rawXML);
                                    gatherer_TableFields.Add(node);
                                    return node;
                                }
                            }
                            break;
                        default:
                            // Do nothing
                            break;
                    }
                }
            }
            // The error node is returned without being added to the gatherer list, and its key is
            // Error.
            return new TableFieldNode("Error", "", "", "", "", "", rawXML);
        }


        /// <summary>
        /// Unlike the table-field version, this takes the first matching element even when it has
        /// no id, so id or name can be null. The node is added to gatherer_ScriptSteps before it is
        /// returned, and scrID and scrName are copied as given.
        /// </summary>
        public ScriptStepNode PrepScriptStepNode(List<ScriptStepNode> gatherer_ScriptSteps, string rawXML, string targetNodeName, string scrID, string scrName)
        {
            using (Stream stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // Node
                            if (reader.Name == targetNodeName)
                            {
                                var id = reader.GetAttribute("id");
                                var name = reader.GetAttribute("name");
                                string hash = FMC_Toolbox.MyHash(rawXML);

                                ScriptStepNode node = new ScriptStepNode(reader.Name, id, name, scrID, scrName, hash, rawXML);
                                gatherer_ScriptSteps.Add(node);
                                return node;
                            }
                            break;
                        default:
                            // Do nothing
                            break;
                    }
                }
            }
            // As with table fields, the error node is not added to the gatherer.
            return new ScriptStepNode("Error", "", "", "", "", "", rawXML);
        }

        /// <summary>
        /// Walks the fragment, taking id, type and self from the target element. It builds the node
        /// at the first CDATA section that follows a Display start tag. For the sample below with
        /// targetNodeName Constraint, id is 1 and display is the CDATA text.
        /// </summary>
        public AuthorizationNode PrepAuthorizationNode(List<AuthorizationNode> gatherer_Authorizations, string rawXML, string targetNodeName)
        {
            /*
             
             <Constraint kind="Menu" id="1">
                <Display>
                    <![CDATA[Custom Menu "None (All Menus) - Hidden menus only"]]>
                </Display>
            </Constraint>
            */

            using (Stream stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                string id = "";
                string type = "";
                string self = "";
                string hash = FMC_Toolbox.MyHash(rawXML);
                // Links a Display start tag to the CDATA section that follows it. Only CDATA
                // counts: a Display holding plain text never sets display, and the method ends on
                // the error node.
                bool onDisplay = false;

                string display = "";

                XmlTextReader reader = new XmlTextReader(stream);
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element: // Node
                            if (reader.Name == targetNodeName)
                            {
                                // If several elements named targetNodeName come before the
                                // Display, the attributes of the last one are used. An attribute
                                // the element lacks comes back as null.
                                id = reader.GetAttribute("id");
                                type = reader.GetAttribute("type");
                                self = reader.GetAttribute("self");
                            }
                            else if (reader.Name == "Display")
                            {
                                onDisplay = true;
                            }
                            break;
                        case XmlNodeType.CDATA:
                            if (onDisplay == true)
                            {
                                onDisplay = false;
                                display = reader.Value;

                                AuthorizationNode node = new AuthorizationNode(
                                    "Authorization", 
                                    id, 
                                    type,
                                    self,
                                    display, 
                                    hash, 
                                    rawXML);
                                // The node is added to gatherer_Authorizations and returned at
                                // once, so any later Display sections are ignored.
                                gatherer_Authorizations.Add(node);
                                return node;
                            }
                            break;
                        default:
                            // Do nothing
                            break;
                    }
                }
            }
            // Reached when no CDATA follows a Display; the error node is not added to the
            // gatherer, and its key is Error.
            return new AuthorizationNode("Error", "", "", "", "", "", rawXML);
        }

    }
}
