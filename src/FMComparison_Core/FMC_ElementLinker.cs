using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace FMComparison_Core
{
    // # FMC_ElementLinker
    // This class handles the various stages of matching elements between Old and New,
    // including the establishment of links, migation of information between records,
    // and managing deleted and created elements.
    public class FMC_ElementLinker
    {

        // ### Properties   
        FMC_DatabaseStorage databaseStorage;
        FMC_AdvancedConfigurationSettings advancedConfigurationSettings;

        // A set recording which link types should be attempted by the Linker,
        // pulled from the advanced configuration JSON.
        private HashSet<LinkTypes> kLINK_TYPES = new HashSet<LinkTypes>();

        // A set recording which categories of objects are set to be returned as visible
        // to the rest of the program and display, based on the advanced configuration
        // JSON.
        private HashSet<string> kVISIBLE_CATEGORIES = new HashSet<string>();

        // ### Initialization and Preparation

        public FMC_ElementLinker(FMC_DatabaseStorage ds, FMC_AdvancedConfigurationSettings settings)
        {
            FMC_Log.WriteLine($"-- Linker - StoreConnectionToDatabase");
            databaseStorage = ds;

            FMC_Log.WriteLine($"-- Linker - StoreAdvancedSettings");
            advancedConfigurationSettings = settings;

            FMC_Log.WriteLine($"-- Linker - SetLinkTypesFromSettings");
            // Both sets are rebuilt from the settings here. They must be filled before any
            // associate call, because every pass reads them.
            SetLinkTypesFromAdvancedConfiguration(advancedConfigurationSettings);

            FMC_Log.WriteLine($"-- Linker - SetVisibleCategoriesUsingPreset");
            SetVisibleCategoriesUsingPreset(advancedConfigurationSettings);

            FMC_Log.WriteLine($"-- Linker - Setup Complete");

            return;
        }

        // This function pulls the link types that should be attempted from the
        // advanced configuration JSON, and sets them on the linker.
        public void SetLinkTypesFromAdvancedConfiguration(FMC_AdvancedConfigurationSettings advancedSettings)
        {
            //Get the link type JToken
            JToken categoriesJSON = advancedSettings.Payload["linking"];

            // Create a new link types set overwrite
            kLINK_TYPES = new HashSet<LinkTypes>();

            // When the settings have no "linking" section, every link type is enabled.
            if (categoriesJSON == null)
            {
                FMC_Log.WriteLine("ERROR - SetLinkTypesUsingJSON received NULL json.");
                kLINK_TYPES.Add(LinkTypes.Exact);
                kLINK_TYPES.Add(LinkTypes.Name_ID_UUID);
                kLINK_TYPES.Add(LinkTypes.Name_ID);
                kLINK_TYPES.Add(LinkTypes.Name_UUID);
                kLINK_TYPES.Add(LinkTypes.Name);
                kLINK_TYPES.Add(LinkTypes.ID_UUID);
                kLINK_TYPES.Add(LinkTypes.ID);
                kLINK_TYPES.Add(LinkTypes.UUID);
                return;
            }

            // Cycle through the dictionary and add all values that are marked
            // as true. Log anything unanticipated.
            foreach (var categoryBoolean in ((JObject)categoriesJSON).Properties().ToList())
            {
                string categoryKey = categoryBoolean.Name.ToString();

                // Skip false categories
                if (categoryBoolean.Value.ToObject<bool>() == false) continue;

                switch (categoryKey)
                {
                    case "exact":
                        kLINK_TYPES.Add(LinkTypes.Exact);
                        break;
                    case "name_id_uuid":
                        kLINK_TYPES.Add(LinkTypes.Name_ID_UUID);
                        break;
                    case "name_id":
                        kLINK_TYPES.Add(LinkTypes.Name_ID);
                        break;
                    case "name_uuid":
                        kLINK_TYPES.Add(LinkTypes.Name_UUID);
                        break;
                    case "name":
                        kLINK_TYPES.Add(LinkTypes.Name);
                        break;
                    case "id_uuid":
                        kLINK_TYPES.Add(LinkTypes.ID_UUID);
                        break;
                    case "id":
                        kLINK_TYPES.Add(LinkTypes.ID);
                        break;
                    case "uuid":
                        kLINK_TYPES.Add(LinkTypes.UUID);
                        break;
                    default:
                        // Unknown keys are only logged. They enable nothing and do not stop the
                        // remaining keys from being read.
                        FMC_Log.WriteLine($"SetLinkTypesUsingJSON - Unanticipated key -> {categoryKey}");
                        break;
                }
            }

        }

        // Depending on the advanced configuration presets, certain categories on rows
        // in the output table will be marked as IGNORED. These are excluded from various
        // comparison steps, as well as display. This function reads the JSON and sets
        // these values
        private void SetVisibleCategoriesUsingPreset(FMC_AdvancedConfigurationSettings advancedSettings)
        {
            //Get the categories JToken
            JToken categoriesJSON = advancedSettings.Payload["categories"];

            // When the settings have no "categories" section, a fixed list of categories is made
            // visible.
            if (categoriesJSON == null)
            {
                FMC_Log.WriteLine("ERROR - SetVisibleCategoriesUsingPreset received NULL json.");
                // Set the set to all categories the program handles if its not read from the JSON
                kVISIBLE_CATEGORIES = new HashSet<string> {
                    "BaseTable", "TableField", "TableOccurrence", "TableOccurrenceNote",
                    "Relationship", "Script", "ScriptFolder", "ScriptSeparator", "ScriptMarker",
                    "ScriptReference", "Layout", "LayoutFolder", "LayoutSeparator", "LayoutMarker",
                    "LayoutPart", "LayoutObject", "Theme", "CustomFunction", "CustomFunctionCalc",
                    "ValueList", "PrivilegeSet", "ExtendedPrivilege", "Account", "CustomMenu",
                    "CustomMenuItem", "CustomMenuItemSeparator", "CustomMenuSet", "CustomMenuReference", "BaseDirectory",
                    "Authorization", "ExternalDataSource"
                };
                return;
            }

            // Create a new categories set overwrite
            kVISIBLE_CATEGORIES = new HashSet<string>();

            // Cycle through the dictionary and add all values that are marked
            // as true. Log anything unanticipated.
            foreach (var categoryBoolean in ((JObject)categoriesJSON).Properties().ToList())
            {
                string categoryKey = categoryBoolean.Name.ToString();

                // Skip false categories
                if (categoryBoolean.Value.ToObject<bool>() == false) continue;

                switch (categoryKey)
                {
                    // Each settings key turns on a whole group of element categories. For example,
                    // one key makes both base tables and their fields visible.
                    case "catTablesFieldsHead":
                        kVISIBLE_CATEGORIES.Add("BaseTable");
                        kVISIBLE_CATEGORIES.Add("TableField");
                        break;
                    case "catRelationshipGraphHead":
                        kVISIBLE_CATEGORIES.Add("TableOccurrence");
                        kVISIBLE_CATEGORIES.Add("TableOccurrenceNote");
                        kVISIBLE_CATEGORIES.Add("Relationship");
                        break;
                    case "catScriptsHead":
                        kVISIBLE_CATEGORIES.Add("Script");
                        kVISIBLE_CATEGORIES.Add("ScriptFolder");
                        kVISIBLE_CATEGORIES.Add("ScriptSeparator");
                        kVISIBLE_CATEGORIES.Add("ScriptMarker");
                        kVISIBLE_CATEGORIES.Add("ScriptReference");
                        break;
                    case "catLayoutsHead":
                        kVISIBLE_CATEGORIES.Add("Layout");
                        kVISIBLE_CATEGORIES.Add("LayoutFolder");
                        kVISIBLE_CATEGORIES.Add("LayoutSeparator");
                        kVISIBLE_CATEGORIES.Add("LayoutMarker");
                        kVISIBLE_CATEGORIES.Add("LayoutPart");
                        kVISIBLE_CATEGORIES.Add("LayoutObject");
                        kVISIBLE_CATEGORIES.Add("Theme");
                        break;
                    case "catCustomFunctionsHead":
                        kVISIBLE_CATEGORIES.Add("CustomFunction");
                        kVISIBLE_CATEGORIES.Add("CustomFunctionCalc");
                        break;
                    case "catValueListsHead":
                        kVISIBLE_CATEGORIES.Add("ValueList");
                        break;
                    case "catAccountsHead":
                        kVISIBLE_CATEGORIES.Add("PrivilegeSet");
                        kVISIBLE_CATEGORIES.Add("ExtendedPrivilege");
                        kVISIBLE_CATEGORIES.Add("Account");
                        break;
                    case "catCustomMenusHead":
                        kVISIBLE_CATEGORIES.Add("CustomMenu");
                        kVISIBLE_CATEGORIES.Add("CustomMenuItem");
                        kVISIBLE_CATEGORIES.Add("CustomMenuItemSeparator");
                        kVISIBLE_CATEGORIES.Add("CustomMenuSet");
                        kVISIBLE_CATEGORIES.Add("CustomMenuReference");
                        break;
                    case "catOtherHead":
                        kVISIBLE_CATEGORIES.Add("BaseDirectory");
                        kVISIBLE_CATEGORIES.Add("Authorization");
                        kVISIBLE_CATEGORIES.Add("ExternalDataSource");
                        break;
                    default:
                        FMC_Log.WriteLine($"SetVisibleCategoriesUsingJSON - Unanticipated key -> {categoryKey}");
                        break;
                }
            }

        }

        // ### Async Matching Methods

        // This is the central function of the element linker, which goes through and
        // attempts, for each link type in the advanced configuration settings,
        // to link records from Old and New together, ordering the types of links hierarchically.
        //
        // 1. First records are joined together for file metadata, using UUID.
        // 2. Next, records that are hierarchical parents are joined together using
        //    the configured link types, beginning with exact matches.
        // 3. Next the hierarchical children of linked parents are joined, after which
        //    unlinked parents and children are marked as deleted (old) or created (new).
        // 4. The remaining undetermined records are joined, as above.
        // 5. Finally, records that did not find links are marked as deleted, and those
        //    in the new set that remain unmarked are marked as created.
        public async Task<bool> Associate_AllMatches()
        {
            FMC_Log.WriteLine($"Associate_AllMatches - Start");


            // First handle "FileMetadata" records, joining them using UUID matching
            FMC_Log.WriteLine("-- FileMetadata");
            var oldMetadata = await databaseStorage.GetAllRecordsByCategoryAndOldNew("FileMetadata", "OLD");
            var newMetadata = (await databaseStorage.GetAllRecordsByCategoryAndOldNew("FileMetadata", "NEW"));

            if (oldMetadata.Count != 0 && newMetadata.Count != 0)
            {
                // Only the first FileMetadata record on each side is used. The pair is linked
                // directly without comparing any field, but it is recorded as a UUID match.
                EstablishLink(oldMetadata[0], newMetadata[0], MatchType.UUIDMatch);
            }

            // Next, handle elements that are hierarchical parents and associate them
            // using all the matching types
            //
            FMC_Log.WriteLine("-- Hierarchical Parents");
            List<string> categories = new List<string> { "BaseTable", "CustomMenuSet", "CustomMenu", "Layout" };
            var oldRecsParents = await databaseStorage.GetAllRecordsByCategoryListAndOldNew(categories, "OLD");
            var newRecsParents = await databaseStorage.GetAllRecordsByCategoryListAndOldNew(categories, "NEW");

            // Parents are linked before children, because the children step needs each old
            // parent's ConnectedElement.
            await AssociateBetweenLists(oldRecsParents, newRecsParents);

            // For each linked hierarchical parent, use all the matching types to attempt
            // to match its old children with the children of its linked new parent.
            // The following types are affected:

            // BaseTable -> TableField
            // CustomMenuSet -> CustomMenuReference
            // CustomMenu -> CustomMenuItemSeparator, CustomMenuItem
            // Layout -> LayoutPart, LayoutObject
            //
            FMC_Log.WriteLine("-- Hierarchical Children");
            categories = new List<string> { "TableField", "CustomMenuReference", "CustomMenuItem", "CustomMenuItemSeparator", "LayoutPart", "LayoutObject" };
            var oldRecsChildren = await databaseStorage.GetAllRecordsByCategoryListAndOldNew(categories, "OLD");
            var newRecsChildren = await databaseStorage.GetAllRecordsByCategoryListAndOldNew(categories, "NEW");

            // Children must be associated before the marking below. Otherwise children of linked
            // parents would be marked deleted or created before they had a chance to pair.
            await ProcessHierarchicalParentsAsync(oldRecsParents, oldRecsChildren, newRecsChildren);

            // Mark remaining unmatched parents and children as deleted or created
            MarkDeleted(oldRecsParents);
            MarkCreated(newRecsParents);
            MarkDeleted(oldRecsChildren);
            MarkCreated(newRecsChildren);

            // Finally, match remaining unmatched, undeleted records
            // using all the matching types
            //
            FMC_Log.WriteLine("-- All Others");
            // This runs after the marking above, so it only picks up records that are still
            // undetermined.
            var oldRecs = await databaseStorage.GetUndeterminedResolutionRecordsByOldNew("OLD");
            var newRecs = await databaseStorage.GetUndeterminedResolutionRecordsByOldNew("NEW");

            await AssociateBetweenLists(oldRecs, newRecs);

            // Mark remaining unmatched as deleted, and remaining unmatched
            // in the new set as created
            //
            MarkDeleted(oldRecs);
            MarkCreated(newRecs);

            // Finish
            FMC_Log.WriteLine($"Associate_AllMatches - End");
            return true;
        }

        // This funciton expects two lists of old and new elements respectively, and
        // then tries to match using all possible link types in the advanced configuration.
        public async Task<bool> AssociateBetweenLists(List<FMC_FileElement> oldRecs, List<FMC_FileElement> newRecs)
        {

            // This chains together a series of async tasks, one for each enabled link type.
            // Each task returns only the old records that remained unmatched, and that
            // reduced list is fed into the next link type.
            var matchResult = oldRecs;
            // The passes run from strictest to loosest. Each pass only sees old records still
            // unmatched by the stricter ones. Reordering the passes changes which pairs form when
            // a looser key is ambiguous.
            if (kLINK_TYPES.Contains(LinkTypes.Exact))
                matchResult = await AssociateBetweenListsForMatchType(matchResult, newRecs, MatchType.ExactMatch);
            if (kLINK_TYPES.Contains(LinkTypes.Name_ID_UUID))
                matchResult = await AssociateBetweenListsForMatchType(matchResult, newRecs, MatchType.UUIDAndIDAndNameMatch);
            if (kLINK_TYPES.Contains(LinkTypes.Name_ID))
                matchResult = await AssociateBetweenListsForMatchType(matchResult, newRecs, MatchType.NameAndIDMatch);
            if (kLINK_TYPES.Contains(LinkTypes.Name_UUID))
                matchResult = await AssociateBetweenListsForMatchType(matchResult, newRecs, MatchType.UUIDAndNameMatch);
            if (kLINK_TYPES.Contains(LinkTypes.Name))
                matchResult = await AssociateBetweenListsForMatchType(matchResult, newRecs, MatchType.NameMatch);
            if (kLINK_TYPES.Contains(LinkTypes.ID_UUID))
                matchResult = await AssociateBetweenListsForMatchType(matchResult, newRecs, MatchType.UUIDAndIDMatch);
            if (kLINK_TYPES.Contains(LinkTypes.ID))
                matchResult = await AssociateBetweenListsForMatchType(matchResult, newRecs, MatchType.IDMatch);
            if (kLINK_TYPES.Contains(LinkTypes.UUID))
                matchResult = await AssociateBetweenListsForMatchType(matchResult, newRecs, MatchType.UUIDMatch);
            
            return true;
        }

        // For any one link type (e.g., ExactMatch, UUID ID Name Match, etc), this task
        // uses a dictionary index built from the records in the NEW list to
        // attempt to connect up as many records in the OLD list as possible to records
        // in the new list.
        //
        // Once records are linked up, they do not attempt to match again with the next link
        // type. Records outside the visible categories are marked as ignored.
        private async Task<List<FMC_FileElement>> AssociateBetweenListsForMatchType(List<FMC_FileElement> oldRecs, List<FMC_FileElement> newRecs, MatchType matchType)
        {
            FMC_Log.WriteLine($"AssociateBetweenListsForMatchType {matchType.ToString()} - {oldRecs.Count} original records.");

            // An arry to cache the undetermined old recs in
            List<FMC_FileElement> undetermined = new List<FMC_FileElement>();

            // If we don't have records to compare, no need to do the work.
            if (oldRecs.Count <= 0) return undetermined;

            // Build an index dictionary using the new list of records for the type of match being used
            // The structure of this will be a key to look up, then it'll provide a list of recs
            // to match against
            var index = BuildIndex(newRecs, matchType);

            // Cycle through each old record and check for an appropriate match
            foreach (var oldRec in oldRecs)
            {
                // If its not in the visible categories, mark it as ignored and don't make links
                if (kVISIBLE_CATEGORIES.Contains(oldRec.Category) == false)
                {
                    oldRec.Resolution = MatchType.IGNORED;
                    oldRec.ChangeType = ChangeType.IGNORED;
                    continue;
                }

                // If its already been matched, skip it, we're good
                if (oldRec.Resolution != MatchType.UNDETERMINED) continue;

                // First check for the matching Element.
                bool foundMatch = CheckForMatchingElements(oldRec, index, matchType);

                if (foundMatch) continue;

                // If we didn't find a match for the current match type, add it to the ones that are left
                undetermined.Add(oldRec);
            }

            // Only old records that were visible and still unmatched are returned. The next link
            // type receives this smaller list.
            return undetermined;
        }

        // This function takes hierarchical parents that have been linked and attempts
        // to match their old children against the children of the linked new parent,
        // using all the link types in the advanced configuration settings.
        private async Task ProcessHierarchicalParentsAsync(List<FMC_FileElement> oldRecs, List<FMC_FileElement> oldChildren, List<FMC_FileElement> newChildren)
        {
            // Iterate through each old parent record
            foreach (var oldRec in oldRecs)
            {
                // Skip values that have not been matched or are ignored
                if (oldRec.Resolution == MatchType.UNDETERMINED || oldRec.Resolution == MatchType.IGNORED) continue;

                // The category values that need to be independently handled
                switch (oldRec.Category)
                {
                    case "Script":
                        continue;
                    // Case: Base Tables -> TableField
                    case "BaseTable":
                        {
                            // Identify table fields whose parents have the same ID as the oldRec
                            // or as its linked new record
                            var oldChildrenForRec = oldChildren.FindAll(rec => ((rec.Category == "TableField" && rec.FMP_ID_Parent == oldRec.FMP_ID)));
                            // New children are selected by the linked new parent's ID, while old
                            // children use the old parent's ID. Children are therefore only
                            // compared within one pair of parents, even when the parents' IDs
                            // differ between Old and New.
                            var newChildrenForRec = newChildren.FindAll(rec => ((rec.Category == "TableField" && rec.FMP_ID_Parent == oldRec.ConnectedElement.FMP_ID)));

                            // Attempt to resolve their matches according to the list
                            // of matching criteria
                            await AssociateBetweenLists(oldChildrenForRec, newChildrenForRec);
                            break;
                        }
                    // Case: Custom Menu Sets -> CustomMenuReference
                    case "CustomMenuSet":
                        {
                            var oldChildrenForRec = oldChildren.FindAll(rec => rec.Category == "CustomMenuReference" && rec.FMP_ID_Parent == oldRec.FMP_ID);
                            var newChildrenForRec = newChildren.FindAll(rec => rec.Category == "CustomMenuReference" && rec.FMP_ID_Parent == oldRec.ConnectedElement.FMP_ID);

                            await AssociateBetweenLists(oldChildrenForRec, newChildrenForRec);
                            break;
                        }
                    // Case: Custom Menus -> CustomMenuItem and CustomMenuItemSeparator
                    case "CustomMenu":
                        {
                            var oldChildrenForRec = oldChildren.FindAll(rec => rec.Category == "CustomMenuItem" && rec.FMP_ID_Parent == oldRec.FMP_ID);
                            var newChildrenForRec = newChildren.FindAll(rec => rec.Category == "CustomMenuItem" && rec.FMP_ID_Parent == oldRec.ConnectedElement.FMP_ID);

                            // Items and separators are associated in separate calls. An item never
                            // pairs with a separator, even under the looser rules.
                            await AssociateBetweenLists(oldChildrenForRec, newChildrenForRec);

                            var oldChildrenForRec2 = oldChildren.FindAll(rec => rec.Category == "CustomMenuItemSeparator" && rec.FMP_ID_Parent == oldRec.FMP_ID);
                            var newChildrenForRec2 = newChildren.FindAll(rec => rec.Category == "CustomMenuItemSeparator" && rec.FMP_ID_Parent == oldRec.ConnectedElement.FMP_ID);

                            await AssociateBetweenLists(oldChildrenForRec2, newChildrenForRec2);
                            break;
                        }
                    // Case: Layouts -> LayoutPart and LayoutObject
                    case "Layout":
                        {
                            var oldChildrenForRec = oldChildren.FindAll(rec => rec.Category == "LayoutPart" && rec.FMP_ID_Parent == oldRec.FMP_ID);
                            var newChildrenForRec = newChildren.FindAll(rec => rec.Category == "LayoutPart" && rec.FMP_ID_Parent == oldRec.ConnectedElement.FMP_ID);

                            // Parts are associated before objects. Each group is scoped to the
                            // same pair of layouts.
                            await AssociateBetweenLists(oldChildrenForRec, newChildrenForRec);


                            var oldChildrenForRec2 = oldChildren.FindAll(rec => rec.Category == "LayoutObject" && rec.FMP_ID_Parent == oldRec.FMP_ID);
                            var newChildrenForRec2 = newChildren.FindAll(rec => rec.Category == "LayoutObject" && rec.FMP_ID_Parent == oldRec.ConnectedElement.FMP_ID);

                            await AssociateBetweenLists(oldChildrenForRec2, newChildrenForRec2);
                            break;
                        }
                    default: continue;
                }
            }
        }

        // This function uses a previously built index to check whether the old record's
        // matching key exists in the new list indexed using the match type. If an old and
        // new record match and are unused, it creates a link between records. If that
        // fails, it attempts to match with the two names swapped.
        private bool CheckForMatchingElements(FMC_FileElement oldRec, Dictionary<string, List<FMC_FileElement>> index, MatchType matchType)
        {
            // First check for the matching key
            string matchKey = GetIndexKeyFromRecForMatchType(oldRec, matchType, false);
            // The old record is looked up with the same key builder that indexed the new records,
            // so both sides must produce keys the same way for a given match type.
            if (CheckForMatchingElementsOnSingleKey(matchKey, oldRec, index, matchType))
            {
                return true;
            }

            // If the match keys are different, then check for the secondary key
            string secondMatchKey = GetIndexKeyFromRecForMatchType(oldRec, matchType, true);

            // A second lookup with an identical key would only repeat the first one, so it is
            // skipped.
            if (secondMatchKey != matchKey && 
                CheckForMatchingElementsOnSingleKey(secondMatchKey, oldRec, index, matchType))
            {
                return true;
            }

            return false;
        }

        // Checks if the match key exists in the index, and then if there are unlinked records
        // mapped to it. If that exists, then it will establish a link
        private bool CheckForMatchingElementsOnSingleKey(string key, FMC_FileElement oldRec, Dictionary<string, List<FMC_FileElement>> index, MatchType matchType)
        {
            if (index.ContainsKey(key))
            {
                var matches = index[key];

                foreach (var match in matches)
                {
                    // The first unlinked candidate in the bucket wins, in the order the new list
                    // was indexed. Candidates already consumed by earlier old records, or by
                    // earlier link types, are passed over.
                    if (match.ConnectedElement == null)
                    {
                        EstablishLink(oldRec, match, matchType);
                        break;
                    }
                }

                // This holds because EstablishLink sets ConnectedElement on the old record. If
                // every candidate in the bucket was already linked, the method falls through to
                // false, and the old record stays available for the next link type.
                if (oldRec.ConnectedElement != null) return true;

                FMC_Log.WriteLine($"Found matching elements ({matches.Count}), but they had all already been consumed");
            }

            return false;
        }

        // Creates a dictionary of key match values to list of records that meet that match
        private Dictionary<string, List<FMC_FileElement>> BuildIndex(List<FMC_FileElement> recs, MatchType matchType)
        {
            // Build a matching dictionary
            var index = new Dictionary<string, List<FMC_FileElement>>();

            foreach (var rec in recs)
            {
                // Skip anything thats already been matched
                if (rec.ConnectedElement != null) continue;

                // Skip anything thats FileMetadata, it is matched on UUID and doesn't
                // cross over to other meaningful types of matching
                if (rec.Category == "FileMetadata") continue;

                // Establsh the keys as normal and reversed, if applicable
                string matchKey = GetIndexKeyFromRecForMatchType(rec, matchType, false);
                // Every new record is indexed under both its normal and its reversed key, so an
                // old record can reach it with the names in either order. The same record can
                // therefore sit in two buckets. The ConnectedElement check at lookup time stops it
                // from being linked twice.
                string secondMatchKey = GetIndexKeyFromRecForMatchType(rec, matchType, true);

                // If its an empty, skip it
                if (matchKey != "")
                {
                    if (index.ContainsKey(matchKey))
                        index[matchKey].Add(rec);
                    else
                        index[matchKey] = new List<FMC_FileElement> { rec };
                }

                // The second key is only added when it differs from the first. Otherwise the same
                // record would be appended twice to one bucket.
                if (secondMatchKey != "" && secondMatchKey != matchKey)
                {
                    if (index.ContainsKey(secondMatchKey))
                        index[secondMatchKey].Add(rec);
                    else
                        index[secondMatchKey] = new List<FMC_FileElement> { rec };
                }
            }

            return index;
        }

        // Sorts through the values in both relevant columns
        // and creates a key value of the columns for matching elements
        private string GetIndexKeyFromRecForMatchType(FMC_FileElement rec, MatchType matchType, bool namesReversed)
        {
            string matchKey;
            string fmpID = rec.FMP_ID;

            // If this is a child element, use its parents fmpID and then build the rest
            // of the definition from matching components
            if (fmpID == "" || fmpID == null)
            {
                fmpID = rec.FMP_ID_Parent;
            }

            // Find the correct matching type and fail to an empty set if we can't
            // find the relevant attributes
            switch (matchType)
            {
                case MatchType.UUIDAndIDAndNameMatch:
                    // Skip if we don't have the needed data
                    if (rec.FMP_UUID == "" || rec.FMP_UUID == null) matchKey = "";
                    else if (fmpID == "" || fmpID == null) matchKey = "";
                    else if (rec.Name == "" || rec.Name == null) matchKey = "";
                    else matchKey = IndexKeyFromComponents(fmpID, rec.Category, rec.FMP_UUID, rec.Name, rec.Name2, namesReversed);
                    break;
                case MatchType.UUIDAndNameMatch:
                    // Skip if we don't have the needed data
                    if (rec.FMP_UUID == "" || rec.FMP_UUID == null) matchKey = "";
                    else if (rec.Name == "" || rec.Name == null) matchKey = "";
                    else matchKey = IndexKeyFromComponents("", rec.Category, rec.FMP_UUID, rec.Name, rec.Name2, namesReversed);
                    break;
                case MatchType.UUIDAndIDMatch:
                    if (rec.FMP_UUID == "" || rec.FMP_UUID == null) matchKey = "";
                    else if (rec.FMP_ID == "" || rec.FMP_ID == null) matchKey = "";
                    else matchKey = IndexKeyFromComponents(rec.FMP_ID, rec.Category, rec.FMP_UUID, "", "", namesReversed);
                    break;
                case MatchType.UUIDMatch:
                    if (rec.FMP_UUID == "" || rec.FMP_UUID == null) matchKey = "";
                    else matchKey = "*" + rec.FMP_UUID + "*" + rec.Category;
                    break;
                case MatchType.ExactMatch:
                    // The parents need to be fed in here differently because sometimes they
                    // need to be derived from their children in the case of LayoutParts,
                    // but otherwise the parent itself needs its own parents used.
                    if (rec.Category == "LayoutPart")
                    {
                        if (fmpID == "" || fmpID == null) matchKey = "";
                        else matchKey = IndexKeyFromComponents(fmpID, rec.Category, rec.EntireHash, "", "", namesReversed);
                    }
                    else
                        matchKey = IndexKeyFromComponents("", rec.Category, rec.EntireHash, "", "", namesReversed);
                    break;
                case MatchType.NameAndIDMatch:
                    if (fmpID == "" || fmpID == null) matchKey = "";
                    else if (rec.Name == "" || rec.Name == null) matchKey = "";
                    else matchKey = IndexKeyFromComponents(fmpID, rec.Category, "", rec.Name, rec.Name2, namesReversed);
                    break;
                case MatchType.NameMatch:
                    if (rec.Name == "" || rec.Name == null) matchKey = "";
                    else matchKey = IndexKeyFromComponents("", rec.Category, "", rec.Name, rec.Name2, namesReversed);
                    break;
                case MatchType.IDMatch:
                    if (rec.FMP_ID == "" || rec.FMP_ID == null) matchKey = "";
                    else matchKey = IndexKeyFromComponents(rec.FMP_ID, rec.Category, "", "", "", namesReversed);
                    break;
                // Match types without a case here get an empty key. BuildIndex does not index
                // empty keys.
                default: matchKey = ""; break;
            }

            // Layout objects get their object type appended to the key, so only objects
            // of the same kind can match. An empty key stays empty, so missing attributes
            // never pair objects by their kind alone.
            if (rec.Category == "LayoutObject" && matchKey != "")
            {
                var objectType = rec.GetLayoutObjectType();

                // Treat all field-style layout objects (like popup menus)
                // as edit boxes for match purposes
                switch (objectType)
                {
                    case OrganizationRowType.LayoutCheckboxSet:
                    case OrganizationRowType.LayoutConcealedEditBox:
                    case OrganizationRowType.LayoutDropdownCalendar:
                    case OrganizationRowType.LayoutDropdownList:
                    case OrganizationRowType.LayoutEditBox:
                    case OrganizationRowType.LayoutPopupMenu:
                    case OrganizationRowType.LayoutRadioButtonSet:
                        matchKey += "LayoutEditBox";
                        break;
                    default: matchKey += objectType; break;
                }

            }

            return matchKey;
        }

        // This is just a helper function for chaining together the correct
        // component values in the right order. The match key is created in
        // a slightly different way for rows that might have to be flipped
        private string IndexKeyFromComponents(string fmpID, string category, string hash, string name1, string name2, bool namesReversed)
        {
            // The name order depends on the flag. Unreversed keys put name2 before name1, and
            // reversed keys put name1 first. For fmpID "12", category "TableField", no hash, name1
            // "A" and name2 "B", the unreversed key is "*12*TableField**B*A*" and the reversed key
            // is "*12*TableField**A*B*". The two keys are identical only when both names are
            // equal, which is why callers skip the second key in that case.
            if (namesReversed) return "*" + fmpID + "*" + category + "*" + hash + "*" + name1 + "*" + name2 + "*";
            else return "*" + fmpID + "*" + category + "*" + hash + "*" + name2 + "*" + name1 + "*";
        }

        // Helper function for linking two elements together and then migrating the
        // information back over
        private void EstablishLink(FMC_FileElement oldRec, FMC_FileElement newRec, MatchType matchType)
        {
            // The link is two-way. Either side's ConnectedElement marks it as consumed for all
            // later lookups.
            oldRec.ConnectedElement = newRec;
            newRec.ConnectedElement = oldRec;

            // Both records take the match type that formed the pair. The change-type helpers later
            // read it from the old record.
            oldRec.Resolution = matchType;
            newRec.Resolution = matchType;

            // The old record carries the new side's values. The final output can then be read from
            // the old records alone.
            MigrateValuesFromNewToOld(oldRec, newRec);
        }

        // Helper for marking deleted rows
        public void MarkDeleted(List<FMC_FileElement> oldRecs)
        {
            FMC_Log.WriteLine("---------------------------------------------------------------------------");
            // Only undetermined, unlinked records are changed. IGNORED and matched records keep
            // their resolution.
            var recsToMark = oldRecs.FindAll(rec => rec.Resolution == MatchType.UNDETERMINED && rec.ConnectedElement == null);
            recsToMark.ForEach(rec =>
            {
                // As with created records, old records outside the visible categories stay
                // Undetermined, so the last matching pass marks them ignored.
                if (kVISIBLE_CATEGORIES.Contains(rec.Category))
                    rec.Resolution = MatchType.Deleted;
            });
            FMC_Log.WriteLine($"MarkDeleted - {recsToMark.Count} records updated");
        }

        // Helper for marking created rows
        public void MarkCreated(List<FMC_FileElement> newRecs)
        {
            FMC_Log.WriteLine("---------------------------------------------------------------------------");
            var recsToMark = newRecs.FindAll(rec => rec.Resolution == MatchType.UNDETERMINED && rec.ConnectedElement == null);
            recsToMark.ForEach(rec =>
            {
                // New records outside the visible categories stay Undetermined instead of becoming
                // Created. The logged count still includes them.
                if(kVISIBLE_CATEGORIES.Contains(rec.Category))
                    rec.Resolution = MatchType.Created;
            });
            FMC_Log.WriteLine($"MarkCreated - {recsToMark.Count} records updated");
        }

        // Helper functions for marking changetypes. Note the use of LINQ FindAll,
        // which returns a new set of values, but retains reference pointers
        public async Task<bool> MarkCreatedAsAdd()
        {
            FMC_Log.WriteLine("---------------------------------------------------------------------------");
            // Created is only ever set on NEW records, so only the new side is read here.
            var oldRecsMarkedCreated = await databaseStorage.GetAllRecordsByOldNew("NEW");
            var recsToMark = oldRecsMarkedCreated.FindAll(rec => rec.Resolution == MatchType.Created);
            recsToMark.ForEach(rec => rec.ChangeType = ChangeType.Add);
            return true;
        }

        public async Task<bool> MarkDeletedAsDelete()
        {
            FMC_Log.WriteLine("---------------------------------------------------------------------------");
            var oldRecsMarkedDeleted = await databaseStorage.GetAllRecordsByOldNew("OLD");
            var recsToMark = oldRecsMarkedDeleted.FindAll(rec => rec.Resolution == MatchType.Deleted);
            recsToMark.ForEach(rec => rec.ChangeType = ChangeType.Delete);
            return true;
        }

        public async Task<bool> MarkExactMatchAsNoChange()
        {
            FMC_Log.WriteLine("---------------------------------------------------------------------------");
            var oldRecs = await databaseStorage.GetAllRecordsByOldNew("OLD");
            // Only exact-hash pairs count as unchanged. Pairs formed by name, ID or UUID are left
            // for the edited pass.
            var recsToMark = oldRecs.FindAll(rec => rec.Resolution == MatchType.ExactMatch);
            recsToMark.ForEach(rec => rec.ChangeType = ChangeType.NoChange);
            return true;
        }

        // This function migrates values from New that are individually important from the
        // records that were compared. It's void because it operates on a pointer.
        private void MigrateValuesFromNewToOld(FMC_FileElement origRec, FMC_FileElement modRec)
        {
            origRec.NewFMP_ID = modRec.FMP_ID;
            origRec.NewFMP_ID_Parent = modRec.FMP_ID_Parent;

            origRec.NewName = modRec.Name;
            origRec.NewName2 = modRec.Name2;
            origRec.NewName_Parent = modRec.Name_Parent;
            origRec.NewName_Prepend = modRec.OldName_Prepend;

            origRec.NewSourceFile = modRec.SourceFile;

            origRec.NewOrdinal = modRec.Ordinal;

            // The new record's full XML is kept on the old record for comparison against its own
            // XML.
            origRec.EntireXML_ModifiedMatching = modRec.EntireXML;
        }


        // Marks every old record that is not created, deleted, an exact match or ignored
        // as edited.
        public async Task<bool> TO_BE_REPLACED_MarkUndeterminedAsEdited()
        {
            FMC_Log.WriteLine("---------------------------------------------------------------------------");
            var oldRecs = await databaseStorage.GetAllRecordsByOldNew("OLD");
            // Every other old resolution becomes Edit, including any record still Undetermined.
            // This should run after matching and marking are complete.
            var recsToMark = oldRecs.FindAll(rec => rec.Resolution != MatchType.Created &&
                                                    rec.Resolution != MatchType.Deleted &&
                                                    rec.Resolution != MatchType.ExactMatch &&
                                                    rec.Resolution != MatchType.IGNORED);
            recsToMark.ForEach(rec => rec.ChangeType = ChangeType.Edit);
            return true;
        }
    }
}
