/*
 * Builds the Records, Fields and Layouts access sections of a privilege-set comparison as flat,
 * ordered lists of FMC_ChangeElement rows. Each section starts with flag queries against the whole
 * privilege-set nodes, then compares the defaults for new objects, then pairs old and new
 * object-specific rules. Pairing runs in two passes: every old rule is matched through the
 * database record's ConnectedElement UUID, and each matched new rule is removed from a shared UUID
 * index. The second pass emits whatever new rules remain in that index as additions. The
 * table-specific comparison calls the field-specific one, so field rows are nested under each
 * table's rows.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using Newtonsoft.Json.Linq;

namespace FMComparison_Core
{
    public partial class FMC_RecordDeltaAnnotator
    {
        /// <summary>
        /// Returns the rows for the Records section in display order: a category row, the
        /// record-level flags, the defaults for new tables, each old table rule with its matched
        /// new rule, and finally new-only table rules.
        /// </summary>
        private List<FMC_ChangeElement> PrivilegeSetAccess_Records(String elemID, XmlNode oldXML, XmlNode newXML, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();
            // The category row comes first so that all record rows returned below are grouped
            // under it.
            newChangeElements.Add(CategoryWithTitle("Records Access"));
            List<FMC_ChangeElement> x = ChangeElementsForFileElement_Queries(elemID, privSetNodeOld, privSetNodeNew, "", new List<FMC_ChangePropertyQuery> {
                new FMC_ChangePropertyQuery("Create?", "/*/access/Records/@Create", FMC_ChangeDisplayType.Boolean, null),
                new FMC_ChangePropertyQuery("Edit?", "/*/access/Records/@Edit", FMC_ChangeDisplayType.Boolean, null),
                new FMC_ChangePropertyQuery("Delete?", "/*/access/Records/@Delete", FMC_ChangeDisplayType.Boolean, null),
                new FMC_ChangePropertyQuery("View State", "/*/access/Records/@viewState", FMC_ChangeDisplayType.Text, null),
                new FMC_ChangePropertyQuery("Custom?", "/*/access/Records/@Custom", FMC_ChangeDisplayType.Boolean, null),
            });
            newChangeElements.AddRange(x);

            //Custom Tables
            XmlNode oldCustomNodeParent = privSetNodeOld.nodeFirstForPath("/*/access/Records/Custom");
            // The Custom element holds the table-specific rules; when it is absent from both
            // versions, no custom rows are produced.
            XmlNode newCustomNodeParent = privSetNodeNew.nodeFirstForPath("/*/access/Records/Custom");
            // Custom rows are built when either side has a Custom element, not only when both
            // sides have one.
            if (oldCustomNodeParent != null || newCustomNodeParent != null)
            {
                // The Table entry with type "New" holds the rights applied to tables created
                // later; its attributes are compared directly instead of being matched by UUID.
                XmlNode oldCustomNode = oldCustomNodeParent.nodeFirstForPath("./ObjectList/Table[@type=\"New\"]");
                XmlNode newCustomNode = newCustomNodeParent.nodeFirstForPath("./ObjectList/Table[@type=\"New\"]");
                newChangeElements.Add(SubcategoryWithTitle("Applied to new Tables"));
                newChangeElements.AddRange(this.BuildFinalChangeElements("View", oldCustomNode.attributeStringForName("View"), newCustomNode.attributeStringForName("View"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
                newChangeElements.AddRange(this.BuildFinalChangeElements("Edit", oldCustomNode.attributeStringForName("Edit"), newCustomNode.attributeStringForName("Edit"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
                newChangeElements.AddRange(this.BuildFinalChangeElements("Create", oldCustomNode.attributeStringForName("Create"), newCustomNode.attributeStringForName("Create"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
                newChangeElements.AddRange(this.BuildFinalChangeElements("Delete", oldCustomNode.attributeStringForName("Delete"), newCustomNode.attributeStringForName("Delete"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
                newChangeElements.AddRange(this.BuildFinalChangeElements("Fields", oldCustomNode.attributeStringForName("Fields"), newCustomNode.attributeStringForName("Fields"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));


                // Entries with type "existing" are the per-table rules that must be paired across
                // versions by their base-table UUID.
                List<XmlNode> examinedCustomNodes = oldCustomNodeParent.nodeArrayForPath("./ObjectList/Table[@type=\"existing\"]");
                List<XmlNode> newCustomNodes = newCustomNodeParent.nodeArrayForPath("./ObjectList/Table[@type=\"existing\"]");

                string uuidQuery = "./BaseTableReference/@UUID";
                // The index is keyed by the new side's BaseTableReference UUID, and the match
                // calls below remove entries from it as they are paired.
                Dictionary<string, XmlNode> newCustomNodesIndex = BuildIndexOfAccessNodesAsync(newCustomNodes, uuidQuery);

                // This pass must run before the loop over the index, because it removes every
                // paired new entry; only unpaired new rules are left for the second pass.
                examinedCustomNodes.ForEach((oldNode) =>
                {
                    string uuid = oldNode.stringForPath(uuidQuery);
                    string title = oldNode.stringForPath("./BaseTableReference/@name");
                    // Blocking on Result keeps the rows in the same order as the old entries,
                    // because each table's rows are appended before the next lookup starts.
                    newChangeElements.AddRange(this.ChangeElementsForPrivilegeSetRecords_TableSpecific_BuildMatchAsync(elemID, oldNode, uuid, title, newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
                });

                // ToList copies the remaining values first; the match call removes the entry from
                // the dictionary, which would break an enumeration over the live Values
                // collection.
                newCustomNodesIndex.Values.ToList().ForEach((newNode) =>
                {
                    string uuid = newNode.stringForPath(uuidQuery);
                    // With no old node and an empty title, the match method uses this new UUID
                    // directly as the key, so the entry finds itself, is reported as new-only and
                    // is removed.
                    newChangeElements.AddRange(this.ChangeElementsForPrivilegeSetRecords_TableSpecific_BuildMatchAsync(elemID, null, uuid, "", newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
                });
            }

            return newChangeElements;
        }
        /// <summary>
        /// Pairs one old table rule with its new counterpart, builds the subcategory title from
        /// both names, emits the comparison rows and removes the consumed new entry from the shared
        /// index.
        /// </summary>
        async private Task<List<FMC_ChangeElement>> ChangeElementsForPrivilegeSetRecords_TableSpecific_BuildMatchAsync(String elemID, XmlNode oldNode, String oldUUID, String oldTitle, Dictionary<string, XmlNode> newCustomNodesIndex, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();
            // The stored old record links to its new counterpart through ConnectedElement; that
            // link is how a renamed table on the old side is found under its new UUID.
            FMC_FileElement matchedTableOld = await this.databaseStorage.GetRecordByOldNewUUID("OLD", oldUUID);
            // For a new-only entry the given UUID is already a new-side UUID, so it serves as the
            // key itself; otherwise the key comes from the connected element and is null when no
            // counterpart is recorded.
            string newMatchingTableUUID = (oldNode == null) ? oldUUID : matchedTableOld?.ConnectedElement?.FMP_UUID;
            string newMatchingTableName = "";
            XmlNode newCustomNode = null;
            // A null key or a missing index entry leaves newCustomNode null and the new name
            // empty, so the old rule is compared against an absent new rule.
            if (newMatchingTableUUID != null && newCustomNodesIndex.TryGetValue(newMatchingTableUUID, out newCustomNode))
            {
                newMatchingTableName = newCustomNode.stringForPath("./BaseTableReference/@name");
            }
            string separator = " / ";
            string niceName = "";
            // Builds the displayed name: one empty side gives the other name alone, equal names
            // appear once, and different names are joined. For example "Invoices" and "Invoice"
            // give "Invoices / Invoice", while "" and "Invoice" give "Invoice".
            if (oldTitle == "" || newMatchingTableName == "")
            {
                niceName = oldTitle + newMatchingTableName;
            }
            else if (oldTitle == newMatchingTableName)
            {
                niceName = oldTitle;
            }
            else
            {
                niceName = oldTitle + separator + newMatchingTableName;
            }
            // The prefix marks the subcategory as a table rule; niceName alone identifies which
            // table.
            string matchingTitle = "Table-Specific Record Privileges: " + niceName;
            newChangeElements.AddRange(this.ChangeElementsForPrivilegeSetRecords_TableSpecific_SingleMatch(elemID, oldNode, newCustomNode, matchingTitle, privSetNodeOld, privSetNodeNew));

            // Removing the paired entry is what keeps the later pass over remaining index values
            // from reporting the same new rule a second time.
            if (newCustomNode != null)
            {
                newCustomNodesIndex.Remove(newMatchingTableUUID);
            }
            return newChangeElements;
        }
        /// <summary>
        /// Emits the rows for one table rule: a subcategory, then View, Edit, Create, Delete and
        /// Fields groups, each under its own header row. Either node may be null when the rule
        /// exists on only one side.
        /// </summary>
        private List<FMC_ChangeElement> ChangeElementsForPrivilegeSetRecords_TableSpecific_SingleMatch(String elemID, XmlNode oldXML, XmlNode newXML, String Title, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            // The View header is placed in the initializer so that it sits directly under the
            // subcategory, ahead of the first View row.
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement> { this.SubcategoryWithTitle(Title), this.HeaderWithTitle("View") };
            newChangeElements.AddRange(this.BuildFinalChangeElements("View", oldXML.stringForPath("./View/@access"), newXML.stringForPath("./View/@access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            newChangeElements.AddRange(this.BuildFinalChangeElements("View Calculation Table Occurrence", oldXML.stringForPath("./View/Calculation/TableOccurrenceReference/@name"), newXML.stringForPath("./View/Calculation/TableOccurrenceReference/@name"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            // Calculation text uses the Calculation display type, while the table occurrence it is
            // evaluated in is compared as plain text.
            newChangeElements.AddRange(this.BuildFinalChangeElements("View Calculation", oldXML.stringForPath("./View/Calculation/Text"), newXML.stringForPath("./View/Calculation/Text"), FMC_ChangeDisplayType.Calculation, privSetNodeOld, privSetNodeNew));
            newChangeElements.Add(this.HeaderWithTitle("Edit"));
            newChangeElements.AddRange(this.BuildFinalChangeElements("Edit", oldXML.stringForPath("./Edit/@access"), newXML.stringForPath("./Edit/@access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            newChangeElements.AddRange(this.BuildFinalChangeElements("Edit Calculation Table Occurrence", oldXML.stringForPath("./Edit/Calculation/TableOccurrenceReference/@name"), newXML.stringForPath("./Edit/Calculation/TableOccurrenceReference/@name"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            newChangeElements.AddRange(this.BuildFinalChangeElements("Edit Calculation", oldXML.stringForPath("./Edit/Calculation/Text"), newXML.stringForPath("./Edit/Calculation/Text"), FMC_ChangeDisplayType.Calculation, privSetNodeOld, privSetNodeNew));
            newChangeElements.Add(this.HeaderWithTitle("Create"));
            // Create has only an access value here; unlike View, Edit and Delete, no calculation
            // rows are read for it.
            newChangeElements.AddRange(this.BuildFinalChangeElements("Create", oldXML.stringForPath("./Create/@access"), newXML.stringForPath("./Create/@access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            newChangeElements.Add(this.HeaderWithTitle("Delete"));
            newChangeElements.AddRange(this.BuildFinalChangeElements("Delete", oldXML.stringForPath("./Delete/@access"), newXML.stringForPath("./Delete/@access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            newChangeElements.AddRange(this.BuildFinalChangeElements("Delete Calculation Table Occurrence", oldXML.stringForPath("./Delete/Calculation/TableOccurrenceReference/@name"), newXML.stringForPath("./Delete/Calculation/TableOccurrenceReference/@name"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            newChangeElements.AddRange(this.BuildFinalChangeElements("Delete Calculation", oldXML.stringForPath("./Delete/Calculation/Text"), newXML.stringForPath("./Delete/Calculation/Text"), FMC_ChangeDisplayType.Calculation, privSetNodeOld, privSetNodeNew));
            newChangeElements.Add(this.HeaderWithTitle("Fields"));
            // The Fields access attribute is the starting value, but the checks below may replace
            // it with a summary.
            string oldFieldsString = oldXML.stringForPath("./Fields/@access");
            string newFieldsString = newXML.stringForPath("./Fields/@access");
            List<XmlNode> oldFieldNodes = oldXML.nodeArrayForPath("./Fields/Field[@type=\"existing\"]");
            List<XmlNode> newFieldNodes = newXML.nodeArrayForPath("./Fields/Field[@type=\"existing\"]");
            // When any field-specific rule exists, the row shows "Limited..." instead of the raw
            // attribute; for example an access of "all" with two existing Field entries displays
            // as "Limited...". The individual rules are listed by the call below.
            if (oldFieldNodes.Count > 0)
                oldFieldsString = "Limited...";
            if (newFieldNodes.Count > 0)
                newFieldsString = "Limited...";
            newChangeElements.AddRange(this.BuildFinalChangeElements("Fields", oldFieldsString, newFieldsString, FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            // Field rows are appended after the Fields header of this table, so they stay grouped
            // under the table subcategory.
            newChangeElements.AddRange(this.PrivilegeSetAccess_Fields(elemID, oldXML, newXML, privSetNodeOld, privSetNodeNew));

            return newChangeElements;
        }
        
        /// <summary>
        /// Receives the table-specific rule nodes, not the whole privilege sets, and compares the
        /// default for new fields, then each field rule paired across versions with the same
        /// two-pass scheme used for tables.
        /// </summary>
        private List<FMC_ChangeElement> PrivilegeSetAccess_Fields(String elemID, XmlNode oldXML, XmlNode newXML, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();
            // The Field entry with type "New" gives the access applied to fields added to this
            // table later.
            XmlNode oldCustomNode = oldXML.nodeFirstForPath("./Fields/Field[@type=\"New\"]");
            XmlNode newCustomNode = newXML.nodeFirstForPath("./Fields/Field[@type=\"New\"]");
            newChangeElements.Add(this.TitleRowWithTitle("Applied to new Fields"));
            newChangeElements.AddRange(this.BuildFinalChangeElements("Access", oldCustomNode.attributeStringForName("access"), newCustomNode.attributeStringForName("access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));

            // These title rows only label the output; they are added even when neither side has
            // any field-specific rule.
            newChangeElements.Add(this.TitleRowWithTitle("Field-Specific Access Rules"));

            List<XmlNode> examinedCustomNodes = oldXML.nodeArrayForPath("./Fields/Field[@type=\"existing\"]");
            List<XmlNode> newCustomNodes = newXML.nodeArrayForPath("./Fields/Field[@type=\"existing\"]");

            string uuidQuery = "./FieldReference/@UUID";
            // Keyed by the new side's FieldReference UUID; the match calls remove paired entries,
            // so the pass over remaining values below covers only new-only fields.
            Dictionary<string, XmlNode> newCustomNodesIndex = BuildIndexOfAccessNodesAsync(newCustomNodes, uuidQuery);
            examinedCustomNodes.ForEach((oldNode) =>
            {
                string uuid = oldNode.stringForPath(uuidQuery);
                string title = oldNode.stringForPath("./FieldReference/@name");
                newChangeElements.AddRange(this.ChangeElementsForPrivilegeSetRecords_FieldSpecific_BuildMatchAsync(elemID, oldNode, uuid, title, newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
            });

            // ToList snapshots the values, because each call removes its entry from the dictionary
            // while this loop runs.
            newCustomNodesIndex.Values.ToList().ForEach((newNode) =>
            {
                string uuid = newNode.stringForPath(uuidQuery);
                newChangeElements.AddRange(this.ChangeElementsForPrivilegeSetRecords_FieldSpecific_BuildMatchAsync(elemID, null, uuid, "", newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
            });

            // The closing note row is appended after all field rules, including new-only ones.
            newChangeElements.Add(this.TitleRowWithTitle("Any fields not named here are modifiable."));

            return newChangeElements;
        }
        /// <summary>
        /// Same pairing as the table version, but keyed on FieldReference and producing a bare
        /// field name as the title, without a prefix.
        /// </summary>
        async private Task<List<FMC_ChangeElement>> ChangeElementsForPrivilegeSetRecords_FieldSpecific_BuildMatchAsync(String elemID, XmlNode oldNode, String oldUUID, String oldTitle, Dictionary<string, XmlNode> newCustomNodesIndex, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();
            FMC_FileElement matchedTableOld = await this.databaseStorage.GetRecordByOldNewUUID("OLD", oldUUID);
            // A new-only field uses its own UUID as the key; an old field depends on the stored
            // record having a ConnectedElement.
            string newMatchingTableUUID = (oldNode == null) ? oldUUID : matchedTableOld?.ConnectedElement?.FMP_UUID;
            string newMatchingTableName = "";
            XmlNode newCustomNode = null;
            if (newMatchingTableUUID != null && newCustomNodesIndex.TryGetValue(newMatchingTableUUID, out newCustomNode))
            {
                newMatchingTableName = newCustomNode.stringForPath("./FieldReference/@name");
            }
            string separator = " / ";
            string niceName = "";
            if (oldTitle == "" || newMatchingTableName == "")
            {
                niceName = oldTitle + newMatchingTableName;
            }
            else if (oldTitle == newMatchingTableName)
            {
                niceName = oldTitle;
            }
            else
            {
                niceName = oldTitle + separator + newMatchingTableName;
            }
            // The title is only the combined field name, for example "Amount / Total", and becomes
            // the label of the single row emitted for this field.
            string matchingTitle = niceName ?? "";
            newChangeElements.AddRange(this.ChangeElementsForPrivilegeSetRecords_FieldSpecific_SingleMatch(elemID, oldNode, newCustomNode, matchingTitle, privSetNodeOld, privSetNodeNew));

            if (newCustomNode != null)
            {
                newCustomNodesIndex.Remove(newMatchingTableUUID);
            }
            return newChangeElements;
        }
        /// <summary>
        /// Emits one row per field rule, labelled with the combined field name and comparing the
        /// access attribute of each side.
        /// </summary>
        private List<FMC_ChangeElement> ChangeElementsForPrivilegeSetRecords_FieldSpecific_SingleMatch(String elemID, XmlNode oldXML, XmlNode newXML, String Title, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();

            newChangeElements.AddRange(this.BuildFinalChangeElements(Title, oldXML.attributeStringForName("access"), newXML.attributeStringForName("access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            return newChangeElements;
        }

        /// <summary>
        /// Returns the Layouts section in display order: a category row, layout-level flags, the
        /// defaults for new layouts, then layout-specific rules paired old to new, followed by
        /// new-only ones.
        /// </summary>
        private List<FMC_ChangeElement> PrivilegeSetAccess_Layouts(String elemID, XmlNode oldXML, XmlNode newXML, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();
            newChangeElements.Add(CategoryWithTitle("Layouts Access"));
            // Unlike the Records section, this list also queries the Create attribute on the
            // Custom element.
            List<FMC_ChangeElement> x = ChangeElementsForFileElement_Queries(elemID, privSetNodeOld, privSetNodeNew, "", new List<FMC_ChangePropertyQuery> {
                new FMC_ChangePropertyQuery("Create?", "/*/access/Layouts/@Create", FMC_ChangeDisplayType.Boolean, null),
                new FMC_ChangePropertyQuery("Edit?", "/*/access/Layouts/@Edit", FMC_ChangeDisplayType.Boolean, null),
                new FMC_ChangePropertyQuery("Delete?", "/*/access/Layouts/@Delete", FMC_ChangeDisplayType.Boolean, null),
                new FMC_ChangePropertyQuery("View State", "/*/access/Layouts/@viewState", FMC_ChangeDisplayType.Text, null),
                new FMC_ChangePropertyQuery("Custom?", "/*/access/Layouts/@Custom", FMC_ChangeDisplayType.Boolean, null),
                new FMC_ChangePropertyQuery("Custom Create?", "/*/access/Layouts/Custom/@Create", FMC_ChangeDisplayType.Boolean, null),
            });
            newChangeElements.AddRange(x);

            //Custom Layouts
            XmlNode oldCustomNodeParent = privSetNodeOld.nodeFirstForPath("/*/access/Layouts/Custom");
            // Layout-specific rules live under the Custom element; when it is absent from both
            // versions, only the flag rows are returned.
            XmlNode newCustomNodeParent = privSetNodeNew.nodeFirstForPath("/*/access/Layouts/Custom");
            if (oldCustomNodeParent != null || newCustomNodeParent != null)
            {
                // The Layout entry with type "New" carries the access and records rights given to
                // layouts added later.
                XmlNode oldCustomNode = oldCustomNodeParent.nodeFirstForPath("./ObjectList/Layout[@type=\"New\"]");
                XmlNode newCustomNode = newCustomNodeParent.nodeFirstForPath("./ObjectList/Layout[@type=\"New\"]");
                newChangeElements.Add(SubcategoryWithTitle("Applied to new Layouts"));
                newChangeElements.AddRange(this.BuildFinalChangeElements("Access", oldCustomNode.attributeStringForName("access"), newCustomNode.attributeStringForName("access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
                newChangeElements.AddRange(this.BuildFinalChangeElements("Records", oldCustomNode.attributeStringForName("records"), newCustomNode.attributeStringForName("records"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));

                // Entries with type "existing" are paired by LayoutReference UUID through the
                // index below.
                List<XmlNode> examinedCustomNodes = oldCustomNodeParent.nodeArrayForPath("./ObjectList/Layout[@type=\"existing\"]");
                List<XmlNode> newCustomNodes = newCustomNodeParent.nodeArrayForPath("./ObjectList/Layout[@type=\"existing\"]");

                string uuidQuery = "./LayoutReference/@UUID";
                Dictionary<string, XmlNode> newCustomNodesIndex = BuildIndexOfAccessNodesAsync(newCustomNodes, uuidQuery);

                examinedCustomNodes.ForEach((oldNode) =>
                {
                    string uuid = oldNode.stringForPath(uuidQuery);
                    string title = oldNode.stringForPath("./LayoutReference/@name");
                    newChangeElements.AddRange(this.ChangeElementsForPrivilegeSetRecords_LayoutSpecific_BuildMatchAsync(elemID, oldNode, uuid, title, newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
                });

                // ToList is needed because each call removes its entry from the index during this
                // loop; the earlier pass has already removed every paired entry.
                newCustomNodesIndex.Values.ToList().ForEach((newNode) =>
                {
                    string uuid = newNode.stringForPath(uuidQuery);
                    newChangeElements.AddRange(this.ChangeElementsForPrivilegeSetRecords_LayoutSpecific_BuildMatchAsync(elemID, null, uuid, "", newCustomNodesIndex, privSetNodeOld, privSetNodeNew).Result);
                });
            }
            return newChangeElements;
        }
        /// <summary>
        /// Pairs one layout rule as the table version does, but resolves database records for both
        /// sides and only emits rows when one of them is a layout or a layout separator.
        /// </summary>
        async private Task<List<FMC_ChangeElement>> ChangeElementsForPrivilegeSetRecords_LayoutSpecific_BuildMatchAsync(String elemID, XmlNode oldNode, String oldUUID, String oldTitle, Dictionary<string, XmlNode> newCustomNodesIndex, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement>();
            FMC_FileElement layoutFileElementOld = await this.databaseStorage.GetRecordByOldNewUUID("OLD", oldUUID);
            string newMatchingTableUUID = null;
            FMC_FileElement layoutFileElementNew = null;
            // A new-only entry has no old counterpart, so its record is fetched from the NEW side
            // by its own UUID; otherwise the new record is reached through the old record's
            // ConnectedElement.
            if (oldNode == null)
            {
                newMatchingTableUUID = oldUUID;
                layoutFileElementNew = await this.databaseStorage.GetRecordByOldNewUUID("NEW", oldUUID);
            }
            else
            {
                layoutFileElementNew = layoutFileElementOld?.ConnectedElement;
                newMatchingTableUUID = layoutFileElementOld?.ConnectedElement?.FMP_UUID;
            }

            string newMatchingTableName = "";
            XmlNode newCustomNode = null;
            // A null key or a missing index entry leaves newCustomNode null and the new name
            // empty.
            if (newMatchingTableUUID != null && newCustomNodesIndex.TryGetValue(newMatchingTableUUID, out newCustomNode))
            {
                newMatchingTableName = newCustomNode.stringForPath("./LayoutReference/@name");
            }
            // Rows are emitted only when the old or new database record has the category Layout or
            // LayoutSeparator; for any other category nothing is added, but the index entry below
            // is still removed.
            if (layoutFileElementOld?.Category == "Layout" || layoutFileElementOld?.Category == "LayoutSeparator" || layoutFileElementNew?.Category == "Layout" || layoutFileElementNew?.Category == "LayoutSeparator")
            {
				string separator = " / ";
				string niceName = "";
				// Names combine as for tables: "Main" and "Main" give "Main", "Main" and "Home"
				// give "Main / Home", and "" and "Home" give "Home".
				if (oldTitle == "" || newMatchingTableName == "")
				{
					niceName = oldTitle + newMatchingTableName;
				}
				else if (oldTitle == newMatchingTableName)
				{
					niceName = oldTitle;
				}
				else
				{
					niceName = oldTitle + separator + newMatchingTableName;
				}
				string matchingTitle = "Layout-Specific Privileges: " + niceName;
				newChangeElements.AddRange(this.ChangeElementsForPrivilegeSetRecords_LayoutSpecific_SingleMatch(elemID, oldNode, newCustomNode, matchingTitle, privSetNodeOld, privSetNodeNew));
            }

            // Removal happens outside the category check, so a skipped layout is also consumed and
            // the later pass over remaining values does not report it again.
            if (newCustomNode != null)
            {
                newCustomNodesIndex.Remove(newMatchingTableUUID);
            }
            return newChangeElements;
        }
        /// <summary>
        /// Emits a subcategory for one layout rule followed by its access and records rows, reading
        /// both attributes directly from the Layout entries.
        /// </summary>
        private List<FMC_ChangeElement> ChangeElementsForPrivilegeSetRecords_LayoutSpecific_SingleMatch(String elemID, XmlNode oldXML, XmlNode newXML, String Title, XmlNode privSetNodeOld, XmlNode privSetNodeNew)
        {
            List<FMC_ChangeElement> newChangeElements = new List<FMC_ChangeElement> { this.SubcategoryWithTitle(Title) };

            newChangeElements.AddRange(this.BuildFinalChangeElements("Access", oldXML.attributeStringForName("access"), newXML.attributeStringForName("access"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            // Records is the second right stored on each Layout entry, compared next to the
            // layout's own access value.
            newChangeElements.AddRange(this.BuildFinalChangeElements("Records", oldXML.attributeStringForName("records"), newXML.attributeStringForName("records"), FMC_ChangeDisplayType.Text, privSetNodeOld, privSetNodeNew));
            
            return newChangeElements;
        }
    }
}
