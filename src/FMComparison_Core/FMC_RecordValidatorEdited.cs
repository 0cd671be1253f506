/*
 * Checks whether records that storage marks as edited really differ. It compares each record's
 * original and modified XML, removing more content at each stage when the settings say that
 * content doesn't matter. The constructor turns the settings' "changes" JSON into the
 * kI_DONT_CARE_* flags. ValidateEditedRecords must run CacheAllRenamedElements before
 * PeformBaselineValidation, because the caching is what fills the renamed* lists. Baseline
 * validation sends every Edit record through ValidateSingleRecord_COMPLEX, which stops at the
 * first stage where both documents match and stores its note and documents on the record. A second
 * pass then marks unedited parents as Edit when their detail element is edited.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Cache;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;

namespace FMComparison_Core
{
    /// <summary>
    /// Holds one set of flags, read by every record that ValidateSingleRecord_COMPLEX checks. A
    /// true kI_DONT_CARE_* flag switches on the stage that removes that content before the
    /// documents are compared again.
    /// </summary>
    public class FMC_RecordValidatorEdited
    {
        //
        // SETUP + Storage Variables
        //

        public FMC_DatabaseStorage databaseStorage;
        /// <summary>
        /// Kept so the settings stay reachable after construction; only its Payload is read, by
        /// SetIDontCarePropertiesFromSettings.
        /// </summary>
        private FMC_AdvancedConfigurationSettings advancedConfigurationSettings;

        //
        // Setable "Dont Care" properties for records
        //

        private bool kI_DONT_CARE_ABOUT_UUIDs;
        private bool kI_DONT_CARE_ABOUT_FMPIDs;
        private bool kI_DONT_CARE_ABOUT_MODIFICATION_COUNT;
        private bool kI_DONT_CARE_ABOUT_MODIFICATION_TIMESTAMP;
        private bool kI_DONT_CARE_ABOUT_MODIFICATION_USER;
        private bool kI_DONT_CARE_ABOUT_MODIFICATION_ACCOUNT;
        private bool kI_DONT_CARE_ABOUT_SCRIPT_STEP_OPTIONS;
        private bool kI_DONT_CARE_ABOUT_SCRIPT_STEP_COMMENTS;
        private bool kI_DONT_CARE_ABOUT_SCRIPT_STEP_WHITESPACE;
        private bool kI_DONT_CARE_ABOUT_ADDON_ANNOTATION;
        private bool kI_DONT_CARE_ABOUT_REBUILD_ANNOTATION;
        private bool kI_DONT_CARE_ABOUT_RELATIONSHIP_DRAG_DIRECTION;


        //
        // Renames
        //

        private List<FMC_FileElement> renamedTables;
        /// <summary>
        /// The renamed* lists stay null until CacheAllRenamedElements assigns them, so they are
        /// only filled once ValidateEditedRecords has started.
        /// </summary>
        private List<FMC_FileElement> renamedFields;
        private List<FMC_FileElement> renamedTableOccurrences;
        private List<FMC_FileElement> renamedCustomFunctions;
        private List<FMC_FileElement> renamedLayouts;
        private List<FMC_FileElement> renamedScripts;
        private List<FMC_FileElement> renamedValueLists;
        private List<FMC_FileElement> renamedDataSources;
        private List<FMC_FileElement> renamedThemes;
        private List<FMC_FileElement> renamedPrivilegeSets;
        private List<FMC_FileElement> renamedCustomMenuSets;

        /// <summary>
        /// This private flag is set to true here and in both branches of
        /// SetIDontCarePropertiesFromSettings, and no settings key changes it. So the ObjectList
        /// stage runs for every LayoutPart and LayoutObject record.
        /// </summary>
        private bool kI_DONT_CARE_ABOUT_CHILD_LAYOUT_OBJECTS = true;







        //
        // Setup
        //

        public FMC_RecordValidatorEdited(FMC_DatabaseStorage ds, FMC_AdvancedConfigurationSettings settings)
        {
            FMC_Log.WriteLine("-- Validator - StoreConnectionToDatabase");
            // The storage is stored first because validation and rename caching both query it
            // later.
            this.databaseStorage = ds;

            FMC_Log.WriteLine("-- Validator - StoreAdvancedSettings");
            this.advancedConfigurationSettings = settings;

            FMC_Log.WriteLine("-- Validator - SetRelevantPropertiesFromSettings");
            // Must run before any validation, since ValidateSingleRecord_COMPLEX reads the flags
            // it sets and never reloads them.
            SetIDontCarePropertiesFromSettings(advancedConfigurationSettings);

            FMC_Log.WriteLine("-- Validator - Setup Complete");
        }


        public void SetIDontCarePropertiesFromSettings(FMC_AdvancedConfigurationSettings advancedSettings)
        {
            // The (object) cast below makes the null test a plain reference check on the returned
            // token, so it is true only when the indexer gives back no token at all.
            var changesRaw = advancedSettings.Payload["changes"];
            if ((object)changesRaw == null)
            {
                FMC_Log.WriteLine("ERROR - SetRelevantPropertiesFromSettings received NULL json.");
                // With no "changes" object every stage flag is false, so only the always-on stages
                // run: raw, formatted, TagList, ChunkList, ObjectList, category-specific and
                // calculation.
                kI_DONT_CARE_ABOUT_UUIDs = false;
                kI_DONT_CARE_ABOUT_FMPIDs = false;
                kI_DONT_CARE_ABOUT_MODIFICATION_COUNT = false;
                kI_DONT_CARE_ABOUT_MODIFICATION_TIMESTAMP = false;
                kI_DONT_CARE_ABOUT_MODIFICATION_USER = false;
                kI_DONT_CARE_ABOUT_MODIFICATION_ACCOUNT = false;
                kI_DONT_CARE_ABOUT_SCRIPT_STEP_OPTIONS = false;
                kI_DONT_CARE_ABOUT_SCRIPT_STEP_COMMENTS = false;
                kI_DONT_CARE_ABOUT_SCRIPT_STEP_WHITESPACE = false;
                kI_DONT_CARE_ABOUT_ADDON_ANNOTATION = false;
                kI_DONT_CARE_ABOUT_REBUILD_ANNOTATION = false;
                kI_DONT_CARE_ABOUT_RELATIONSHIP_DRAG_DIRECTION = false;
                kI_DONT_CARE_ABOUT_CHILD_LAYOUT_OBJECTS = true;
            }
            else
            {
                // Each property name is a setting key and each value a bool; ToObject<bool> must
                // be able to convert the value, or the loop stops with an exception.
                JObject changes = (JObject)changesRaw;
                FMC_Log.WriteLine("-- -- Convert To List");
                var changeList = changes.Properties().ToList();

                // Flags whose keys are missing keep whatever value they already hold, which is
                // false for fields never assigned before.
                kI_DONT_CARE_ABOUT_CHILD_LAYOUT_OBJECTS = true;

                foreach (var change in changeList)
                {
                    string key = change.Name;
                    FMC_Log.WriteLine("-- -- -- Handling '" + key + "'");
                    bool value = change.Value.ToObject<bool>();
                    FMC_Log.WriteLine(String.Format("-- -- -- Setting to '{0}'", value));

                    // A setting of true means the content matters, so the flag is its opposite.
                    // For example, "uuid": false sets kI_DONT_CARE_ABOUT_UUIDs to true, which
                    // turns on the UUID stages.
                    bool invValue = (value == false ? true : false);

                    switch (key)
                    {
                        case "uuid":
                            kI_DONT_CARE_ABOUT_UUIDs = invValue;
                            break;
                        case "id":
                            kI_DONT_CARE_ABOUT_FMPIDs = invValue;
                            break;
                        case "meta_mod_count":
                            kI_DONT_CARE_ABOUT_MODIFICATION_COUNT = invValue;
                            break;
                        case "meta_mod_timestamp":
                            kI_DONT_CARE_ABOUT_MODIFICATION_TIMESTAMP = invValue;
                            break;
                        case "meta_mod_user":
                            kI_DONT_CARE_ABOUT_MODIFICATION_USER = invValue;
                            break;
                        case "meta_mod_account":
                            kI_DONT_CARE_ABOUT_MODIFICATION_ACCOUNT = invValue;
                            break;

                        case "script_comment":
                            kI_DONT_CARE_ABOUT_SCRIPT_STEP_COMMENTS = invValue;
                            break;
                        case "script_whitespace":
                            kI_DONT_CARE_ABOUT_SCRIPT_STEP_WHITESPACE = invValue;
                            break;
                        case "script_break":
                            kI_DONT_CARE_ABOUT_SCRIPT_STEP_OPTIONS = invValue;
                            break;

                        case "annotation_addon":
                            kI_DONT_CARE_ABOUT_ADDON_ANNOTATION = invValue;
                            break;
                        case "annotation_rebuild":
                            kI_DONT_CARE_ABOUT_REBUILD_ANNOTATION = invValue;
                            break;

                        // Both spellings set the same flag, so a payload that uses either key is
                        // honoured.
                        case "rel_drag_drection":
                        case "rel_drag_direction":
                            kI_DONT_CARE_ABOUT_RELATIONSHIP_DRAG_DIRECTION = invValue;
                            break;

                        default:
                            // Unknown keys are only logged, so one bad key doesn't stop the later
                            // keys from being applied.
                            FMC_Log.WriteLine("SetRelevantPropertiesUsingJSON - Unanticipated key -> " + key);
                            break;
                    }

                }
            }
        }








        // 
        // Validate edited records
        //

        public async Task ValidateEditedRecords()
        {
            // Awaited first so the renamed* lists are filled before any record is validated.
            await CacheAllRenamedElements();

            await PeformBaselineValidation();
        }



        async Task<bool> PeformBaselineValidation()
        {
            // Only records whose stored type is Edit are fetched; NoChange and NotEdited records
            // are handled in the second pass below.
            var editedRecords = await databaseStorage.GetAllRecordsByChangeType(ChangeType.Edit);
            FMC_Log.WriteLine("-------------------------------------------");
            FMC_Log.WriteLine(String.Format("Validating Records -> {0}", editedRecords.Count));

            FMC_Log.WriteLine("-- Edited Records");
            // Each record's lambda writes only to that record, but all of them read the shared
            // flags. The 10 passed here is the second argument to ParallelForEachAsync.
            await editedRecords.ParallelForEachAsync(async rec =>
            {
                if (rec.ChangeType == ChangeType.Edit)
                {
                    // The record's original and modified-matching XML go in, and the note plus the
                    // two documents to show come back from the first stage that matched.
                    var results = await ValidateSingleRecord_COMPLEX(rec.EntireXML, rec.EntireXML_ModifiedMatching, rec.Category, rec.FMP_ID);
                    rec.EntireXML_RemappedOriginal = results.oldDoc;
                    rec.EntireXML_RemappedModified = results.newDoc;
                    rec.CorrectionNote = results.CorrectionNote;
                    // The record's type is overwritten only when the result carries Edit or
                    // NotEdited; any other result type leaves the stored Edit in place.
                    if (results.ChangeType == ChangeType.Edit || results.ChangeType == ChangeType.NotEdited)
                    {
                        rec.ChangeType = results.ChangeType;
                    }
                }
                else
                {
                    rec.CorrectionNote = "No Change Required";
                }
            }, 10);

            FMC_Log.WriteLine("-- Check unedited for edited children");
            // These queries run after the first pass has finished, so they are made after the
            // edited records' types were rewritten.
            var uneditedRecords = await databaseStorage.GetAllRecordsByChangeType(ChangeType.NoChange);
            var notEditedRecords = await databaseStorage.GetAllRecordsByChangeType(ChangeType.NotEdited);
            uneditedRecords.AddRange(notEditedRecords);

            await uneditedRecords.ParallelForEachAsync(async rec =>
            {
                // A parent is promoted only when its DetailElement is present and has type Edit; a
                // null DetailElement leaves the record unchanged.
                if (rec.DetailElement != null && (rec.DetailElement.ChangeType == ChangeType.Edit))
                {
                    if (rec.ChangeType == ChangeType.NoChange || rec.ChangeType == ChangeType.NotEdited)
                    {
                        rec.ChangeType = ChangeType.Edit;
                        // Appending to a null note gives just the suffix, because C# string
                        // concatenation treats null as empty.
                        rec.CorrectionNote += " - Edited based upon child";
                    }
                }
            }, 10);

            uneditedRecords = null;

            FMC_Log.WriteLine("ValidateEditedRecords - DONE");
            return true;
        }


        /// <summary>
        /// Checks only the root UUID's timestamp and modification-count attributes, stopping at the
        /// first one that differs and leaving that note on the record.
        /// </summary>
        private async Task ValidateSingleRecord_UUIDonly(FMC_FileElement rec)
        {
            string origXML = rec.EntireXML;
            string modXML = rec.EntireXML_ModifiedMatching;

            XmlDocument origXMLDoc = await FMC_XMLManipulation.XMLParse(origXML);
            XmlDocument modXMLDoc = await FMC_XMLManipulation.XMLParse(modXML);


            if (ValueChanged(rec, origXMLDoc, modXMLDoc, "/*/UUID/@timestamp", "UUID-only - Modification timestamp changed")) { return; }
            if (ValueChanged(rec, origXMLDoc, modXMLDoc, "/*/UUID/@modifications", "UUID-only - Modification count changed")) { return; }

            rec.CorrectionNote = "No Change Required";
        }


        private bool ValueChanged(FMC_FileElement rec, XmlNode origXMLDoc, XmlNode modXMLDoc, string path, string changedMessage)
        {
            // Both values come from the same path, so the plain string comparison below decides
            // the result; two missing values compare equal.
            string origVal = origXMLDoc.stringForPath(path);
            string modVal = modXMLDoc.stringForPath(path);

            if (origVal != modVal)
            {
                rec.CorrectionNote = changedMessage;
                return true;
            }
            // Reached only when the values match, in which case the record is marked NotEdited
            // before returning false.
            rec.ChangeType = ChangeType.NotEdited;
            return false;
        }

        /// <summary>
        /// Runs an ordered set of stages. Each stage removes content from both parsed documents and
        /// compares them again, and the removals build on each other because the same two
        /// XmlDocument objects are changed in place. The first stage that finds a match names the
        /// note and stores reformatted documents. For example, two documents that differ only in a
        /// TagList and a timestamp attribute fail the TagList stage and match at the timestamp
        /// stage, if that flag is on, giving "Modification Timestamp Pulled".
        /// </summary>
        private async Task<FMC_RecordValidationResults> ValidateSingleRecord_COMPLEX(string origXML, string modXML, string category, string fmpID)
        {
            //
            // Setup
            //

            FMC_RecordValidationResults resultRec = new FMC_RecordValidationResults();

            string orig = origXML;
            string mod = modXML;

            // This is an exact string match on the raw XML, so identical input never reaches
            // parsing.
            if (await CheckForEquivalence(resultRec, orig, mod))
            {
                resultRec.CorrectionNote = "No Change Required";
                await UpdateRecord(resultRec, orig, mod);
                return resultRec;
            }

            // This stage counts a difference as formatting when it disappears once both strings go
            // through XMLReadWriteFormat.
            string origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(orig);
            string modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(mod);

            if (await CheckForEquivalence(resultRec, origFormatted, modFormatted))
            {
                resultRec.CorrectionNote = "Reformatted";
                await UpdateRecord(resultRec, origFormatted, modFormatted);
                return resultRec;
            }


            // Parsing starts from the raw strings, not the formatted ones, so every later stage
            // works on the original markup.
            XmlDocument origXMLDoc = await FMC_XMLManipulation.XMLParse(orig);
            XmlDocument modXMLDoc = await FMC_XMLManipulation.XMLParse(mod);



            //
            // Tag List 
            //

            await FMC_XMLManipulation.RemoveNodesByPath(origXMLDoc, "//TagList");
            // TagList nodes are removed at any depth. Like every stage below, the match stores
            // reformatted copies of the stripped documents, replacing the unformatted strings that
            // CheckForEquivalence stored.
            await FMC_XMLManipulation.RemoveNodesByPath(modXMLDoc, "//TagList");
            if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Taglist Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }

            //
            // Chunk List - XML Clipboard
            //

            await FMC_XMLManipulation.RemoveNodesByPath(origXMLDoc, "//ChunkList");
            // ChunkList removal builds on the TagList removal above, because both change the same
            // documents.
            await FMC_XMLManipulation.RemoveNodesByPath(modXMLDoc, "//ChunkList");
            if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "ChunkList Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml);  await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }



            // Only the id and UUID attributes of the listed reference elements are removed; the
            // reference elements and their other attributes stay for comparison.
            if (kI_DONT_CARE_ABOUT_REBUILD_ANNOTATION) {
                List<string> nodeNameSet = new List<string>(){
                    "BaseTableReference",
                    "TableOccurrenceReference",
                    "ScriptReference",
                    "DataSourceReference",
                    "FieldReference",
                    "LayoutReference",
                    "FontReference",
                    "ValueListReference",
                    "CustomFunctionReference",
                    "PrivilegeSetReference",
                    "CustomMenuReference",
                    "CustomMenuSetReference"
                };

                foreach (var nodeName in nodeNameSet)
                {
                    // The "//" prefix makes each path match that reference element at any depth in
                    // the document.
                    await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "//" + nodeName, "id");
                    await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "//" + nodeName, "id");

                    await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "//" + nodeName, "UUID");
                    await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "//" + nodeName, "UUID");                    
                }
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Rebuild Annotation properties Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }


            if (kI_DONT_CARE_ABOUT_CHILD_LAYOUT_OBJECTS) {
                // Removes every ObjectList at any depth in LayoutPart and LayoutObject records, so
                // child-object differences don't count for them.
                if (category == "LayoutPart" || category == "LayoutObject")
                {
                    await FMC_XMLManipulation.RemoveNodesByPath(origXMLDoc, "//ObjectList");
                    await FMC_XMLManipulation.RemoveNodesByPath(modXMLDoc, "//ObjectList");
                    if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "ObjectList Nodes Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
                }
            }

            if (kI_DONT_CARE_ABOUT_ADDON_ANNOTATION) {
                // Whole SourceUUID and OwnerID elements are removed, not just their text.
                await FMC_XMLManipulation.RemoveNodesByPath(origXMLDoc, "//SourceUUID");
                await FMC_XMLManipulation.RemoveNodesByPath(modXMLDoc, "//SourceUUID");

                await FMC_XMLManipulation.RemoveNodesByPath(origXMLDoc, "//OwnerID");
                await FMC_XMLManipulation.RemoveNodesByPath(modXMLDoc, "//OwnerID");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Addon Annotation nodes pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }


            if (kI_DONT_CARE_ABOUT_UUIDs)
            {
                // UUID elements are cleared first, using ClearNodesByPath rather than removal, and
                // the documents are compared before the broader UUID attribute removal runs.
                await FMC_XMLManipulation.ClearNodesByPath(origXMLDoc, "//UUID");
                await FMC_XMLManipulation.ClearNodesByPath(modXMLDoc, "//UUID");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "UUID Nodes Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml);  await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }

                // Then the UUID attribute is removed from every element that has one, so both
                // kinds of UUID are gone by the next comparison.
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "//*[@UUID]", "UUID");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "//*[@UUID]", "UUID");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "UUID properties Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml);  await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }


            // The whitespace and comment stages must run before the id attributes are removed
            // further down, because their XPath selects steps by @id="89" and would match nothing
            // afterwards.
            if (kI_DONT_CARE_ABOUT_SCRIPT_STEP_WHITESPACE && category == "ScriptReference")
            {
                // Selects id-89 steps whose Comment has no value attribute at all; steps whose
                // comments carry text are left for the comments stage.
                await FMC_XMLManipulation.RemoveNodesByPath(origXMLDoc, "/Script/ObjectList/Step[@id=\"89\" and ParameterValues/Parameter/Comment[not(@value)]]");
                await FMC_XMLManipulation.RemoveNodesByPath(modXMLDoc, "/Script/ObjectList/Step[@id=\"89\" and ParameterValues/Parameter/Comment[not(@value)]]");

                // Removing steps changes membercount and shifts later step indexes. For example,
                // one extra blank step gives 11 against 10 and pushes every later index up by one.
                // Dropping both attributes keeps those side effects from blocking a match.
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "/Script/ObjectList", "membercount");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "/Script/ObjectList", "membercount"); 
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "/Script/ObjectList/Step", "index");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "/Script/ObjectList/Step", "index");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Script Step Whitespace Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }

            if (kI_DONT_CARE_ABOUT_SCRIPT_STEP_COMMENTS && category == "ScriptReference")
            {
                // The XPath test @value!="" selects only steps that have a value attribute with
                // text, so the blank steps from the previous stage are not touched here.
                await FMC_XMLManipulation.RemoveNodesByPath(origXMLDoc, "/Script/ObjectList/Step[@id=\"89\" and ParameterValues/Parameter/Comment[@value!=\"\"]]");
                await FMC_XMLManipulation.RemoveNodesByPath(modXMLDoc, "/Script/ObjectList/Step[@id=\"89\" and ParameterValues/Parameter/Comment[@value!=\"\"]]");

                // The same membercount and index removal as in the whitespace stage, needed again
                // in case only this stage is turned on.
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "/Script/ObjectList", "membercount");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "/Script/ObjectList", "membercount"); 
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "/Script/ObjectList/Step", "index");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "/Script/ObjectList/Step", "index");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Script Step Comments Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }

            if (kI_DONT_CARE_ABOUT_FMPIDs)
            {
                // Removes the id attribute from every element. This repeats the reference-only
                // removal of the rebuild stage, but for the whole document.
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "//*[@id]", "id");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "//*[@id]", "id"); 
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "FileMaker ID properties Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }

            if (kI_DONT_CARE_ABOUT_MODIFICATION_COUNT)
            {
                // The four metadata stages below each remove one attribute from every element that
                // carries it, in the order count, timestamp, user name, account name.
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "//*[@modifications]", "modifications");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "//*[@modifications]", "modifications");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Modification Count Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }

            if (kI_DONT_CARE_ABOUT_MODIFICATION_TIMESTAMP)
            {
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "//*[@timestamp]", "timestamp");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "//*[@timestamp]", "timestamp");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Modification Timestamp Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }

            if (kI_DONT_CARE_ABOUT_MODIFICATION_USER) { 
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "//*[@userName]", "userName");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "//*[@userName]", "userName");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Modification User Name Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }

            if (kI_DONT_CARE_ABOUT_MODIFICATION_ACCOUNT) { 
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "//*[@accountName]", "accountName");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "//*[@accountName]", "accountName");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Modification Account Name Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }

            if (kI_DONT_CARE_ABOUT_SCRIPT_STEP_OPTIONS && category == "ScriptReference")
            {
                // Removes whole Options elements under script steps, including their children.
                await FMC_XMLManipulation.RemoveNodesByPath(origXMLDoc, "/Script/ObjectList/Step/Options");
                await FMC_XMLManipulation.RemoveNodesByPath(modXMLDoc, "/Script/ObjectList/Step/Options");
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Script Step Options node Pulled"; origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml); await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }


            // These formatted snapshots, taken after every flag-driven stage, are the documents
            // stored by every later exit, including the category-specific one.
            string origFormatted_RETAIN = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml);
            string modFormatted_RETAIN = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDoc.OuterXml);
            // This catches documents that became equal only once both stripped documents were
            // reformatted.
            if (await CheckForEquivalence(resultRec, origFormatted_RETAIN, modFormatted_RETAIN))
            {
                resultRec.CorrectionNote = "Final check found match";
                await UpdateRecord(resultRec, origFormatted_RETAIN, modFormatted_RETAIN);
                return resultRec;
            }


            // For these two categories, the index attribute is removed only from a root element
            // named CustomMenuItem.
            if (category == "CustomMenuItem" || category == "CustomMenuItemSeparator") {
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "/CustomMenuItem", "index");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "/CustomMenuItem", "index");
            }

            // A table occurrence's CoordRect child and height attribute are removed before the
            // next comparison.
            if (category == "TableOccurrence") {
                await FMC_XMLManipulation.RemoveNodesByPath(origXMLDoc, "/TableOccurrence/CoordRect");
                await FMC_XMLManipulation.RemoveNodesByPath(modXMLDoc, "/TableOccurrence/CoordRect");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(origXMLDoc, "/TableOccurrence", "height");
                await FMC_XMLManipulation.RemoveAttributeFromNodesByPath(modXMLDoc, "/TableOccurrence", "height");
            }

            // The comparison uses the documents after the category removals, but the stored
            // documents are the snapshots taken before them, so those still contain index,
            // CoordRect and height.
            if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDoc.OuterXml)) { resultRec.CorrectionNote = "Category-Specific Properties Pulled"; await UpdateRecord(resultRec, origFormatted_RETAIN, modFormatted_RETAIN); return resultRec; }



            //
            // Relationship - Reverse Direction
            //

            if (kI_DONT_CARE_ABOUT_RELATIONSHIP_DRAG_DIRECTION && category == "Relationship")
            {
                // This variable refers to the same XmlDocument as modXMLDoc, so the swaps below
                // stay in modXMLDoc for the calculation checks that follow.
                XmlDocument modXMLDocForRelationshipReversal = modXMLDoc;

                // The swap goes through a temporary name, FMC_LeftTable, so the two table elements
                // never have the same name halfway through. The field elements below are swapped
                // the same way.
                await FMC_XMLManipulation.RenameXMLNodeWithExplicitTargetLocation(modXMLDocForRelationshipReversal, modXMLDocForRelationshipReversal.nodeArrayForPath("//LeftTable"), "FMC_LeftTable", "../LeftTable");
                await FMC_XMLManipulation.RenameXMLNodeWithExplicitTargetLocation(modXMLDocForRelationshipReversal, modXMLDocForRelationshipReversal.nodeArrayForPath("//RightTable"), "LeftTable", "../UUID");
                await FMC_XMLManipulation.RenameXMLNodeWithExplicitTargetLocation(modXMLDocForRelationshipReversal, modXMLDocForRelationshipReversal.nodeArrayForPath("//FMC_LeftTable"), "RightTable", "../LeftTable");

                await FMC_XMLManipulation.RenameXMLNodeWithExplicitTargetLocation(modXMLDocForRelationshipReversal, modXMLDocForRelationshipReversal.nodeArrayForPath("//LeftField"), "FMC_LeftField", "../LeftField");
                await FMC_XMLManipulation.RenameXMLNodeWithExplicitTargetLocation(modXMLDocForRelationshipReversal, modXMLDocForRelationshipReversal.nodeArrayForPath("//RightField"), "LeftField", "../FMC_LeftField");
                await FMC_XMLManipulation.RenameXMLNodeWithExplicitTargetLocation(modXMLDocForRelationshipReversal, modXMLDocForRelationshipReversal.nodeArrayForPath("//FMC_LeftField"), "RightField", "../LeftField");

                // Swapping sides means each comparison operator must be flipped: A > B is the same
                // join as B < A. Any other type value is left as it is.
                foreach (XmlNode modPredicate in modXMLDocForRelationshipReversal.nodeArrayForPath("//JoinPredicate"))
                {
                    string p = modPredicate.attributeStringForName("type");
                    XmlAttribute a = (XmlAttribute)modPredicate.nodeFirstForPath("./@type");
                    switch (p)
                    {
                        case "Greater": a.Value = "Less"; break;
                        case "GreaterOrEqual": a.Value = "LessOrEqual"; break;
                        case "Less": a.Value = "Greater"; break;
                        case "LessOrEqual": a.Value = "GreaterOrEqual"; break;
                    }
                }

                // The original document is compared with the reversed modified document, and both
                // are stored reformatted.
                if (await CheckForEquivalence(resultRec, origXMLDoc.OuterXml, modXMLDocForRelationshipReversal.OuterXml)) { 
                    resultRec.CorrectionNote = "Relationship drag direction reversed"; 
                    origFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(origXMLDoc.OuterXml); 
                    modFormatted = await FMC_XMLManipulation.XMLReadWriteFormat(modXMLDocForRelationshipReversal.OuterXml); 
                    await UpdateRecord(resultRec, origFormatted, modFormatted); return resultRec; }
            }


            //
            // Field Calc Checks
            //

            var origCalcNodes = await FMC_XMLManipulation.ReadNodesByPath(origXMLDoc, "//Calculation/Text");
            var modCalcNodes = await FMC_XMLManipulation.ReadNodesByPath(modXMLDoc, "//Calculation/Text");

            // Different numbers of calculation nodes end validation here, with the retained
            // documents stored.
            if (origCalcNodes.Count != modCalcNodes.Count)
            {
                resultRec.CorrectionNote = ("Count of Calc nodes does not match");
                await UpdateRecord(resultRec, origFormatted_RETAIN, modFormatted_RETAIN);
                return resultRec;
            }

            // If the node lists are equal, nothing before this point matched and the calculations
            // are equal too, so the else branch returns "Still Edited - Final".
            if (!origCalcNodes.SequenceEqual(modCalcNodes))   // Same Order and Number of Elements
            {
                FMC_CalcStringCommentParser csh = new FMC_CalcStringCommentParser();
                // Stored first, so the returns inside the token loop below carry the documents too.
                await UpdateRecord(resultRec, origFormatted_RETAIN, modFormatted_RETAIN);
                for (int i = 0; i < origCalcNodes.Count; i++)
                {
                    var origCalc = origCalcNodes[i];
                    var modCalc = modCalcNodes[i];

                    // Each calculation text is split into typed tokens so the two can be compared
                    // token by token at the same positions.
                    List<FMC_ParsedCalcComponent> origCalcComponents = csh.streamParseFMPCalc(origCalc);
                    List<FMC_ParsedCalcComponent> modCalcComponents = csh.streamParseFMPCalc(modCalc);

                    // A different token count ends the check for the whole record at the first
                    // node where the counts differ.
                    if (origCalcComponents.Count != modCalcComponents.Count)
                    {
                        resultRec.CorrectionNote = ("Count of Calc tokens does not match for node " + i);
                        return resultRec;   // Node for Calculation count differ
                    }

                    for (int j = 0; j < origCalcComponents.Count; j++)
                    {
                        var origCalcComponent = origCalcComponents[j];
                        var modCalcComponent = modCalcComponents[j];

                        // Tokens with equal text are skipped; only the first token pair that
                        // differs decides the note.
                        if (origCalcComponent.text != modCalcComponent.text)
                        {
                            // A difference in a Logical token on either side is sent to the rename
                            // check, and validation returns either way, so later tokens and nodes
                            // are not examined.
                            if (origCalcComponent.type == FMC_CalcComponentType.Logical || modCalcComponent.type == FMC_CalcComponentType.Logical)
                            {
                                FMC_Log.WriteLine("Can we bring back into alignment?\n" + origCalcComponent.text + "\n" + modCalcComponent.text);

                                if (await CalculationTokensEqualAfterAccountingForRenames(origCalcComponent, modCalcComponent))
                                {
                                    FMC_Log.WriteLine(" -- Equivalent Calc");
                                }
                                else
                                {
                                    FMC_Log.WriteLine(" -- Different Calc");
                                    resultRec.CorrectionNote = ("Something logical does not match in node " + i + " (token " + j + ")");
                                    return resultRec;
                                }
                                return resultRec;
                            }
                            else
                            {
                                // A difference in a non-logical token ends validation at once,
                                // with the node and token positions in the note.
                                resultRec.CorrectionNote = ("Something non-logical does not match in node " + i + " (token " + j + ")");
                                return resultRec;
                            }
                        }
                    }

                }
                if (await XMLEqualAfterAccountingForRenames(origXMLDoc, modXMLDoc))
                {
                    FMC_Log.WriteLine(" -- Equivalent - XML");
                }
                else
                {
                    FMC_Log.WriteLine(" -- Different - XML");
                    resultRec.CorrectionNote = ("Metadata Renames Required");
                }

                // Reached when every token in every calculation node matched even though the node
                // lists were not equal; the record stays edited and the retained documents are
                // stored.
                FMC_Log.WriteLine("---- Metadata STILL DIFFERENT - " + category + " -> " + fmpID);
                resultRec.CorrectionNote = ("Still Edited");
                await UpdateRecord(resultRec, origFormatted_RETAIN, modFormatted_RETAIN);
                return resultRec;
            } else
            {
                resultRec.CorrectionNote = ("Still Edited - Final");
                await UpdateRecord(resultRec, origFormatted_RETAIN, modFormatted_RETAIN);
                return resultRec;
            }
        }


        /// <summary>
        /// Uses C# string equality, which is exact and ordinal, so whitespace, attribute order and
        /// case all count. On a match it marks the result NotEdited and stores the two compared
        /// strings.
        /// </summary>
        public async Task<bool> CheckForEquivalence(FMC_RecordValidationResults resultRec, string oldVal, string newVal) {
            if (oldVal == newVal) {
                resultRec.ChangeType = ChangeType.NotEdited;
                await UpdateRecord(resultRec, oldVal, newVal);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Stores the two strings on the result and returns true in every case; callers use it to
        /// set or overwrite the documents that will be shown.
        /// </summary>
        public async Task<bool> UpdateRecord(FMC_RecordValidationResults resultRec, string oldVal, string newVal){
            resultRec.oldDoc = oldVal;
            resultRec.newDoc = newVal;
            return true;
        }







        //
        // Empty functions for later expansion
        //

        private async Task<bool> CalculationTokensEqualAfterAccountingForRenames(FMC_ParsedCalcComponent origToken, FMC_ParsedCalcComponent modToken)
        {
            return false;
        }
        private async Task<bool> XMLEqualAfterAccountingForRenames(XmlNode origXMLDoc, XmlNode modXMLDoc)
        {
            return false;
        }




        public async Task<bool> Check()
        {
            return true;
        }







        //
        // Misc / Support
        //

        async Task CacheAllRenamedElements()
        {
            // The Stopwatch measures the whole set of lookups for the log line printed at the end.
            FMC_Log.WriteLine("CacheAllRenamedElements");
            Stopwatch st = new Stopwatch(); st.Start();

            // Each call runs its own storage query, so the same set of "OLD" records is fetched
            // once for each of the eleven categories.
            renamedTables                   = await RetrieveRenamedElements("BaseTable");
            renamedFields                   = await RetrieveRenamedElements("TableField");
            renamedTableOccurrences         = await RetrieveRenamedElements("TableOccurrence");
            renamedCustomFunctions          = await RetrieveRenamedElements("CustomFunction");
            renamedLayouts                  = await RetrieveRenamedElements("Layout");
            renamedScripts                  = await RetrieveRenamedElements("Script");
            renamedValueLists               = await RetrieveRenamedElements("ValueList");
            renamedDataSources              = await RetrieveRenamedElements("ExternalDataSource");
            renamedThemes                   = await RetrieveRenamedElements("Theme");
            renamedPrivilegeSets            = await RetrieveRenamedElements("PrivilegeSet");
            renamedCustomMenuSets           = await RetrieveRenamedElements("CustomMenuSet");

            st.Stop(); FMC_Log.WriteLine(String.Format("CacheAllRenamedElements - Done - {0}ms", st.ElapsedMilliseconds));

        }

        private async Task<List<FMC_FileElement>> RetrieveRenamedElements(string category)
        {
            // Gets every record that storage returns for "OLD", before the filter by category.
            var recs = await databaseStorage.GetAllRecordsByOldNew("OLD");
            // A record counts as renamed when its Name and NewName differ and its Category matches
            // exactly. For example, a BaseTable record with Name "Invoices" and NewName "Invoice"
            // is included, while one with both names null is not.
            List<FMC_FileElement> allRenamed = recs.FindAll(rec => rec.Name != rec.NewName && rec.Category == category);
            FMC_Log.WriteLine(String.Format(" -- RetrieveRenamedElements - {0} -> {1}", category, allRenamed.Count));
            return allRenamed;
        }



    }
}
