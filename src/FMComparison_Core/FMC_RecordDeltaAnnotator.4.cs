/*
 * Builds lists of change elements that compare an old and a new XML definition for privilege-set
 * access to value lists and scripts, and for custom menu items, menu separators, custom menus and
 * custom menu sets. The privilege-set helpers first compare the section's access flags, then
 * compare the "new object" rule, and then pair per-object "existing" entries by UUID. Old entries
 * are paired first, and each pairing removes its new partner from a shared index, so whatever is
 * left afterwards is reported as new-only. The menu methods append their results straight to the
 * element's Changes list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace FMComparison_Core
{
    using XMLSideActionBlock = Func<XmlNode, XmlNode, XmlNode>;
    using CSXMLFilterActionBlock = Func<string, XmlNode, XmlNode, XmlNode, List<FMC_ChangeElement>>;
    using CSXMLFilterActionAlreadyPopulatedBlock = Func<FMC_FileElement, string, XmlNode, XmlNode, string>;
    using CSXMLFilterActionWithUUIDBlock = Func<FMC_FileElement, string, XmlNode, XmlNode, string, string>;
	
    public partial class FMC_RecordDeltaAnnotator
    {
        /// <summary>
        /// Returns the "Value Lists Access" category for one privilege set: the access flags, then
        /// the rule applied to new value lists, then one subcategory per existing value list that
        /// has custom access on either side.
        /// </summary>
        private List<FMC_ChangeElement> PrivilegeSetAccess_ValueLists(string elemID, XmlNode oldXML, XmlNode newXML, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();

            newChangeElements.Add(CategoryWithTitle("Value Lists Access"));
            // The queries run against the privilege set roots with absolute paths, so elemID and
            // the empty heading only label the results; oldXML and newXML are not read here.
            List<FMC_ChangeElement> baseAccessChangeElements = ChangeElementsForFileElement_Queries(elemID, privSetNodeOld, privSetNodeNew, "",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Create?", "/*/access/ValueLists/@Create", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Edit?", "/*/access/ValueLists/@Edit", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Delete?", "/*/access/ValueLists/@Delete", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("View State", "/*/access/ValueLists/@viewState", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Custom?", "/*/access/ValueLists/@Custom", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Custom Create?", "/*/access/ValueLists/Custom/@Create", FMC_ChangeDisplayType.Boolean),
                });
            newChangeElements.AddRange(baseAccessChangeElements);
            // A Custom element appears on a side only when that side defines per-object value-list
            // access, so the detailed comparison runs if either side has one.
            XmlNode privSetNodeCustomOld = privSetNodeOld.nodeFirstForPath("/*/access/ValueLists/Custom");
            XmlNode privSetNodeCustomNew = privSetNodeNew.nodeFirstForPath("/*/access/ValueLists/Custom");
            if (privSetNodeCustomOld != null || privSetNodeCustomNew != null)
            {
                // New
                XmlNode newOld = privSetNodeCustomOld.nodeFirstForPath("./ObjectList/ValueList[@type=\"New\"]");
                // The single ValueList of type "New" holds the access level applied to value lists
                // created later; only its access attribute is compared.
                XmlNode newNew = privSetNodeCustomNew.nodeFirstForPath("./ObjectList/ValueList[@type=\"New\"]");
                newChangeElements.Add(SubcategoryWithTitle("Applied to new Value Lists"));
                newChangeElements.AddRange(BuildFinalChangeElements("Access", newOld.attributeStringForName("access"), newNew.attributeStringForName("access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));

                // Existing
                List<XmlNode> modNodesOld = privSetNodeCustomOld.nodeArrayForPath("./ObjectList/ValueList[@type=\"existing\"]");
                List<XmlNode> modNodesNew = privSetNodeCustomNew.nodeArrayForPath("./ObjectList/ValueList[@type=\"existing\"]");
                string uuidQuery = "./ValueListReference/@UUID";
                // The new side's existing entries are indexed by their reference UUID, and the
                // index is shared with every BuildMatchAsync call below, which removes each new
                // node as soon as it has been paired.
                var newCustomNodesIndex = BuildIndexOfAccessNodesAsync(modNodesNew, uuidQuery);
                // Old entries are processed first; .Result blocks until each lookup finishes, so
                // the calls run one at a time and each sees the index after the previous removals.
                modNodesOld.ForEach(oldNode =>
                {
                    var matchingUUID = oldNode.stringForPath(uuidQuery);
                    var oldTitle = oldNode.stringForPath("./ValueListReference/@name");
                    newChangeElements.AddRange(ChangeElementsForPrivilegeSetRecords_ValueListSpecific_BuildMatchAsync(elemID, oldNode, matchingUUID, oldTitle, newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
                });
                // ToList takes a snapshot of the nodes still unpaired, so BuildMatchAsync can
                // remove entries from the dictionary while this loop walks a fixed list.
                newCustomNodesIndex.Values.ToList().ForEach(newNode =>
                {
                    var matchingUUID = newNode.stringForPath(uuidQuery);

                    // A null old node and an empty old title mark a new-only entry, and the new
                    // node's own UUID is passed in place of an old one so that it finds itself in
                    // the index.
                    newChangeElements.AddRange(ChangeElementsForPrivilegeSetRecords_ValueListSpecific_BuildMatchAsync(elemID, null, matchingUUID, "", newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
                });
            }

            return newChangeElements;
        }

        /// <summary>
        /// Pairs one existing value-list entry with its counterpart in the new index, builds a
        /// combined title and the Access comparison, and removes the counterpart from the index so
        /// the caller's second pass does not report it again.
        /// </summary>
        private async Task<List<FMC_ChangeElement>> ChangeElementsForPrivilegeSetRecords_ValueListSpecific_BuildMatchAsync(string elemID, XmlNode oldNode, string oldUUID, string oldTitle, Dictionary<string, XmlNode> newCustomNodesIndex, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();

            // Looks up the old-file record for the UUID; its connected element carries the UUID
            // the same value list has in the new file.
            var valueListFileElementOld = await databaseStorage.GetRecordByOldNewUUID("OLD", oldUUID);

            // With no old node, oldUUID already holds a new-side UUID. Otherwise the new UUID
            // comes from the connected record, and it is null when that record or its connection
            // is missing, which leaves the entry reported as old-only.
            string newMatchingTableUUID = oldNode == null ? oldUUID : valueListFileElementOld?.ConnectedElement?.FMP_UUID;
            // Finding the new equivalent (which may not exist)
            string newMatchingTableTitle = "";
            XmlNode newNode = null;
            if (newMatchingTableUUID != null && newCustomNodesIndex.TryGetValue(newMatchingTableUUID, out newNode))
            {
                newMatchingTableTitle = newNode.stringForPath("./ValueListReference/@name");
            }

            // Checking for existing
            string divider = " / ";
            string newTitle = "";
            // Example: old "Colors" with no new match gives "Colors"; "Colors" on both sides gives
            // "Colors"; old "Colors" and new "Colours" gives "Colors / Colours".
            if (oldTitle == "" || newMatchingTableTitle == "")
            {
                newTitle = oldTitle + newMatchingTableTitle;
            }
            else if (oldTitle == newMatchingTableTitle)
            {
                newTitle = oldTitle;
            }
            else
            {
                newTitle = oldTitle + divider + newMatchingTableTitle;
            }
            string comboTitle = "Value List-Specific Privileges: " + newTitle;
            newChangeElements.AddRange(ChangeElementsForPrivilegeSetRecords_ValueListSpecific_SingleMatch(elemID, oldNode, newNode, comboTitle, privSetNodeOld, privSetNodeNew));

            // Removal happens only after a real pairing, so a lookup that misses leaves the index
            // untouched.
            if (newNode != null)
            {
                newCustomNodesIndex.Remove(newMatchingTableUUID);
            }

            return newChangeElements;
        }

        /// <summary>
        /// Produces the subcategory heading and a Text comparison of the access attribute; either
        /// node is null when that side has no entry for this value list.
        /// </summary>
        private List<FMC_ChangeElement> ChangeElementsForPrivilegeSetRecords_ValueListSpecific_SingleMatch(string elemID, XmlNode oldXML, XmlNode newXML, string Title, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            // WARNING: Watch as you add to these unique record types since they DO overlap on some things and so you may put in an override of something that already exists
            // (this is really more of a warning for dependent items)
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement> {
                SubcategoryWithTitle(Title)
            };
            newChangeElements.AddRange(BuildFinalChangeElements("Access", oldXML.attributeStringForName("access"), newXML.attributeStringForName("access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));

            return newChangeElements;
        }

        /// <summary>
        /// Mirrors the value-list comparison for the Scripts section, using Script nodes and
        /// ScriptReference UUIDs and names, and pairing entries through the script-specific
        /// matcher.
        /// </summary>
        private List<FMC_ChangeElement> PrivilegeSetAccess_Scripts(string elemID, XmlNode oldXML, XmlNode newXML, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();

            newChangeElements.Add(CategoryWithTitle("Scripts Access"));
            List<FMC_ChangeElement> baseAccessChangeElements = ChangeElementsForFileElement_Queries(elemID, privSetNodeOld, privSetNodeNew, "",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Create?", "/*/access/Scripts/@Create", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Edit?", "/*/access/Scripts/@Edit", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Delete?", "/*/access/Scripts/@Delete", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("View State", "/*/access/Scripts/@viewState", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Custom?", "/*/access/Scripts/@Custom", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Custom Create?", "/*/access/Scripts/Custom/@Create", FMC_ChangeDisplayType.Boolean),
                });
            newChangeElements.AddRange(baseAccessChangeElements);
            XmlNode privSetNodeCustomOld = privSetNodeOld.nodeFirstForPath("/*/access/Scripts/Custom");
            XmlNode privSetNodeCustomNew = privSetNodeNew.nodeFirstForPath("/*/access/Scripts/Custom");
            if (privSetNodeCustomOld != null || privSetNodeCustomNew != null)
            {
                // New
                XmlNode newOld = privSetNodeCustomOld.nodeFirstForPath("./ObjectList/Script[@type=\"New\"]");
                XmlNode newNew = privSetNodeCustomNew.nodeFirstForPath("./ObjectList/Script[@type=\"New\"]");
                newChangeElements.Add(SubcategoryWithTitle("Applied to new Scripts"));
                newChangeElements.AddRange(BuildFinalChangeElements("Access", newOld.attributeStringForName("access"), newNew.attributeStringForName("access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));

                // Existing
                List<XmlNode> modNodesOld = privSetNodeCustomOld.nodeArrayForPath("./ObjectList/Script[@type=\"existing\"]");
                List<XmlNode> modNodesNew = privSetNodeCustomNew.nodeArrayForPath("./ObjectList/Script[@type=\"existing\"]");
                string uuidQuery = "./ScriptReference/@UUID";
                // The same shared-index pairing applies here: the first loop removes paired new
                // nodes, and the second loop reports the remainder as new-only.
                var newCustomNodesIndex = BuildIndexOfAccessNodesAsync(modNodesNew, uuidQuery);
                modNodesOld.ForEach(oldNode =>
                {
                    var matchingUUID = oldNode.stringForPath(uuidQuery);
                    var oldTitle = oldNode.stringForPath("./ScriptReference/@name");
                    newChangeElements.AddRange(ChangeElementsForPrivilegeSetRecords_ScriptSpecific_BuildMatchAsync(elemID, oldNode, matchingUUID, oldTitle, newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
                });
                newCustomNodesIndex.Values.ToList().ForEach(newNode =>
                {
                    var matchingUUID = newNode.stringForPath(uuidQuery);

                    newChangeElements.AddRange(ChangeElementsForPrivilegeSetRecords_ScriptSpecific_BuildMatchAsync(elemID, null, matchingUUID, "", newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
                });
            }

            return newChangeElements;
        }

        /// <summary>
        /// Pairs one existing script entry with its new counterpart. Unlike the value-list version,
        /// it also resolves the new-side record so it can check the record category before emitting
        /// anything.
        /// </summary>
        private async Task<List<FMC_ChangeElement>> ChangeElementsForPrivilegeSetRecords_ScriptSpecific_BuildMatchAsync(string elemID, XmlNode oldNode, string oldUUID, string oldTitle, Dictionary<string, XmlNode> newCustomNodesIndex, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();

            var scriptFileElementOld = await databaseStorage.GetRecordByOldNewUUID("OLD", oldUUID);

            FMC_FileElement scriptFileElementNew;
            string newMatchingTableUUID;
            // For a new-only entry, the UUID belongs to the new file, so the record is fetched
            // from the "NEW" side. For an old entry, the new record and its UUID come from the old
            // record's connected element.
            if (oldNode == null)
            {
                newMatchingTableUUID = oldUUID;
                scriptFileElementNew = await databaseStorage.GetRecordByOldNewUUID("NEW", oldUUID);
            }
            else
            {
                scriptFileElementNew = scriptFileElementOld?.ConnectedElement;
                newMatchingTableUUID = scriptFileElementOld?.ConnectedElement?.FMP_UUID;
            }

            // Finding the new equivalent (which may not exist)
            string newMatchingTableTitle = "";
            XmlNode newNode = null;
            if (newMatchingTableUUID != null && newCustomNodesIndex.TryGetValue(newMatchingTableUUID, out newNode))
            {
                newMatchingTableTitle = newNode.stringForPath("./ScriptReference/@name");
            }

            // Checking for existing
            if (scriptFileElementOld?.Category == "Script" || scriptFileElementOld?.Category == "ScriptSeparator" || scriptFileElementNew?.Category == "Script" || scriptFileElementNew?.Category == "ScriptSeparator")
            {
                string divider = " / ";
                string newTitle = "";
                // Uses the same title rule as the value-list matcher: one side empty gives the
                // other title, equal titles are shown once, and different titles are joined with "
                // / ".
                if (oldTitle == "" || newMatchingTableTitle == "")
                {
                    newTitle = oldTitle + newMatchingTableTitle;
                }
                else if (oldTitle == newMatchingTableTitle)
                {
                    newTitle = oldTitle;
                }
                else
                {
                    newTitle = oldTitle + divider + newMatchingTableTitle;
                }
                string comboTitle = "Script-Specific Privileges: " + newTitle;
                newChangeElements.AddRange(ChangeElementsForPrivilegeSetRecords_ScriptSpecific_SingleMatch(elemID, oldNode, newNode, comboTitle, privSetNodeOld, privSetNodeNew));
            }
            else
            {
                Console.WriteLine("Here");
            }

            // Removal sits outside the category check, so a paired new node is never reported a
            // second time even when this entry produced no output.
            if (newNode != null)
            {
                newCustomNodesIndex.Remove(newMatchingTableUUID);
            }

            return newChangeElements;
        }

        /// <summary>
        /// Same shape as the value-list single match: a subcategory heading followed by the access
        /// attribute compared as text; either node may be null.
        /// </summary>
        private List<FMC_ChangeElement> ChangeElementsForPrivilegeSetRecords_ScriptSpecific_SingleMatch(string elemID, XmlNode oldXML, XmlNode newXML, string Title, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            // WARNING: Watch as you add to these unique record types since they DO overlap on some things and so you may put in an override of something that already exists
            // (this is really more of a warning for dependent items)
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement> {
                SubcategoryWithTitle(Title)
            };
            newChangeElements.AddRange(BuildFinalChangeElements("Access", oldXML.attributeStringForName("access"), newXML.attributeStringForName("access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));

            return newChangeElements;
        }

        /// <summary>
        /// Returns null for a null list. Otherwise it maps each node's query result to the node.
        /// Because it assigns through the indexer, a duplicate UUID keeps the last node seen
        /// instead of throwing.
        /// </summary>
        private Dictionary<string, XmlNode> BuildIndexOfAccessNodesAsync(List<XmlNode> modNodes, string query)
        {
            if (modNodes == null)
            {
                return null;
            }
            Dictionary<string, XmlNode> returnDict = new Dictionary<string, XmlNode>();
            modNodes.ForEach(node =>
            {
                string uuid = node.stringForPath(query);
                returnDict[uuid] = node;
            });
            return returnDict;
        }

        /// <summary>
        /// Compares a custom menu item: identity and modification metadata, command and submenu
        /// flag, the keyboard shortcut, any script step, and the name-override and
        /// install-condition calculations, appending each group to element.Changes.
        /// </summary>
        public void ChangeElementsForFileElement_CustomMenuItem(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display,
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                    new FMC_ChangePropertyQuery("Menu Commmand", "/*/Command/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Is Submenu Item", "/*/@isSubMenuItem", FMC_ChangeDisplayType.Text),
                });
            element.Changes.AddRange(changeElements);

            // The shortcut's key and modifier attributes are first rendered as readable text, so
            // the comparison shows a key combination rather than raw numbers.
            string oldKeyAndModifier = KeyCommandStringFromKeyAndModifier(oldXML.stringForPath("/*/Shortcut/@key"), oldXML.stringForPath("/*/Shortcut/@modifier"));
            string newKeyAndModifier = KeyCommandStringFromKeyAndModifier(newXML.stringForPath("/*/Shortcut/@key"), newXML.stringForPath("/*/Shortcut/@modifier"));
            // An empty string on both sides means neither shortcut produced text, either because
            // none is defined or because the modifier did not parse, so no Keyboard Command row is
            // added.
            if (oldKeyAndModifier != "" || newKeyAndModifier != "")
            {
                var recordElements = new List<FMC_ChangeElement>();
                string title = "Keyboard Command";
                recordElements.AddRange(BuildFinalChangeElements(title, oldKeyAndModifier, newKeyAndModifier, FMC_ChangeDisplayType.Text, oldXML, newXML));
                element.Changes.AddRange(recordElements);
            }

            // Check if it has step items
            if (oldXML?.nodeFirstForPath("/*/Step") != null || newXML?.nodeFirstForPath("/*/Step") != null)
            {
                // The action
                if (oldXML?.nodeFirstForPath("/*/Step/Script") != null || newXML?.nodeFirstForPath("/*/Step/Script") != null)
                {
                    // A step that names a script directly is compared by script name; this group
                    // and the calculated-name group below share the "Perform Script" heading.
                    changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Perform Script",
                        new List<FMC_ChangePropertyQuery>()
                        {
                            new FMC_ChangePropertyQuery("Current Script Action", "/*/Step/CurrentScript/@value", FMC_ChangeDisplayType.Text),
                            new FMC_ChangePropertyQuery("Script Name", "/*/Step/Script/@name", FMC_ChangeDisplayType.Text),
                        });
                    element.Changes.AddRange(changeElements);
                }
                // The calculated action
                if (oldXML?.nodeFirstForPath("/*/Step/Calculated") != null || newXML?.nodeFirstForPath("/*/Step/Calculated") != null)
                {
                    // A step whose script name is calculated is compared through its calculation
                    // text instead of a fixed name.
                    changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Perform Script",
                        new List<FMC_ChangePropertyQuery>()
                        {
                            new FMC_ChangePropertyQuery("Current Script Action", "/*/Step/CurrentScript/@value", FMC_ChangeDisplayType.Text),
                            new FMC_ChangePropertyQuery("Script Name Calculation", "/*/Step/Calculated/Calculation", FMC_ChangeDisplayType.Calculation),
                        });
                    element.Changes.AddRange(changeElements);
                }
                // Shared params
                element.Changes.AddRange(ChangeElementsForSingleProperty(elemID, oldXML, newXML, "Script Parameter Calculation", "/*/Step/Calculation", FMC_ChangeDisplayType.Calculation));
            }
            // These two calculations are checked for every menu item, including ones without a
            // step.
            element.Changes.AddRange(ChangeElementsForSingleProperty(elemID, oldXML, newXML, "Menu Item Name Override Calculation", "/*/Name/Calculation", FMC_ChangeDisplayType.Calculation));
            element.Changes.AddRange(ChangeElementsForSingleProperty(elemID, oldXML, newXML, "Install Condition Calculation", "/*/Conditions/Install/Calculation", FMC_ChangeDisplayType.Calculation));
        }

        /// <summary>
        /// Menu separators carry only identity, modification metadata and an install condition, so
        /// a single query group covers them.
        /// </summary>
        public void ChangeElementsForFileElement_CustomMenuItemSeparator(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display,
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                    new FMC_ChangePropertyQuery("Install Condition Calculation", "/*/Conditions/Install/Calculation", FMC_ChangeDisplayType.Calculation),
                });
            element.Changes.AddRange(changeElements);
        }

        /// <summary>
        /// Turns a modifier bitmask and a numeric key code into symbols followed by words. Example:
        /// modifier "5" (4|1) and key "83" give "⇧⌘S / " followed by Ctrl, Shift and S joined with
        /// "+".
        /// </summary>
        private static string KeyCommandStringFromKeyAndModifier(string key, string modifier)
        {
            int modifierNum = 0;
            string keyCommand = "";
            // If the modifier is missing or not an integer, the result is "" even when a key is
            // present.
            if (int.TryParse(modifier, out modifierNum))
            {
                // In the symbol part, bit 2 adds ⌥, bit 1 adds ⇧ and bit 4 adds ⌘, always in that
                // order.
                if ((modifierNum & 2) > 0)
                {
                    keyCommand = keyCommand + "⌥";
                }
                if ((modifierNum & 1) > 0)
                {
                    keyCommand = keyCommand + "⇧";
                }
                if ((modifierNum & 4) > 0)
                {
                    keyCommand = keyCommand + "⌘";
                }

                int keyNum = 0;
                string charKey = "";
                // The key attribute is treated as a character code. If it does not parse, charKey
                // stays empty and is still appended to the word list.
                if (int.TryParse(key, out keyNum))
                {
                    charKey = ((char)keyNum).ToString();
                    keyCommand = keyCommand + charKey;
                }

                // The word part lists the same bits in a different order: 4 as Ctrl, 2 as Alt, 1
                // as Shift, then the key.
                List<string> combos = new List<string>();
                if ((modifierNum & 4) > 0)
                {
                    combos.Add("Ctrl");
                }
                if ((modifierNum & 2) > 0)
                {
                    combos.Add("Alt");
                }
                if ((modifierNum & 1) > 0)
                {
                    combos.Add("Shift");
                }
                combos.Add(charKey);

                string comboSummary = combos.joinWithSeparator("+");
                keyCommand = keyCommand + " / " + comboSummary;
            }

            return keyCommand;
        }

        /// <summary>
        /// Compares a custom menu's identity, comment and base menu, then its display options and
        /// install condition, and finally its item list as a single multi-line value.
        /// </summary>
        public void ChangeElementsForFileElement_CustomMenu(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display,
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                    new FMC_ChangePropertyQuery("Comment", "/*/Comment", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Based off Menu", "/*/Base/@name", FMC_ChangeDisplayType.Text),
                });
            element.Changes.AddRange(changeElements);

            changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Options",
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("Show in Browse Mode", "/*/Options/@browseMode", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Show in Find Mode", "/*/Options/@findMode", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Show in Preview Mode", "/*/Options/@previewMode", FMC_ChangeDisplayType.Boolean),
                    new FMC_ChangePropertyQuery("Name Override Calculation", "/*/Options/name/Calculation", FMC_ChangeDisplayType.Calculation),
                    new FMC_ChangePropertyQuery("Install Condition", "/*/Conditions/Install/Calculation", FMC_ChangeDisplayType.Calculation),
                });
            element.Changes.AddRange(changeElements);

            // Items are taken in document order, so a reordered menu shows up as a changed list
            // even when every item is the same.
            List<XmlNode> oldItems = oldXML.nodeArrayForPath("/*/MenuItemList/CustomMenuItem");
            List<XmlNode> newItems = newXML.nodeArrayForPath("/*/MenuItemList/CustomMenuItem");

            // Each line is Item2, followed by Item1 in parentheses unless Item1 is empty.
            List<string> oldSummary = oldItems.ConvertAll<string>((node) =>
            {
                var idAndName = FMC_XMLPrepper.GetIdAndNameForCustomMenuItemFromXMLNode(node);
                return idAndName.Item2 + (idAndName.Item1 == "" ? "" : " (" + idAndName.Item1 + ")");
            });
            List<string> newSummary = newItems.ConvertAll<string>((node) =>
            {
                var idAndName = FMC_XMLPrepper.GetIdAndNameForCustomMenuItemFromXMLNode(node);
                return idAndName.Item2 + (idAndName.Item1 == "" ? "" : " (" + idAndName.Item1 + ")");
            });

            // Lines are joined with "\r" so the whole item list is compared as one List-typed
            // value.
            string oldWrapped = string.Join("\r", oldSummary);
            string newWrapped = string.Join("\r", newSummary);
            element.Changes.AddRange(BuildFinalChangeElements("Custom Menu Items (w/ IDs)", oldWrapped, newWrapped, FMC_ChangeDisplayType.List, oldXML, newXML));
        }

        /// <summary>
        /// Compares a custom menu set's identity and comment, then the names of the menus it
        /// references, as one list.
        /// </summary>
        public void ChangeElementsForFileElement_CustomMenuSet(FMC_FileElement element, string elemID, XmlNode oldXML, XmlNode newXML)
        {
            List<FMC_ChangeElement> changeElements = ChangeElementsForFileElement_Queries(elemID, oldXML, newXML, "Changes to this " + element.Category_Display,
                new List<FMC_ChangePropertyQuery>()
                {
                    new FMC_ChangePropertyQuery("FileMaker Internal ID", "/*/@id", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Name", "/*/@name", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("UUID", "/*/UUID", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Count", "/*/UUID/@modifications", FMC_ChangeDisplayType.Number),
                    new FMC_ChangePropertyQuery("Modification User Name", "/*/UUID/@userName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Account Name", "/*/UUID/@accountName", FMC_ChangeDisplayType.Text),
                    new FMC_ChangePropertyQuery("Modification Timestamp", "/*/UUID/@timestamp", FMC_ChangeDisplayType.Timestamp),
                    new FMC_ChangePropertyQuery("Comment", "/*/@comment", FMC_ChangeDisplayType.Text),
                });
            element.Changes.AddRange(changeElements);

            List<XmlNode> oldMenus = oldXML.nodeArrayForPath("/*/CustomMenuList/CustomMenuReference");
            List<XmlNode> newMenus = newXML.nodeArrayForPath("/*/CustomMenuList/CustomMenuReference");
            List<string> oldSummary = oldMenus.ConvertAll<string>((node) =>
            {
                // An empty name becomes "<Missing Menu>". If the lookup returns null instead, the
                // equality test fails, null is returned, and ?? turns it into "".
                return (node.stringForPath("./@name") == "" ? "<Missing Menu>" : node.stringForPath("./@name")) ?? "";
            });
            List<string> newSummary = newMenus.ConvertAll<string>((node) =>
            {
                return (node.stringForPath("./@name") == "" ? "<Missing Menu>" : node.stringForPath("./@name")) ?? "";
            });

            // As with menu items, the names are joined with "\r" and compared as one ordered list
            // value.
            string oldWrapped = string.Join("\r", oldSummary);
            string newWrapped = string.Join("\r", newSummary);
            element.Changes.AddRange(BuildFinalChangeElements("Custom Menus (w/ IDs)", oldWrapped, newWrapped, FMC_ChangeDisplayType.List, oldXML, newXML));
        }
    }
}
