/*
 * Compares two parsed XML exports, labelled OLD and NEW, and reports the differences to a UI layer
 * through one event. Each side is parsed into file elements and loaded into shared database
 * storage. FindMatchingElements then links matching elements, tags each one by change type,
 * validates the edits and broadcasts counts for each category. It also caches organization and
 * graph results in fields. The preview and export methods later turn records or those cached
 * results into JSON and send them out through the same event, so they rely on a comparison having
 * run. Update checking, downloading and installing pass through the same event, and a download
 * must come before an install.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace FMComparison_Core
{
    /// <summary>
    /// Parent Object that encapsulates a comparison workload.
    /// This class can parse XML contents and create an SQLite database.
    /// This class can produce output to be sent to a UI layer by performing queries on the generated database and passing the results along.
    /// </summary>
    public class FMC_Processor
    {
        /// <summary>
        /// Every status message, percentage, count and JSON payload leaves through this event. It
        /// is invoked directly with no null check, so a subscriber must be attached before any
        /// method here reports progress.
        /// </summary>
        public event EventHandler<FMC_ProgressEventArgs> ProgressEventHandler;

        /// <summary>
        /// Each side gets its own slicer, so parser state and handler wiring for OLD never mix with
        /// NEW.
        /// </summary>
        FMC_XMLSlicer slicerOLD = new FMC_XMLSlicer();
        FMC_XMLSlicer slicerNEW = new FMC_XMLSlicer();
        /// <summary>
        /// Shared storage that parsing, linking, validation, annotation and counting all read and
        /// write; per-side rows are told apart by their OLD/NEW label.
        /// </summary>
        FMC_DatabaseStorage db = new FMC_DatabaseStorage();
        /// <summary>
        /// Its storage reference is only assigned in SetupProcessor, so annotation depends on that
        /// call having happened.
        /// </summary>
        FMC_RecordDeltaAnnotator dbAnnotator = new FMC_RecordDeltaAnnotator();
        /// <summary>
        /// Assigned by DownloadUpdateVersion and read by ActuallyPerformInstall, so a download has
        /// to run on this instance before an install.
        /// </summary>
        FMC_LorrivikUpdate updater;
        FMC_ProgressTracker progress = new FMC_ProgressTracker();
        /// <summary>
        /// Matches the number of outer stages FindMatchingElements walks through: stage 1 at the
        /// start plus twelve increments, ending exactly at 13. Adding or removing a stage means
        /// changing this number too.
        /// </summary>
        int kPROGRESS_OUTER_MAX = 13;

        /// <summary>
        /// Organization change rows for each category, filled during FindMatchingElements and
        /// reused by the preview and export methods; they stay null until a comparison has run.
        /// </summary>
        List<FMC_OrganizationChangeRow> LayoutOrganizationData;
        List<FMC_OrganizationChangeRow> ScriptOrganizationData;
        List<FMC_OrganizationChangeRow> CMSOrganizationData;
        List<FMC_OrganizationChangeRow> CMOrganizationData;

        (List<FMC_GraphTO>, List<FMC_GraphLink>, List<FMC_GraphNote>, int, int) GraphOrganizationData_OLD;
        (List<FMC_GraphTO>, List<FMC_GraphLink>, List<FMC_GraphNote>, int, int) GraphOrganizationData_NEW;

        /// <summary>
        /// A new identifier is generated for each processor instance.
        /// </summary>
        public System.Guid guid = System.Guid.NewGuid();


        /// <summary>
        /// When false, change annotation is skipped during comparison and done on demand instead:
        /// in GetDataByIDs, in DETAIL exports and in Script LIST exports.
        /// </summary>
        bool kPOPULATE_CHANGES_DURING_COMPARISON = false; //Consider factoring this out to a dedicated properties file.
        /// <summary>
        /// When true and running on macOS, each JSON payload sent to the UI is also written to a
        /// file.
        /// </summary>
        bool kWRITE_JSON_TO_DESKTOP = false; //Consider factoring this out to a dedicated properties file.
        /// <summary>
        /// When true, FindMatchingElements calls ExportAllDataToCSV after the counts are broadcast.
        /// </summary>
        bool kEXPORT_ALL_DATA_TO_CSV = false; //Consider factoring this out to a dedicated properties file.

        public FMC_Processor()
        {
            // The tracker needs the outer maximum before any percentage is calculated, because
            // stages are measured against it.
            progress.progressOuterMax = kPROGRESS_OUTER_MAX;
        }

        /// <summary>
        /// Call this after the UI has subscribed to ProgressEventHandler. The += lines add the
        /// event's current invocation list to each slicer, so handlers attached to this processor
        /// afterwards are not forwarded to the slicers. If nothing is subscribed yet, nothing is
        /// forwarded.
        /// </summary>
        public void SetupProcessor()
        {
            slicerOLD.ProgressEventHandler += ProgressEventHandler;
            slicerNEW.ProgressEventHandler += ProgressEventHandler;

            // Gives the annotator the same storage the linker and validator use, so annotations
            // see the tagged records.
            dbAnnotator.databaseStorage = db;
        }

        #region Progress Management

        /// <summary>
        /// Moves to an outer stage and zeroes the inner counters, so inner progress from the
        /// previous stage does not inflate the new stage's percentage.
        /// </summary>
        private void updateProgressPctOuter(int stage)
        {
            progress.progressOuterCurrent = stage;
            progress.progressInnerMax = 0;
            progress.progressInnerCurrent = 0;

            double percent = progress.calculateProgressPercent();
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.ComparisonProgressUpdate, null, null, percent));
        }

        /// <summary>
        /// Only the inner position changes here; the outer stage and inner maximum stay as they
        /// were when the stage began.
        /// </summary>
        private void updateProgressPctInner(int stage)
        {
            progress.progressInnerCurrent = stage;

            double percent = progress.calculateProgressPercent();
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.ComparisonProgressUpdate, null, null, percent));
        }

        /// <summary>
        /// Status messages carry the text in the second string slot and -1 as the number, which
        /// marks the event as having no percentage.
        /// </summary>
        private void updateProgressMessage(string msg)
        {
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.ComparisonStatusUpdate, null, msg, -1));
        }

        /// <summary>
        /// Advances exactly one outer stage. The percentage event is raised before the message
        /// event, so the receiver sees the new percentage first. For example, from stage 4 this
        /// reports stage 5 and then the text.
        /// </summary>
        private void incrementProgressPctAndMessage(string msg)
        {
            int newStage = progress.progressOuterCurrent + 1;
            updateProgressPctOuter(newStage);
            updateProgressMessage(msg);
        }

        #endregion

        #region Populate Database

        /// <summary>
        /// oldNew must be exactly "OLD" or "NEW", and the match is case-sensitive. Any other value
        /// is logged and raises ArgumentException before anything is parsed or stored. Both sides
        /// must be loaded this way before FindMatchingElements is called.
        /// </summary>
        public async Task SaxParseXmlForDiffAsync(string oldNew, string path)
        {
            switch (oldNew)
            {
                case "OLD":

                    List<FMC_FileElement> elementsOld = await slicerOLD.ParseFMPXML2ForDiffAsync(oldNew, path);       //let the child parser build bulk of the elements
                    FMC_Log.WriteLine($"SaxParseXmlForDiff found {elementsOld.Count} elements -> '{oldNew}' ");
                    // The delete has to come before the inject. Otherwise parsing the same side
                    // twice would leave two copies of every element for that side.
                    await db.DeleteFileElementsForOldNew(oldNew);                                           //delete by oldNew so we don't pollute the database
                    await db.InjectFileElements(elementsOld);                                               //load up base, unprocessed versions of elements to our work table
                    break;

                case "NEW":
                    // Same sequence as the OLD branch, using the NEW side's own slicer.
                    List<FMC_FileElement> elementsNew = await slicerNEW.ParseFMPXML2ForDiffAsync(oldNew, path);       //let the child parser build bulk of the elements
                    FMC_Log.WriteLine($"SaxParseXmlForDiff found {elementsNew.Count} elements -> '{oldNew}' ");
                    await db.DeleteFileElementsForOldNew(oldNew);                                           //delete by oldNew so we don't pollute the database
                    await db.InjectFileElements(elementsNew);                                               //load up base, unprocessed versions of elements to our work table
                    break;

                default:
                    FMC_Log.WriteLine($"SaxParseXmlForDiff received unanticipated value for oldNew -> '{oldNew}' ");
                    throw new ArgumentException($"Unanticipated value for oldNew -> '{oldNew}'", nameof(oldNew));
            }
            return;
        }

        #endregion

        #region Find Matching Pairs

        /// <summary>
        /// Runs the comparison pipeline strictly in sequence, and each step depends on the tags
        /// left by the step before it. It returns true only after every stage and count broadcast
        /// has finished. Any exception from a step propagates to the caller, and the progress stays
        /// at whatever stage was reached.
        /// </summary>
        public async Task<bool> FindMatchingElements(FMC_AdvancedConfigurationSettings settings)
        {
            FMC_Log.WriteLine("FindMatchingElements - Start");


            // Outer stage 1; each incrementProgressPctAndMessage call below adds one stage.
            updateProgressPctOuter(1);
            updateProgressMessage("Comparison - Begin");


            FMC_Log.WriteLine("FindMatchingElements - CommitStorage and setup child objects for processing");
            await db.CommitStorage();                            //Probably irrelevant now - but needed for cross-connection calls, assuming we want to move database to a dedicated thread

            FMC_Log.WriteLine("Setup Linker and Validator");
            // The linker and validator are built fresh for each run with the caller's settings, so
            // changed settings take effect on the next comparison.
            FMC_ElementLinker dbManipulator = new FMC_ElementLinker(db, settings);
            FMC_RecordValidatorEdited dbValidator = new FMC_RecordValidatorEdited(db, settings);

            FMC_Log.WriteLine("FindMatchingElements - Reset Connections");
            // Clears links from any earlier run before relinking; without this, stale links would
            // make elements look matched.
            await db.ResetConnections();                        //unlink anything from previous comparison runs, so we can start fresh - a robust tool would have more nuanced logic

            FMC_Log.WriteLine("FindMatchingElements - Associate_ExactMatch");

            // Linking the pairs
            incrementProgressPctAndMessage("Associate matching elements");
            // Linking has to come first, because the add, delete and unchanged steps that follow
            // tag records by whether they have a link.
            await dbManipulator.Associate_AllMatches();                   //find all recs that match including names (FMEID) - link them together 

            incrementProgressPctAndMessage("Tag added elements");
            await dbManipulator.MarkCreatedAsAdd();                       //anything that doesn't match in NEW has been ADDED

            incrementProgressPctAndMessage("Tag deleted elements");
            await dbManipulator.MarkDeletedAsDelete();                    //anything that doesn't match in OLD has been DELETED

            incrementProgressPctAndMessage("Tag unchanged elements");
            await dbManipulator.MarkExactMatchAsNoChange();               //anything that does match has not changed (See Hash Matching)

            incrementProgressPctAndMessage("Preliminarily tag edited elements");
            // This tag is provisional. The validator below re-sorts these records, so the order of
            // these two steps must be kept.
            await dbManipulator.TO_BE_REPLACED_MarkUndeterminedAsEdited();       //anything that made it to here must be an update

            incrementProgressPctAndMessage("Confirm edit status of elements");
            await dbValidator.ValidateEditedRecords();                           //do another update, but actually verify that names match as we sort into Edited, Changed Name, and Moved


            // Annotating
            if (kPOPULATE_CHANGES_DURING_COMPARISON)
            {
                incrementProgressPctAndMessage("Annotate changes to created elements");
                await dbAnnotator.AnnotateRecordsByChangeType(ChangeType.Add);        //for everything we tagged as adds, show me what actually changed there

                incrementProgressPctAndMessage("Annotate changes to deleted elements");
                await dbAnnotator.AnnotateRecordsByChangeType(ChangeType.Delete);     //for everything we tagged as deletes, show me what actually changed there

                incrementProgressPctAndMessage("Annotate changes to edited elements");
                await dbAnnotator.AnnotateRecordsByChangeType(ChangeType.Edit);       //for everything we tagged as edit, show me what actually changed there
            }
            else
            {
                // The deferred branch still advances three stages, so the stage count reaches
                // kPROGRESS_OUTER_MAX whichever way the flag is set.
                incrementProgressPctAndMessage("Annotate changes to created elements - Deferred to element selection");
                incrementProgressPctAndMessage("Annotate changes to deleted elements - Deferred to element selection");
                incrementProgressPctAndMessage("Annotate changes to edited elements - Deferred to element selection");
            }

            // Stage 11 only reports its message; no work is done for it.
            incrementProgressPctAndMessage("Format XML for created and deleted elements - SKIPPED");


            //FINALIZE
            FMC_Log.WriteLine("Updating UI Counts");
            incrementProgressPctAndMessage("Update UI for element counts");
            // Each name here is used as the category key in the count queries and in the events
            // the UI receives.
            List<string> categoryList_Items = new List<string> { "ERROR", "ExternalDataSource", "BaseDirectory", "Authorization", "BaseTable", "TableOccurrenceNote", "TableOccurrence", "CustomFunction", "TableField", "ValueList", "Relationship", "CustomFunctionCalc", "Script", "ScriptFolder", "ScriptSeparator", "ScriptMarker", "Theme", "Layout", "LayoutFolder", "LayoutSeparator", "LayoutMarker", "LayoutPart", "LayoutObject", "PrivilegeSet", "ExtendedPrivilege", "Account", "ScriptReference", "CustomMenu", "CustomMenuSet", "CustomMenuItem", "FileMetadata" }; //match to parent parser - one category per parser
            // The body runs once for each category and sends three DiffCountUpdate events:
            // createdCount, deletedCount and editedCount. The category name goes in the first
            // string slot, so the receiver matches counts by name, not by arrival order.
            await categoryList_Items.ParallelForEachAsync(async category =>
            {
                // The count comes from storage filtered by change type and category; for example,
                // ChangeType.Add with "Script" reports how many scripts were tagged as added.
                int countAdds = await db.GetCountOfRecordsByChangeTypeAndCategory(ChangeType.Add, category);
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DiffCountUpdate, category, "createdCount", countAdds));

                int countDeletes = await db.GetCountOfRecordsByChangeTypeAndCategory(ChangeType.Delete, category);
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DiffCountUpdate, category, "deletedCount", countDeletes));

                int countEdits = await db.GetCountOfRecordsByChangeTypeAndCategory(ChangeType.Edit, category);
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DiffCountUpdate, category, "editedCount", countEdits));
            });
            // Every name here must match a case in the switch below, because the default case
            // throws.
            List<string> categoryList_Orgs = new List<string> { "GraphOrganization", "LayoutOrganization", "ScriptOrganization", "CustomMenuSetOrganization", "CustomMenuOrganization" }; //match to parent parser - one category per parser
            await categoryList_Orgs.ParallelForEachAsync(async category =>
            {
                // A new organizer is created for each category, so no organizer state is shared
                // between categories.
                FMC_OrganizerGeneric organizer = new FMC_OrganizerGeneric();

                    switch (category)
                    {
                        case "LayoutOrganization":
                            // The result is stored in a field as well as counted, because the
                            // preview and export methods later serialize these same rows.
                            LayoutOrganizationData = await organizer.GetLayoutStructureOrganizationChangesAsync(db);
                            broadcastCountsForChangesByCategory(category, LayoutOrganizationData);
                            break;
                        case "ScriptOrganization":
                            ScriptOrganizationData = await organizer.GetScriptStructureOrganizationChangesAsync(db);
                            broadcastCountsForChangesByCategory(category, ScriptOrganizationData);
                            break;
                        case "CustomMenuSetOrganization":
                            CMSOrganizationData = await organizer.GetCustomMenuSetStructureOrganizationChangesAsync(db);
                            broadcastCountsForChangesByCategory(category, CMSOrganizationData);
                            break;
                        case "CustomMenuOrganization":
                            CMOrganizationData = await organizer.GetCustomMenuStructureOrganizationChangesAsync(db);
                            broadcastCountsForChangesByCategory(category, CMOrganizationData);
                            break;
                        case "GraphOrganization":
                            // The graph annotator reads the same storage, then builds OLD and NEW
                            // graph data that stay cached for graph previews and exports.
                            FMC_GraphAnnotator annotatorGraph = new FMC_GraphAnnotator();
                            annotatorGraph.databaseStorage = db;
                            GraphOrganizationData_OLD = await annotatorGraph.BuildGraphDataAsync("OLD");
                            GraphOrganizationData_NEW = await annotatorGraph.BuildGraphDataAsync("NEW");
                            int countAdds = 0;
                            int countDeletes = 0;
                            int countEdits = 0;

                            // Deletes are counted on the OLD side only, across table occurrences,
                            // notes and links. For example, 2 table occurrences, 1 note and 3
                            // links marked Delete give 6.
                            countDeletes = GraphOrganizationData_OLD.Item1.FindAll(obj => obj.DisplayTypeEnumerated == FMC_GraphDisplayType.Delete).Count
                                         + GraphOrganizationData_OLD.Item3.FindAll(obj => obj.DisplayTypeEnumerated == FMC_GraphDisplayType.Delete).Count
                                         + GraphOrganizationData_OLD.Item2.FindAll(obj => obj.DisplayTypeEnumerated == FMC_GraphDisplayType.Delete).Count;

                            // Adds are counted on the NEW side only, across the same three lists.
                            countAdds = GraphOrganizationData_NEW.Item1.FindAll(obj => obj.DisplayTypeEnumerated == FMC_GraphDisplayType.Add).Count
                                      + GraphOrganizationData_NEW.Item3.FindAll(obj => obj.DisplayTypeEnumerated == FMC_GraphDisplayType.Add).Count
                                      + GraphOrganizationData_NEW.Item2.FindAll(obj => obj.DisplayTypeEnumerated == FMC_GraphDisplayType.Add).Count;

                            // The edit count is the number of OLD-side table occurrences and notes
                            // marked Move; links are not included in this count.
                            countEdits = GraphOrganizationData_OLD.Item1.FindAll(obj => obj.DisplayTypeEnumerated == FMC_GraphDisplayType.Move).Count
                                       + GraphOrganizationData_OLD.Item3.FindAll(obj => obj.DisplayTypeEnumerated == FMC_GraphDisplayType.Move).Count;

                            // Sent with the same three keys as the item categories, so the UI
                            // handles graph counts the same way.
                            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DiffCountUpdate, category, "createdCount", countAdds));
                            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DiffCountUpdate, category, "deletedCount", countDeletes));
                            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DiffCountUpdate, category, "editedCount", countEdits));
                            break;
                        default:
                            // Reached only if the list above holds a name with no case here.
                            throw new Exception($"Invalid category sent to this lambda function -> {category}");
                    }

            });

            if (kEXPORT_ALL_DATA_TO_CSV)
            {
                // Runs only after every category count has been broadcast, so the export sees the
                // finished tags.
                ExportAllDataToCSV();
            }

            // This is the final stage, 13, equal to kPROGRESS_OUTER_MAX.
            incrementProgressPctAndMessage("Comparison - Complete");

            FMC_Log.WriteLine("FindMatchingElements - End");

            return true;
        }

        /// <summary>
        /// Tallies organization rows by change type and reports three totals, folding moves and
        /// indent changes into the edited count. The changes list must be non-null, because ForEach
        /// is called on it directly.
        /// </summary>
        private void broadcastCountsForChangesByCategory(string category, List<FMC_OrganizationChangeRow> changes)
        {
            int add = 0;
            int delete = 0;
            int edit = 0;
            int move = 0;
            int indent = 0;

            changes.ForEach(change =>
            {
                switch (change.ChangeTypeEnumerated)
                {
                    case OrganizationChangeType.Add:
                        add++;
                        break;
                    case OrganizationChangeType.Delete:
                        delete++;
                        break;
                    case OrganizationChangeType.Edit:
                        edit++;
                        break;
                    case OrganizationChangeType.Moved:
                        move++;
                        break;
                    // Rows with any other change type add to the indent tally only when the
                    // original and modified indents differ; rows with equal indents are not
                    // counted at all.
                    default:
                        //Counting indent - hidden in edit as this gets NO CHANGE changetypes
                        if (change.OrigIndent != change.ModIndent)
                        {
                            indent++;
                        }
                        break;
                }
            });

            // The move tally is halved with integer division, so 5 Moved rows report as 2.
            move /= 2;
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DiffCountUpdate, category, "createdCount", add));
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DiffCountUpdate, category, "deletedCount", delete));
            // Edited total is edit + move + indent. For example, 1 Edit row, 4 Moved rows and 2
            // indent changes report 1 + 2 + 2 = 5.
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DiffCountUpdate, category, "editedCount", edit + move + indent));
        }

        #endregion

        #region Pull Data By Category Into JSON

        /// <summary>
        /// Builds one JSON payload per category, in list order, and sends each one as soon as it is
        /// built. exportType must be LIST, DETAIL or CHILDREN. For organization and graph
        /// categories it is only checked by the second switch, after their JSON has already been
        /// built.
        /// </summary>
        public async Task GetDataByCategories_Export(List<string> categoryList, string exportType)
        {
            FMC_Log.WriteLine($"GetDataByCategories_Export ({exportType}) - Begin - ({FMC_Extensions.joinWithSeparator(categoryList, "/")})");

            string jsonData;

            foreach (string category in categoryList)
            {
                switch (category)
                {
                    case "LayoutOrganization":
                    case "ScriptOrganization":
                    case "CustomMenuSetOrganization":
                    case "CustomMenuOrganization":
                        // Uses the rows cached by FindMatchingElements, not a fresh query.
                        jsonData = await GetChangedDataByCategory_OrganizationGeneric_Export(category);
                        break;

                    case "GraphOrganization":
                        jsonData = await GetChangedDataByCategory_GraphOrganization_Export(category);
                        break;

                    default:
                        // Only records tagged with a change are fetched for the category.
                        var list = await db.GetChangedRecordsByCategory(category);

                        // Detail exports need annotated changes. When annotation was deferred, the
                        // list is annotated here before serializing. A Script DETAIL export takes
                        // this branch and never reaches the Script branch below.
                        if (exportType == "DETAIL" && kPOPULATE_CHANGES_DURING_COMPARISON == false)
                        {
                            await dbAnnotator.ChangeElementsForFileElements(list);
                        }
                        else if (category == "Script" && exportType == "LIST")              //need one-off logic for scripts - do we have to populate whether they are cleartext or runnable?
                        {
                            if (kPOPULATE_CHANGES_DURING_COMPARISON == false)
                            {
                                await dbAnnotator.ChangeElementsForFileElements(list);
                            }
                        }
                        // The JSON is keyed by category, for example {"Script":[...]}, so the
                        // receiver can tell which category the payload holds.
                        var myJSONData = new Dictionary<string, List<FMC_FileElement>>();
                        myJSONData.Add(category, list);
                        // Layout exports also carry changed LayoutObject and LayoutPart records
                        // together, under the single key "LayoutObject". The payload therefore has
                        // two keys, "Layout" and "LayoutObject".
                        if (category == "Layout")
                        {
                            string kLayoutObjectChildren = "LayoutObject";

                            var list_LO = await db.GetChangedRecordsByCategoryList(new List<string> { kLayoutObjectChildren, "LayoutPart" });

                            if (exportType == "DETAIL" && kPOPULATE_CHANGES_DURING_COMPARISON == false)
                            {
                                await dbAnnotator.ChangeElementsForFileElements(list_LO);
                            }
                            myJSONData.Add(kLayoutObjectChildren, list_LO);
                        }

                        // The contract resolver decides which element properties appear: LIST uses
                        // the list resolver, while DETAIL and CHILDREN share the detail resolver.
                        switch (exportType)
                        {
                            case "LIST":
                                jsonData = JsonConvert.SerializeObject(myJSONData, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new ElementListContractResolver_Export() });
                                break;
                            case "DETAIL":
                            case "CHILDREN":
                                jsonData = JsonConvert.SerializeObject(myJSONData, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new ElementDetailContractResolver_Export() });
                                break;
                            default:
                                throw new Exception($"exportType has unanticipated value -> {exportType}");
                        }
                        break;
                }

                if (category == "GraphOrganization")
                {
                    Console.WriteLine("Here!");
                }

                // The event kind tells the UI which export view the payload belongs to. The JSON
                // goes in the first string slot, unlike status messages, which use the second.
                switch (exportType)
                {
                    case "LIST":
                        ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DataPreviewExportItems, jsonData, null, -1));
                        break;
                    case "DETAIL":
                        ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DataPreviewExportDetails, jsonData, null, -1));
                        break;
                    case "CHILDREN":
                        ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DataPreviewExportChildren, jsonData, null, -1));
                        break;
                    default:
                        throw new Exception($"exportType has unanticipated value -> {exportType}");
                }
                if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // The file name includes the category and export type, so each combination
                    // gets its own file.
                    FMC_Toolbox.WriteStringToFile(jsonData, $"JSON_by_Category_Export_{category}_{exportType}.json");
                }
                // Logged once per category, inside the loop.
                FMC_Log.WriteLine($"GetDataByCategories_Export ({exportType}) - Complete - ({FMC_Extensions.joinWithSeparator(categoryList, "/")})");
            }
        }

        /// <summary>
        /// Selects the cached rows for one organization category and serializes them wrapped in a
        /// dictionary keyed by the category name. If no comparison has run, the cached list is
        /// null, and Newtonsoft writes the value as null. Both switches must list the same four
        /// categories. There is no await in the body, so the returned task is already complete.
        /// </summary>
        public async Task<string> GetChangedDataByCategory_OrganizationGeneric_Export(string category)
        {
            List<FMC_OrganizationChangeRow> categoryData = null;
            switch (category)
            {
                case "LayoutOrganization":
                    categoryData = LayoutOrganizationData;
                    break;
                case "ScriptOrganization":
                    categoryData = ScriptOrganizationData;
                    break;
                case "CustomMenuSetOrganization":
                    categoryData = CMSOrganizationData;
                    break;
                case "CustomMenuOrganization":
                    categoryData = CMOrganizationData;
                    break;
                default:
                    throw new Exception($"Invalid category sent to GetChangedDataByCategory_LayoutScriptOrganization -> {category}");
            }

            var categoryDict = new Dictionary<string, List<FMC_OrganizationChangeRow>>();
            categoryDict.Add(category, categoryData);

            string result;
            switch (category)
            {
                case "LayoutOrganization":
                    result = JsonConvert.SerializeObject(categoryDict, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new LayoutOrganizationContractResolver() });
                    break;
                case "ScriptOrganization":
                    result = JsonConvert.SerializeObject(categoryDict, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new ScriptOrganizationContractResolver() });
                    break;
                case "CustomMenuSetOrganization":
                    result = JsonConvert.SerializeObject(categoryDict, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new CustomMenuSetOrganizationContractResolver() });
                    break;
                case "CustomMenuOrganization":
                    result = JsonConvert.SerializeObject(categoryDict, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new CustomMenuOrganizationContractResolver() });
                    break;
                default:
                    throw new Exception($"Invalid category sent to GetChangedDataByCategory_LayoutScriptOrganization -> {category}");
            }

            return result;
        }
        /// <summary>
        /// Produces graph JSON keyed by category. When either side has an item whose display type
        /// is not Normal, the value is the OLD/NEW structure; otherwise it is an empty object,
        /// giving {"GraphOrganization":{}}.
        /// </summary>
        public async Task<string> GetChangedDataByCategory_GraphOrganization_Export(string category)
        {


            //Build Organization Data
            Console.WriteLine($"GetChangedDataByCategory_GraphOrganization_Export - START - {category}");
            var data_old = GraphOrganizationData_OLD;
            var data_new = GraphOrganizationData_NEW;

            var myJSONData = new Dictionary<string, object>();

            if (GraphOrganizationDataHasChanges(data_old) == true || GraphOrganizationDataHasChanges(data_new) == true)
            {
                Console.WriteLine($" -- Changes exist");
                var categoryList = await BuildDataStructure_GraphOrganization();

                myJSONData.Add(category, categoryList);
            }
            else
            {
                Console.WriteLine($" -- No Changes to either side");
                // An anonymous object with no members serializes to {}, which lets the receiver
                // tell "no changes" apart from actual graph data.
                myJSONData.Add(category, new { });
            }
            // Serialized with default settings, because the graph structure is made of anonymous
            // wrappers rather than element types with contract resolvers.
            var result = JsonConvert.SerializeObject(myJSONData);
            Console.WriteLine($"GetChangedDataByCategory_GraphOrganization_Export - END - {category}");
            return result;
        }

        /// <summary>
        /// Scans table occurrences, then links, then notes, and returns true at the first item
        /// whose display type is not Normal. If all three lists are empty, it returns false. It
        /// expects the lists to be non-null, as FindMatchingElements leaves them.
        /// </summary>
        public bool GraphOrganizationDataHasChanges((List<FMC_GraphTO>, List<FMC_GraphLink>, List<FMC_GraphNote>, int, int) orgData)
        {
            foreach (FMC_GraphTO row in orgData.Item1)
            {
                if (row.DisplayTypeEnumerated != FMC_GraphDisplayType.Normal) { return true; }
            }
            foreach (FMC_GraphLink row in orgData.Item2)
            {
                if (row.DisplayTypeEnumerated != FMC_GraphDisplayType.Normal) { return true; }
            }
            foreach (FMC_GraphNote row in orgData.Item3)
            {
                if (row.DisplayTypeEnumerated != FMC_GraphDisplayType.Normal) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Replaces the tuple's Item1..Item5 with named properties (to, link, note, leftLimit,
        /// widthMax) under OLD and NEW keys. Newtonsoft would otherwise write a value tuple's
        /// fields as Item1..Item5. The receiver depends on these property names.
        /// </summary>
        public async Task<object> BuildDataStructure_GraphOrganization()
        {
            var dataOLD = GraphOrganizationData_OLD;
            var dataNEW = GraphOrganizationData_NEW;

            var wrappedOLD = new { to = dataOLD.Item1, link = dataOLD.Item2, note = dataOLD.Item3, leftLimit = dataOLD.Item4, widthMax = dataOLD.Item5 };
            var wrappedNEW = new { to = dataNEW.Item1, link = dataNEW.Item2, note = dataNEW.Item3, leftLimit = dataNEW.Item4, widthMax = dataNEW.Item5 };

            var rewrappedData = new
            {
                OLD = wrappedOLD,
                NEW = wrappedNEW
            };
            return rewrappedData;
        }

        #endregion

        #region Pull Data By Category Into Display Chart

        /// <summary>
        /// Sends preview data for one category. Organization and graph categories come from cached
        /// results; every other category is queried from storage. FileMetadata also sends a parent
        /// detail payload.
        /// </summary>
        public async Task GetChangedDataByCategory(string category)
        {
            FMC_Log.WriteLine($"GetChangedDataByCategory - Request Type - {category}");

            switch (category)
            {
                case "LayoutOrganization":
                case "ScriptOrganization":
                case "CustomMenuSetOrganization":
                case "CustomMenuOrganization":
                    await GetChangedDataByCategory_OrganizationGeneric(category);
                    break;

                case "GraphOrganization":
                    await GetChangedDataByCategory_GraphOrganization();
                    break;

                case "FileMetadata":
                    // The returned list is reused here to look up the metadata record's id.
                    var filemanRow = await GetChangedDataByCategory_ItemListGeneric(category);
                    //pull detail data into "parent" from file id so we can have a description - kind of a cheat, but this is the one and only time I expect to need this 
                    if (filemanRow.Count > 0)
                    {
                        FMC_FileElement ele = filemanRow[0];
                        // The first row's P_ID is requested as a PARENT detail. A
                        // DataDetailDataSend event therefore follows the list preview, but only
                        // when at least one row exists.
                        await GetDataByIDs(new List<string> { ele.P_ID.ToString() }, "PARENT");
                    }
                    break;

                default:
                    await GetChangedDataByCategory_ItemListGeneric(category);
                    break;
            }
            FMC_Log.WriteLine($"GetChangedDataByCategory - Complete");
            return;
        }

        /// <summary>
        /// Fetches records, serializes them with the list resolver and sends them as
        /// DataPreviewDataSend, timing each phase in the log. The records are also returned so
        /// callers can reuse them without querying again.
        /// </summary>
        public async Task<List<FMC_FileElement>> GetChangedDataByCategory_ItemListGeneric(string category)
        {
            var st = new Stopwatch();
            st.Start();

            List<FMC_FileElement> recs;
            // ERROR is the only category fetched without the changed-only filter, so every error
            // record appears whatever its change type.
            if (category == "ERROR")
            {
                recs = await db.GetAllRecordsByCategory(category);
            }
            else if (category == "CustomMenuItem")
            {
                recs = await db.GetChangedRecordsByCategory(category);                              //standard recs
                var recs_CMI = await db.GetChangedRecordsByCategory("CustomMenuItemSeparator");     //separator recs
                // Separator records are appended after the standard ones, so the list holds
                // standard items first and separators after them.
                recs.AddRange(recs_CMI);                                                            //smash together
            }
            else
            {
                recs = await db.GetChangedRecordsByCategory(category);
            }


            st.Stop();
            FMC_Log.WriteLine($"GetDataByCategory - Request Data - {st.ElapsedMilliseconds}");
            st.Restart();
            string jsonData = JsonConvert.SerializeObject(recs, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new ElementListContractResolver() });
            st.Stop();
            FMC_Log.WriteLine($"GetDataByCategory - Serialize - {st.ElapsedMilliseconds}");
            st.Restart();
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DataPreviewDataSend, jsonData, null, -1));
            st.Stop();
            FMC_Log.WriteLine($"GetDataByCategory - Send - {st.ElapsedMilliseconds}");
            if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                st.Restart();
                FMC_Toolbox.WriteStringToFile(jsonData, "JSON_by_Category_EDITED.json");
                st.Stop();
                FMC_Log.WriteLine($"GetDataByCategory - Write to file - {st.ElapsedMilliseconds}");
            }
            return recs;
        }

        /// <summary>
        /// Expects a JSON object with "fileName" and "content" properties. If either is missing,
        /// the JObject indexer returns null and the ToString call throws; invalid JSON makes Parse
        /// throw. Otherwise it always returns true.
        /// </summary>
        public async Task<bool> WriteStringToFile_Exposed(string json_data)
        {
            JObject jsonObj = JObject.Parse(json_data);
            string fileName = jsonObj["fileName"].ToString();
            FMC_Toolbox.WriteStringToFile(jsonObj["content"].ToString(), fileName);
            return true;
        }

        /// <summary>
        /// Works like the file-name version but takes a "filePath" property, so the caller chooses
        /// the full destination.
        /// </summary>
        public async Task<bool> WriteStringToPath_Exposed(string json_data)
        {
            JObject jsonObj = JObject.Parse(json_data);
            string filePath = jsonObj["filePath"].ToString();
            FMC_Toolbox.WriteStringToPath(jsonObj["content"].ToString(), filePath);
            return true;
        }
        /// <summary>
        /// Preview counterpart of the organization export. It serializes the cached list directly,
        /// with no category-keyed wrapper, so the UI gets a bare JSON array.
        /// </summary>
        public async Task GetChangedDataByCategory_OrganizationGeneric(string category)
        {

            string jsonData;
            switch (category)
            {
                case "LayoutOrganization":
                    jsonData = JsonConvert.SerializeObject(LayoutOrganizationData, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new LayoutOrganizationContractResolver() });
                    break;
                case "ScriptOrganization":
                    jsonData = JsonConvert.SerializeObject(ScriptOrganizationData, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new ScriptOrganizationContractResolver() });
                    break;
                case "CustomMenuSetOrganization":
                    jsonData = JsonConvert.SerializeObject(CMSOrganizationData, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new CustomMenuSetOrganizationContractResolver() });
                    break;
                case "CustomMenuOrganization":
                    jsonData = JsonConvert.SerializeObject(CMOrganizationData, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new CustomMenuOrganizationContractResolver() });
                    break;
                default:
                    throw new Exception($"Invalid category sent to GetChangedDataByCategory_LayoutScriptOrganization -> {category}");
            }

            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DataPreviewDataSend, jsonData, null, -1));

            if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                FMC_Toolbox.WriteStringToFile(jsonData, "JSON_by_Category_EDITED.json");
            }
        }
        /// <summary>
        /// Unlike the graph export, this skips the change check and always sends the full OLD/NEW
        /// structure, even when nothing differs.
        /// </summary>
        public async Task GetChangedDataByCategory_GraphOrganization()
        {
            var categoryList = await BuildDataStructure_GraphOrganization();
            string jsonData = JsonConvert.SerializeObject(categoryList);

            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DataPreviewDataSend, jsonData, null, -1));

            if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                FMC_Toolbox.WriteStringToFile(jsonData, "JSON_by_Category_EDITED.json");
                FMC_Log.WriteLine("GetDataByCategory - Write to file");
            }
        }


        public async Task GetChangedDataByElement_OrganizationChildData(string id)
        {

            // Organization changes for one element id, sent as child preview data so the UI can
            // show them next to the parent list.
            FMC_LayoutObjectOrganizer organizer = new FMC_LayoutObjectOrganizer();


            var data = await organizer.GetLayoutObjectOrganizationChangesAsync(db, id);
            string jsonData = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new LayoutObjectOrganizationContractResolver() });

            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.ChildDataPreviewDataSend, jsonData, null, -1));

            if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                FMC_Toolbox.WriteStringToFile(jsonData, "JSON_For_Layout.json");
            }
        }


        /// <summary>
        /// Pull all the data in the table by a given category and send it to a desktop folder
        /// </summary>
        /// <param name="category"></param>
        public async void GetAllDataByCategory(string category)
        {
            // Sends every record in the category, whatever its change type, using the same event
            // as the changed-only preview. The method is async void, so callers cannot await its
            // completion.
            var st = new Stopwatch();
            st.Start();
            List<FMC_FileElement> listRecs = await db.GetAllRecordsByCategory(category);
            st.Stop();
            FMC_Log.WriteLine($"GetDataByCategory - Request Data - {st.ElapsedMilliseconds}ms");
            st.Restart();
            string jsonData = JsonConvert.SerializeObject(listRecs, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new ElementListContractResolver() });
            st.Stop();
            FMC_Log.WriteLine($"GetDataByCategory - Serialize - {st.ElapsedMilliseconds}ms");
            st.Restart();
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DataPreviewDataSend, jsonData, null, -1));
            st.Stop();
            FMC_Log.WriteLine($"GetDataByCategory - Send - {st.ElapsedMilliseconds}");
            if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                st.Restart();
                FMC_Toolbox.WriteStringToFile(jsonData, "JSON_by_Category_ALL.json");
                st.Stop();
                FMC_Log.WriteLine($"GetDataByCategory - Write to file - {st.ElapsedMilliseconds}");
            }
            FMC_Log.WriteLine("GetDataByCategory - Complete");
        }

        /// <summary>
        /// Method to handle population of detail window
        /// </summary>
        /// <param name="idList"></param>
        /// <param name="parentChild"></param>
        /// <returns></returns>
        public async Task GetDataByIDs(List<String> idList, string parentChild)
        {
            // Records are fetched one at a time in idList order, so the JSON array keeps the
            // caller's order.
            List<FMC_FileElement> recordList = new List<FMC_FileElement>();
            var st = new Stopwatch();
            st.Start();
            foreach (string id in idList)
            {
                FMC_FileElement rec = await db.GetRecordByID(id);
                recordList.Add(rec);
            }


            // NEW records with a connected element are swapped for that element. For example, ids
            // [a, c], where a is NEW and linked to OLD record b and c is OLD, become [b, c]. A NEW
            // record with no connection is kept as it is.
            if (parentChild == "CHILD")                                                 //Dumb hack to account for matches that went back to OLD after a NEW match
            {
                recordList = recordList.ConvertAll(obj =>
                {
                    if (obj.OldNew == "NEW")
                    {
                        if (obj.ConnectedElement != null)
                        {
                            return obj.ConnectedElement;
                        }
                        return obj;
                    }
                    return obj;
                });
            }

            // Annotation happens after the CHILD swap, so the swapped-in records are the ones that
            // get annotated.
            if (kPOPULATE_CHANGES_DURING_COMPARISON == false)
            {
                await dbAnnotator.ChangeElementsForFileElements(recordList);
            }

            st.Stop();
            FMC_Log.WriteLine($"GetDataByIDs - Request Data - {st.ElapsedMilliseconds}");
            st.Restart();
            string jsonData = JsonConvert.SerializeObject(recordList, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new ElementDetailContractResolver() });
            st.Stop();
            FMC_Log.WriteLine($"GetDataByIDs - Serialize - {st.ElapsedMilliseconds}");
            st.Restart();
            // Only PARENT and CHILD are accepted. Any other value throws, but only after the
            // records have been fetched and annotated.
            if (parentChild == "PARENT")
            {
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.DataDetailDataSend, jsonData, null, -1));
            }
            else if (parentChild == "CHILD")
            {
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.ChildDataDetailDataSend, jsonData, null, -1));
            }
            else
            {
                throw new Exception($"parentChild has unanticipated value -> {parentChild}");
            }
            st.Stop();
            FMC_Log.WriteLine($"GetDataByIDs - Send - {st.ElapsedMilliseconds}");
            if (kWRITE_JSON_TO_DESKTOP && RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                st.Restart();
                FMC_Toolbox.WriteStringToFile(jsonData, "JSON_by_Selected_IDs.json");
                st.Stop();
                FMC_Log.WriteLine($"GetDataByIDs - Write to file - {st.ElapsedMilliseconds}");
            }
            FMC_Log.WriteLine("GetDataByIDs - Complete");
        }

        #endregion

        #region Auto Update Methods

        public async Task<bool> GetAutoUpdateVersions()
        {
            FMC_Log.WriteLine("GetAutoUpdateVersions");
            FMC_LorrivikSparkle sparkle = new FMC_LorrivikSparkle();
            // The version list is sent as JSON in the message slot, the second string argument,
            // not in the data slot used by previews.
            List<FMC_SparkleVersion> versionList = await sparkle.checkForUpdates(true);//Fetch everything including older versions

            //Marshal result to json
            string jsonData = JsonConvert.SerializeObject(versionList, Newtonsoft.Json.Formatting.None);
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionListBroadcast, null, jsonData, -1));
            FMC_Log.WriteLine("GetAutoUpdateVersions - Complete");
            return true;
        }

        /// <summary>
        /// Keeps only versions strictly newer than the running one. With a current version of 1.2.0
        /// and a list of 1.1.0, 1.2.0 and 1.3.0, only 1.3.0 is returned; an equal version is
        /// excluded.
        /// </summary>
        public async Task<List<FMC_SparkleVersion>> GetMoreRecentVersionData()
        {
            FMC_Log.WriteLine("GetAutoUpdateVersions");
            FMC_LorrivikSparkle sparkle = new FMC_LorrivikSparkle();
            List<FMC_SparkleVersion> versionList = await sparkle.checkForUpdates(true);//Fetch everything including older versions

            var currentVersionObj = FMC_InfoPListReader.getVersionNumber().toVersion();
            List<FMC_SparkleVersion> retVersionList = versionList.FindAll(ver =>
                {
                    // CompareTo above zero means the candidate version sorts after the current
                    // version.
                    return ver.version.toVersion().CompareTo(currentVersionObj) > 0;
                });

            FMC_Log.WriteLine("GetAutoUpdateVersions - Complete");
            return retVersionList;
        }

        public async Task<bool> DownloadUpdateVersion(string url)        //infall to leave url param for now in the event we need to download a specific installer
        {                                                           //for example - from install version shown clicked in the version history and NOT from the header button
            FMC_Log.WriteLine("DownloadUpdateVersion");
            // A new updater replaces any earlier one, so a later install uses the most recent
            // download.
            updater = new FMC_LorrivikUpdate(url);
            // The processor's current handlers are added to the updater at this point, so download
            // progress reaches the same subscribers.
            updater.ProgressEventHandler += ProgressEventHandler;
            await updater.performDownload();
            FMC_Log.WriteLine("DownloadUpdateVersion - Complete");
            return true;
        }

        /// <summary>
        /// Depends on DownloadUpdateVersion having run on this instance; until then the updater
        /// field is null. Returns whatever result the updater reports.
        /// </summary>
        public bool ActuallyPerformInstall(string url)
        {
            FMC_Log.WriteLine("DownloadUpdateVersion");
            bool result = updater.ActuallyPerformInstall(url);
            FMC_Log.WriteLine("DownloadUpdateVersion - Complete");
            return result;
        }

        #endregion

        #region Export Methods

        public void ExportAllDataToCSV()
        {
            // Writes every table to CSV files in a fixed destination folder, whatever the current
            // platform.
            db.ExportAllDataToCSV("/Users/exampleuser/Desktop/FMC_EXPORT_FOLDER");
        }

        #endregion
    }
}
