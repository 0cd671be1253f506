using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Diagnostics;
using Newtonsoft.Json;

namespace FMComparison_Core
{
    /// <summary>
    /// One instance holds all parse state; the element list and category counter are replaced at
    /// the start of each parse, while ImportantParents and CustomMenuDictionary live as long as the
    /// instance.
    /// </summary>
    public class FMC_XMLSlicer
    {

        /// <summary>
        /// Every progress percentage, status text, per-category count, configuration message and
        /// file-picker broadcast from the parse goes out through this event.
        /// </summary>
        public event EventHandler<FMC_ProgressEventArgs> ProgressEventHandler;

        /// <summary>
        /// Number of the final outer stage; catalog stages run from 1 to 23 and this value is
        /// assigned when the whole parse finishes, so the outer progress ends at its maximum.
        /// </summary>
        int kPROGRESS_OUTER_MAX = 24;
        /// <summary>
        /// Last whole-number percentage sent by updateProgressPctInner; it is not reset between
        /// stages, so a new stage only reports once its integer percentage differs from the last
        /// one sent.
        /// </summary>
        int ProgressInnerPrevious = 0;
        /// <summary>
        /// Separator placed between a parent name and a child's old name in OldName_Prepend, e.g. a
        /// field under table occurrence "Contacts" gets "Contacts:".
        /// </summary>
        string kPREPEND_CONCATENATION_CONSTANT = ":";

        /// <summary>
        /// Parents that detail records are later attached to, keyed by GenerateImportantParentID;
        /// custom functions and scripts are added here and found again by CustomFunctionCalc and
        /// ScriptReference elements.
        /// </summary>
        private Dictionary<string, FMC_FileElement> ImportantParents = new Dictionary<string, FMC_FileElement>();
        /// <summary>
        /// Custom menus keyed by FMP_ID, filled while the custom menu catalog is parsed and looked
        /// up by custom menu set references to flag menus that no longer exist.
        /// </summary>
        private Dictionary<string, FMC_FileElement> CustomMenuDictionary = new Dictionary<string, FMC_FileElement>();

        private FMC_XMLPrepper prepper = new FMC_XMLPrepper();
        private SYTERIACountedSet elementTypeTracker = new SYTERIACountedSet(); // no mutex required for counted set
        private List<FMC_FileElement> fileElementList = new List<FMC_FileElement>(); // no mutex required for returned list;

        private FMC_ProgressTracker progress = new FMC_ProgressTracker();
        /// <summary>
        /// Slices of these node names skip reading membercount and skip per-item inner progress;
        /// they run inside another stage (table occurrence notes, layout parts and objects), so
        /// tracking them would overwrite the inner counters that stage is using.
        /// </summary>
        private List<string> NodeNamesThatShouldNotTrackProgress = new List<string> { "TableOccurrenceNote", "TableOccurrence", "Part", "LayoutObject" };

        public FMC_XMLSlicer()
        {
            // The tracker needs the outer maximum before the first percentage is computed.
            progress.progressOuterMax = kPROGRESS_OUTER_MAX;
        }

        /// <summary>
        /// Moves to a new outer stage and clears the inner counters so the percentage reflects only
        /// the stage number; unlike the inner update, this always raises an event.
        /// </summary>
        private void updateProgressPctOuter(string oldNew, int stage)
        {
            progress.progressOuterCurrent = stage;
            progress.progressInnerMax = 0;
            progress.progressInnerCurrent = 0;

            double localProgressPercent = progress.calculateProgressPercent();

            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseProgressUpdate, oldNew, null, localProgressPercent));
        }

        /// <summary>
        /// Advances the inner counter within the current stage and raises an event only when the
        /// whole-number part changes, e.g. going from 41.2 to 41.9 sends nothing, but 41.9 to 42.1
        /// sends one update, which keeps the number of events per stage small.
        /// </summary>
        private void updateProgressPctInner(string oldNew, int stage)
        {
            progress.progressInnerCurrent = stage;

            double localProgressPercent = progress.calculateProgressPercent();
            int localOnlyIntegerPercent = (int)localProgressPercent;
            if (ProgressInnerPrevious != localOnlyIntegerPercent)
            {
                ProgressInnerPrevious = localOnlyIntegerPercent;
                FMC_Log.WriteLine($"---- {localProgressPercent}");
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseProgressUpdate, oldNew, null, localProgressPercent));
            }
        }

        /// <summary>
        /// Writes the text to the log and sends it as a status update; the progress value of -1
        /// marks the event as carrying no percentage.
        /// </summary>
        private void updateProgressMessage(string oldNew, string msg)
        {
            FMC_Log.WriteLine(msg);
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseStatusUpdate, oldNew, msg, -1));
        }

        /// <summary>
        /// Used at the start of each catalog stage: the stage percentage goes out first, then the
        /// status text.
        /// </summary>
        private void updateProgressPctAndMessage(string oldNew, int stage, string msg)
        {
            updateProgressPctOuter(oldNew, stage);
            updateProgressMessage(oldNew, msg);
        }

        /// <summary>
        /// Wraps the real parse in a Stopwatch and logs the elapsed time; the returned list is the
        /// same list the parse built.
        /// </summary>
        public async Task<List<FMC_FileElement>> ParseFMPXML2ForDiffAsync(string oldNew, string url)
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            List<FMC_FileElement> fileElements = await ParseFMPXML2ForDiff_TIMEDAsync(oldNew, url);
            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;
            FMC_Log.WriteLine($"FMC_XMLSlicer.ParseFMPXML2ForDiff() -> consumed {ts}");
            return fileElements;
        }


        /// <summary>
        /// Ends a parse that will not continue: the error code goes out as a configuration message,
        /// progress drops to 0, the status text is cleared, and the cancel broadcast is sent last.
        /// </summary>
        private void EjectFromParseEarly(string oldNew, string messageCode)
        {
            List<string> ejectMessages = new List<string>();
            ejectMessages.Add(messageCode);
            foreach (var msg in ejectMessages)
            {
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.ConfigurationMessageUpdate, null, msg, -1));
            }
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseProgressUpdate, oldNew, null, 0));
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseStatusUpdate, oldNew, "", -1));
            // Send the "Import Canceled" message last so that the cancel button can die
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FilePickerResponseBroadcast, oldNew, "EVENT_Import_Canceled - " + oldNew, -1));
        }

        // Must be async because is called by an async function
        // https://stackoverflow.com/questions/11065995/how-to-combine-system-io-file-readalllines-with-httpclient-to-read-text-file-fro
        public async Task<List<FMC_FileElement>> ParseFMPXML2ForDiff_TIMEDAsync(string oldNew, string url)
        {
            using XmlTextReader reader = new XmlTextReader(url);
            // With no resolver, the reader does not fetch external resources such as DTDs that the
            // document refers to.
            reader.XmlResolver = null;
            string localFMPFileName = "[UNDEFINED]";

            updateProgressPctOuter(oldNew, 1);
            updateProgressMessage(oldNew, "Parsing - Begin");

            // Both are replaced rather than cleared, so a list returned from an earlier parse is
            // left as it was.
            elementTypeTracker = new SYTERIACountedSet();
            fileElementList = new List<FMC_FileElement>();

            // Only element nodes are switched on; each catalog case calls ReadOuterXml, which
            // consumes the whole subtree, so nested elements are never seen by this switch and are
            // handled by the slicing helpers instead.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "FMPReport":
                            {
                                // A Database Design Report root is recognised only to report its
                                // metadata and then stop; the empty list is returned.
                                localFMPFileName = reader.GetAttribute("File");
                                prepper.FMPFileName = localFMPFileName;
                                // For this format the Version field carries the literal report
                                // label and Source carries the file's version attribute.
                                SendXMLSpecificFileMetadata(oldNew, "Database Design Report", reader.GetAttribute("version"), localFMPFileName, reader.GetAttribute("UUID"), reader.GetAttribute("locale"));
                                EjectFromParseEarly(oldNew, "___ERROR_DDR_FILE_" + oldNew + "___");
                                return fileElementList;
                            }
                        case "FMDynamicTemplate":
                            {
                                localFMPFileName = reader.GetAttribute("File");
                                prepper.FMPFileName = localFMPFileName;
                                SendXMLSpecificFileMetadata(oldNew, reader.GetAttribute("version"), reader.GetAttribute("Source"), localFMPFileName, reader.GetAttribute("UUID"), reader.GetAttribute("locale"));
                                EjectFromParseEarly(oldNew, "___ERROR_18_FILE_" + oldNew + "___");
                                return fileElementList;
                            }
                        case "FMSaveAsXML":
                        case "FMAdd_on":
                            {
                                // Save as XML and add-on roots go on to the catalogs only when
                                // their Source version converts to 19.0.0 or later; the continue
                                // applies to the while loop, so reading moves on to the next node.
                                localFMPFileName = reader.GetAttribute("File");
                                prepper.FMPFileName = localFMPFileName;
                                SendXMLSpecificFileMetadata(oldNew, reader.GetAttribute("version"), reader.GetAttribute("Source"), localFMPFileName, reader.GetAttribute("UUID"), reader.GetAttribute("locale"));
                                // Let 19+ files go
                                if (FMC_Extensions.toVersion(reader.GetAttribute("Source")) >= new Version(19, 0, 0))
                                    continue;
                                // Roots older than version 19 end the parse with the pre-19 error
                                // code and the empty list.
                                EjectFromParseEarly(oldNew, "___ERROR_PRE19_FILE_" + oldNew + "___");
                                return fileElementList;
                            }
                        case "BaseDirectoryCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 2, "Parsing Base Directory Catalog");
                                // If the catalog is not well-formed this returns an empty element
                                // of the same name, so the slice below finds no members and the
                                // stage ends with a count of zero.
                                string catalog2 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog2, "BaseDirectory");
                            }
                            break;
                        case "FileAccessCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 3, "Parsing File Access Catalog");
                                string catalog3 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                var retFIX = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog3, "Authorization");

                                // Authorizations are named from the CDATA text of their first
                                // Display element rather than the name the prepper assigned.
                                retFIX.ForEach(obj =>
                                {
                                    string nameForAccess = GetCDataContentForSingleSubNode(obj.EntireXML, "Display");
                                    obj.Name = nameForAccess;
                                });
                            }
                            break;
                        case "ExternalDataSourceCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 4, "Parsing External Data Sources");
                                string catalog4 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog4, "ExternalDataSource");
                            }
                            break;
                        case "BaseTableCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 5, "Parsing Base Tables");
                                string catalog5 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog5, "BaseTable");
                            }
                            break;
                        case "TableOccurrenceCatalog":
                            {
                              updateProgressPctAndMessage(oldNew, 6, "Parsing Table Occurrences");
                                string catalog6 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog6, "TableOccurrence");

                                RetrieveDescendentNodeByName(catalog6, "TableOccurrenceNotes", oldNew);
                                // Every LayoutObject inside the table occurrence catalog is sliced
                                // again under the key TableOccurrenceNote, so notes are counted
                                // and reported under their own category even though their XML
                                // nodes are layout objects.
                                await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog6, "LayoutObject", "TableOccurrenceNote");
                            }
                            break;
                        case "CustomFunctionsCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 7, "Parsing Custom Functions");
                                string catalog7 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                // Each custom function is registered as a parent here so that the
                                // matching calculation from the later CalcsForCustomFunctions
                                // catalog can be attached as its DetailElement.
                                var retFIX = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog7, "CustomFunction");
                                retFIX.ForEach(obj =>
                            {
                                    ImportantParents[GenerateImportantParentID(obj)] = obj;
                                });
                            }
                            break;
                        case "FieldsForTables":
                            {
                                updateProgressPctAndMessage(oldNew, 8, "Parsing Table Fields");
                                string catalog8 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                // Fields are parsed by a dedicated routine because each one must
                                // inherit the table reference that comes before it in the XML.
                                await ParseFieldsFromFieldsForTablesAsync(oldNew, catalog8);
                            }
                            break;
                        case "ValueListCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 9, "Parsing Value Lists");
                                string catalog9 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog9, "ValueList");
                            }
                            break;
                        case "RelationshipCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 10, "Parsing Relationships");
                                string catalog10 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                // Each relationship is renamed from its two table names, left in
                                // Name and right in Name2.
                                var retFIX = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog10, "Relationship");
                                retFIX.ForEach(obj =>
                                {
                                    ExtractTONamesFromRelationship(obj);
                                });
                            }
                            break;
                        case "CalcsForCustomFunctions":
                            {
                                updateProgressPctAndMessage(oldNew, 11, "Parsing Calculations For Custom Functions");
                                string catalog11 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                // Calculations are attached to custom functions registered in the
                                // earlier catalog; a calculation with no registered parent is only
                                // logged.
                                var retFIX = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog11, "CustomFunctionCalc");
                                retFIX.ForEach(obj =>
                                {
                                    AssociateWithImportantParent(obj);
                                });
                            }
                            break;
                        case "ScriptCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 12, "Parsing Scripts");
                                string catalog12 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                // Scripts are registered as parents so the step content parsed in
                                // the later StepsForScripts stage can be attached to them.
                                var retFIX = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog12, "Script");
                                retFIX.ForEach(obj =>
                                {
                                    ImportantParents[GenerateImportantParentID(obj)] = obj;
                                });

                        // These additional pushes allow the local disambiguation of scripts
                        var fetcheddef = "Script";
                                // The slice does not report Script counts itself, so they are sent
                                // here together with the folder, separator and marker categories
                                // the prepper may assign to items of this catalog.
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef, elementTypeTracker.CountForKey(fetcheddef)));
                                var fetcheddef19h = "ScriptFolder";
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef19h, elementTypeTracker.CountForKey(fetcheddef19h)));
                                var fetcheddef19s = "ScriptSeparator";
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef19s, elementTypeTracker.CountForKey(fetcheddef19s)));
                                var fetcheddef19m = "ScriptMarker";
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef19m, elementTypeTracker.CountForKey(fetcheddef19m)));
                            }
                            break;
                        case "ThemeCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 13, "Parsing Themes");
                                string canvas13 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, canvas13, "Theme");
                            }
                            break;
                        case "LayoutCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 14, "Parsing Layouts");
                                string canvas14 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                // The inner progress maximum set by this slice is replaced below
                                // by the number of layouts, because the layout loop is the part of
                                // this stage that reports progress.
                                var layouts14 = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, canvas14, "Layout");
                                updateProgressPctAndMessage(oldNew, 15, "Parsing Layout Parts and Layout Objects");
                                progress.progressInnerMax = layouts14.Count;
                                var ordinal = 0;
                                layouts14.ForEach(elem =>
                                {
                                    // Only items categorised as Layout have parts and objects;
                                    // other categories in the catalog are counted for progress but
                                    // not descended into.
                                    if (elem.Category == "Layout")
                                    {
                                        // Starts the part and object walk for this layout; the
                                        // loop moves to the next layout without waiting for it.
                                        LayoutObjectsForLayoutAsync(oldNew, elem); // runs in background
                                    }
                                    // Progress counts layouts handled, e.g. with 40 layouts,
                                    // layout 10 sets the inner counter to 10 of 40.
                                    updateProgressPctInner(oldNew, ++ordinal);
                                });

                                // These additional pushes allow the local disambiguation of layouts
                                var fetcheddef = "Layout";
                                // These counts are read when the loop ends, so LayoutPart and
                                // LayoutObject may not yet include objects from processing still
                                // running in the background.
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef, elementTypeTracker.CountForKey(fetcheddef)));
                                var fetcheddef19h = "LayoutFolder";
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef19h, elementTypeTracker.CountForKey(fetcheddef19h)));
                                var fetcheddef19s = "LayoutSeparator";
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef19s, elementTypeTracker.CountForKey(fetcheddef19s)));
                                var fetcheddef19m = "LayoutMarker";
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef19m, elementTypeTracker.CountForKey(fetcheddef19m)));
                                var fetcheddefpart = "LayoutPart";
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddefpart, elementTypeTracker.CountForKey(fetcheddefpart)));
                                var fetcheddefobject = "LayoutObject";
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddefobject, elementTypeTracker.CountForKey(fetcheddefobject)));
                            }
                            break;
                        case "PrivilegeSetsCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 16, "Parsing Privilege Sets");
                                string catalog16 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog16, "PrivilegeSet");
                            }
                            break;
                        case "ExtendedPrivilegesCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 17, "Parsing Extended Privileges");
                                string catalog17 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog17, "ExtendedPrivilege");
                            }
                            break;
                        case "AccountsCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 18, "Parsing Accounts");
                                string catalog18 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                var retFIX = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog18, "Account");
                                retFIX.ForEach(obj =>
                                {
                                    // Accounts are named from the text of their AccountName
                                    // element; one placeholder value is displayed as "[Guest]".
                                    var localName = GetTextContentForSingleSubNode(obj.EntireXML, "AccountName");
                                    obj.Name = localName == "[\uE002]" ? "[Guest]" : localName;
                                });
                            }
                            break;
                        case "StepsForScripts":
                            {
                                updateProgressPctAndMessage(oldNew, 19, "Parsing Script Steps");
                                string catalog19 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                // Step content is attached to scripts through ImportantParents, so
                                // it depends on the script catalog having been parsed first.
                                await ParseScriptContentsFromStepsForScriptsAsync(oldNew, catalog19);
                            }
                            break;
                        case "CustomMenuCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 20, "Parsing Custom Menus");
                                string catalog20 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                var retFIX = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog20, "CustomMenu");
                                retFIX.ForEach(menu =>
                                {
                                    // All menus are registered before any items are sliced, and
                                    // this dictionary is what the later custom menu set stage uses
                                    // to detect missing menus.
                                    CustomMenuDictionary[menu.FMP_ID] = menu;
                                });

                                // Items inside each menu are sliced from the menu's own XML and
                                // tied to it by FMP_ID_Parent and a "MenuName:" prefix on their
                                // old name; ForEach does not wait for these asynchronous lambdas.
                                retFIX.ForEach(async menu => {
                                    var menuName = menu.Name;
                                    List<FMC_FileElement> retFIX2 = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, menu.EntireXML, "CustomMenuItem");
                                    var menuFMP_ID = menu.FMP_ID;
                                    retFIX2.ForEach(item =>
                                    {
                                        item.FMP_ID_Parent = menuFMP_ID;
                                        item.OldName_Prepend = menuName + kPREPEND_CONCATENATION_CONSTANT;
                                    });
                                });
                            }
                            break;
                        case "CustomMenuSetCatalog":
                            {
                                updateProgressPctAndMessage(oldNew, 21, "Parsing Custom Menu Sets");
                                string catalog21 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                var retFIX = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, catalog21, "CustomMenuSet");
                                retFIX.ForEach(async menuSet => {
                                    // Each menu set's references are sliced from the set's XML and
                                    // given the set's FMP_ID as parent.
                                    List<FMC_FileElement> retFIX4 = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, menuSet.EntireXML, "CustomMenuReference");
                                    var menuSetFMP_ID = menuSet.FMP_ID;
                                    retFIX4.ForEach(item =>
                                    {
                                        item.FMP_ID_Parent = menuSetFMP_ID;
                                        var newName = item.FMP_ID;
                                        // A reference whose FMP_ID matches no menu registered in
                                        // the custom menu catalog is renamed and marked as broken.
                                        bool isReallyAMenu = CustomMenuDictionary.ContainsKey(newName);

                                        if (isReallyAMenu == false)
                                        {
                                            item.Name = "<Missing Menu>";
                                            item.IsBrokenReference = true;
                                        }
                                    });
                                });
                            }
                            break;
                        case "Metadata":
                            {
                                updateProgressPctAndMessage(oldNew, 22, "Parsing Metadata");
                                string metadata22 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                // File metadata becomes a single element with a fixed category, ID
                                // and name, so the two files being compared always pair on it; the
                                // hash lets a difference be detected without comparing the full
                                // XML.
                                FMC_FileElement currentFileElement = new FMC_FileElement();
                                currentFileElement.Category = "FileMetadata";
                                currentFileElement.FMP_ID = "FileMetadata";
                                currentFileElement.Name = "FileMetadata";
                                currentFileElement.EntireHash = FMC_Toolbox.MyHash(metadata22);
                                currentFileElement.EntireXML = metadata22;
                                currentFileElement.OldNew = oldNew;
                                currentFileElement.SourceFile = localFMPFileName;

                                RouteANewFileElement(currentFileElement);
                                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, "FileMetadata", elementTypeTracker.CountForKey("FileMetadata")));
                            }
                            break;
                        case "ModifyAction":
                            {
                                updateProgressPctAndMessage(oldNew, 23, "Parsing Modify Action");
                                string modifyAction23 = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                            }
                            break;
                    }
                }
            }

            // Reaching the end of the document sets the final stage so the outer progress ends at
            // its maximum.
            updateProgressPctOuter(oldNew, kPROGRESS_OUTER_MAX);
            updateProgressMessage(oldNew, "Parsing - Complete");

            return fileElementList;
        }

        /// <summary>
        /// Returns the outer XML of the current node and advances past it; on a read error it logs,
        /// sends a status message and the not-well-formed configuration code, and returns an empty
        /// element named after the category so callers can keep parsing.
        /// </summary>
        private string ReadOuterXmlWithErrors(XmlTextReader reader, string oldNew, string categoryForError)
        {
            try
            {
                return reader.ReadOuterXml();
            }
            catch (Exception e)
            { // Currently appears to be a .ReadOuterXml bug for certain FM XML output and nested file paths
                System.Console.WriteLine("Problem", e);
                updateProgressMessage(oldNew, "ERROR: XML for " + categoryForError + " is not well-formed.  This is a FileMaker Save as XML issue that you may or may not be able to resolve.");

                List<string> localMessages = new List<string>();
                localMessages.Add("___ERROR_NOT_WELL_FORMED_" + oldNew + "___");

                foreach (var msg in localMessages)
                {
                    ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.ConfigurationMessageUpdate, null, msg, -1));
                }

                // For example, with category "ScriptCatalog" the result is
                // "<ScriptCatalog></ScriptCatalog>", which parses cleanly and contains no members.
                return "<"+categoryForError+"></"+categoryForError+">";
            }
        }

        /// <summary>
        /// Turns the membercount attribute into a progress maximum: null or non-numeric text gives
        /// 0, e.g. "12" gives 12 and "abc" gives 0.
        /// </summary>
        private int ConvertMemberCountToInt(string memberCountString)
        {
            // Early release versions of 17+ lacked the membercount element!
            return (memberCountString == null) ? 0 : (int.TryParse(memberCountString, out int memberCount) == false ? 0 : memberCount);
        }


        /// <summary>
        /// True unless the node name appears in NodeNamesThatShouldNotTrackProgress.
        /// </summary>
        private bool ShouldTrackProgressForThisItem(string targetNodeName)
        {
            return NodeNamesThatShouldNotTrackProgress.Contains(targetNodeName) ? false : true;
        }
        /// <summary>
        /// Re-reads a catalog's XML and turns every element named elementNodeName into a prepared
        /// FMC_FileElement, in document order, numbering them from 1; alternateKey is passed to the
        /// prepper and, when not empty, is the category name used for the count update.
        /// </summary>
        private async Task<List<FMC_FileElement>> SliceCatalogIntoIndividualNodesForElementsAsync(string oldNew, string rawXML, string elementNodeName, string alternateKey = "")
        {
            List<FMC_FileElement> localFileElements = new List<FMC_FileElement>();

            var ordinal = 1;
            //https://docs.microsoft.com/en-us/dotnet/standard/data/xml/copying-xmlreader-input-to-a-string-writer-or-xmlwriter

            using (var stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);
                if (ShouldTrackProgressForThisItem(elementNodeName))
                {
                    // The first node read is taken to be the catalog root, whose membercount sets
                    // the inner maximum; untracked slices leave this first node to the loop below.
                    reader.Read();
                    var memberCountString = reader.GetAttribute("membercount");
                    var memberCount = ConvertMemberCountToInt(memberCountString);
                    progress.progressInnerMax = memberCount;
                    progress.progressInnerCurrent = 0;
                    updateProgressPctInner(oldNew, progress.progressInnerCurrent);
                }

                // Matches can be at any depth, but ReadOuterXml consumes each match, so a
                // same-named element nested inside a match is not sliced separately.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == elementNodeName)
                    {
                        // A match that fails to read comes back as an empty element and is still
                        // prepared and added.
                        string gatheredNodeXML = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);

                        if (ShouldTrackProgressForThisItem(elementNodeName))
                        {
                            updateProgressPctInner(oldNew, ordinal);
                        }

                        // The ordinal gives the prepper the member's position within this slice.
                        FMC_FileElement currentFileElement = await prepper.PrepNodeWithNameAndIDAsync(oldNew, gatheredNodeXML, elementNodeName, alternateKey, ordinal);

                        //https://www.filemaker.com/help/18/fmp/en/index.html#page/FMP_Help/xml-semantic-card-layout.html#ww204358
                        // The UUID attribute is supported only if the file is saved using FileMaker 14 or later.

                        if (elementNodeName == "CustomFunctionCalc")
                        {
                            // Custom function calculations take their ID, name and UUID from the
                            // CustomFunctionReference they contain, which is what lets them
                            // produce the same parent key as the custom function.
                            await GetUUIDFromElement_CalcsForCustomFunctions(currentFileElement);
                        }
                        else
                        {
                            // Other members take the UUID from the UUID child of their root
                            // element.
                            currentFileElement.FMP_UUID = await GetUUIDFromElement(gatheredNodeXML);
                        }
                        ordinal++;

                        localFileElements.Add(currentFileElement);
                        RouteANewFileElement(currentFileElement);
                    }
                }
            }
            // Counts are sent under alternateKey when one is given, e.g. table occurrence notes
            // are counted as TableOccurrenceNote rather than LayoutObject.
            var fetched = alternateKey != "" 
                          ? alternateKey // special case for textual content of TO's (uses different type designation than the TO itself - LayoutObject vs TableOccurrence)
                          : elementNodeName;
            // Counts for these four categories are sent by the layout and script stages instead,
            // once all related categories are known.
            if (fetched != "Layout" && fetched != "Script" && fetched != "LayoutPart" && fetched != "LayoutObject") // we do his for TO, BT, etc
            {
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetched, elementTypeTracker.CountForKey(fetched)));
            }
            return localFileElements;
        }


        /// <summary>
        /// Returns the first text node that follows the first element named elementNodeName, or an
        /// empty string if none is found; if that element has no text of its own, the next text
        /// anywhere after it is returned.
        /// </summary>
        private string GetTextContentForSingleSubNode(string rawXML, string elementNodeName)
        {
            string retval = "";
            bool hasFoundTarget = false;

            using (var stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // Only the element name is checked, so the first element with that
                            // name at any depth is the one used.
                            if (reader.Name == elementNodeName)
                                hasFoundTarget = true;
                            break;
                        case XmlNodeType.Text:
                            if (hasFoundTarget)
                            {
                                retval = reader.Value;
                                hasFoundTarget = false;
                                return retval;
                            }
                            break;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Same search as GetTextContentForSingleSubNode but looks for a CDATA section instead of a
        /// text node.
        /// </summary>
        private string GetCDataContentForSingleSubNode(string rawXML, string elementNodeName)
        {
            string retval = "";
            bool hasFoundTarget = false;

            using (var stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);

                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == elementNodeName)
                                hasFoundTarget = true;
                            break;
                        case XmlNodeType.CDATA:
                            if (hasFoundTarget)
                            {
                                retval = reader.Value;
                                hasFoundTarget = false;
                                return retval;
                            }
                            break;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Sets Name and Name2 to the left and right table names of a relationship and throws if
        /// the relationship XML cannot be parsed.
        /// </summary>
        private async Task<bool> ExtractTONamesFromRelationship(FMC_FileElement elem)
        {
            XmlDocument xDoc = await FMC_XMLManipulation.XMLParse(elem.EntireXML);
            if (xDoc != null)
            {
                // v17 uses the occurrence names; version <= 12 uses the base table name
                string xLeftFirstN = xDoc.stringForPath("./Relationship/LeftTable/@name");
                string xRightFirstN = xDoc.stringForPath("./Relationship/RightTable/@name");
                string xLeftSecondN = xDoc.stringForPath("./Relationship/LeftTable/TableOccurrenceReference/@name");
                string xRightSecondN = xDoc.stringForPath("./Relationship/RightTable/TableOccurrenceReference/@name");

                // If the pathed names are there, use them, otherwise set them based on the occurrence value
                if (xLeftSecondN != "" && xRightSecondN != "")
                {
                   // Both nested TableOccurrenceReference names must be non-empty to be used; if
                   // either is empty, both sides fall back to the name attributes on LeftTable and
                   // RightTable.
                   elem.Name = xLeftSecondN;
                   elem.Name2 = xRightSecondN;
                }
                else
                {
                    elem.Name = xLeftFirstN;
                    elem.Name2 = xRightFirstN;
                }

                return true;
            }
            throw new Exception("XML parse fail for single relationship");
        }

        /// <summary>
        /// Returns the text of the UUID element directly under the root of the given XML.
        /// </summary>
        private async Task<string> GetUUIDFromElement(string rawXML)
        {
            XmlDocument xDoc = await FMC_XMLManipulation.XMLParse(rawXML);
            return xDoc.stringForPath("/*/UUID");
        }

        /// <summary>
        /// Looks for the first CustomFunctionReference and, if found, replaces the element's ID,
        /// name and UUID with its attributes and returns true; otherwise the element keeps the
        /// prepper's values and false is returned.
        /// </summary>
        private async Task<bool> GetUUIDFromElement_CalcsForCustomFunctions(FMC_FileElement elem)
        {
            // https://docs.microsoft.com/en-us/dotnet/standard/data/xml/copying-xmlreader-input-to-a-string-writer-or-xmlwriter
            using (var stream = FMC_Toolbox.GenerateStreamFromString(elem.EntireXML))
                {
                XmlTextReader reader = new XmlTextReader(stream);
                if(reader.ReadToFollowing("CustomFunctionReference"))
                {
                    var functionID = reader.GetAttribute("id");
                    var functionName = reader.GetAttribute("name");
                    var functionUUID = reader.GetAttribute("UUID");
                    elem.FMP_ID = functionID;
                    elem.Name = functionName;
                    elem.FMP_UUID = functionUUID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every element produced by the parse passes through here, so the category counts sent in
        /// count updates match what is in fileElementList.
        /// </summary>
        private void RouteANewFileElement(FMC_FileElement currentFileElement)
        {
            fileElementList.Add(currentFileElement);
            elementTypeTracker.Append(currentFileElement.Category); // what is the type
        }

        /// <summary>
        /// Sends the file-level attributes as a JSON object in a file-picker broadcast; the UUID
        /// field holds oldNew, so the two sides of a comparison can be told apart.
        /// </summary>
        private void SendXMLSpecificFileMetadata(string oldNew, string version, string source, string file, string uuid, string locale)
        {
            // Keep the top level of a FileMaker Save As XML file as arbitrary -> Because this is for individual files, UUID is meaningless
            var val = new { Version = version, Source = source, Locale = locale, File = file, UUID = oldNew };
            var valAsJSON = JsonConvert.SerializeObject(val);
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FilePickerResponseBroadcast, oldNew, valAsJSON, -1));
        }

        //Since: V17
        //https://www.filemaker.com/help/18/fmp/en/index.html#page/FMP_Help/xml-step.html#ww1147780
        public async Task ParseScriptContentsFromStepsForScriptsAsync(string oldNew, string rawXML)
        {
            // Walks StepsForScripts and hands each Script node to the populate routine, with inner
            // progress driven by the membercount on the root.
            using (var stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);
                reader.Read();
                var memberCountString = reader.GetAttribute("membercount");
                var memberCount = ConvertMemberCountToInt(memberCountString);
                progress.progressInnerMax = memberCount;
                progress.progressInnerCurrent = 0;
                updateProgressPctInner(oldNew, progress.progressInnerCurrent);
                // The counter is reported before it is incremented, so the first script reports 0
                // and the last reports one less than the number of scripts.
                int ordinal = 0;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Script":
                                {
                                    string scriptNode = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                    await ParseScriptContentFromStepsForScripts_PopulateAsync(oldNew, scriptNode);
                                    updateProgressPctInner(oldNew, ordinal);
                                    ordinal++;
                                }
                                break;
                        }
                    }
                }
            }
            // ScriptReference elements are counted only after all scripts in the catalog have been
            // handled.
            var fetcheddef = "ScriptReference";
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef, elementTypeTracker.CountForKey(fetcheddef)));
        }

        /// <summary>
        /// Builds one ScriptReference element from a script's step XML and attaches it to the
        /// registered script as that script's DetailElement; only the first ScriptReference in the
        /// XML is used.
        /// </summary>
        public async Task ParseScriptContentFromStepsForScripts_PopulateAsync(string oldNew, string rawXML)
        {
            string scrID = "";
            string scrUUID = "";
            string scrName = "";

            using (var stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "ScriptReference":
                                {
                                    scrID = reader.GetAttribute("id");
                                    scrName = reader.GetAttribute("name");
                                    scrUUID = reader.GetAttribute("UUID");
                                    // The whole script XML, not just the reference node, is
                                    // prepared, so the element's content covers all of the
                                    // script's steps.
                                    FMC_FileElement currentFileElement = await prepper.PrepNodeWithNameAndIDAsync(oldNew, rawXML, "ScriptReference");
                                    currentFileElement.FMP_ID_Parent = scrID;
                                    currentFileElement.FMP_UUID = scrUUID;
                                    currentFileElement.Name_Parent = scrName;
                                    RouteANewFileElement(currentFileElement);
                                    // The parent key is built from the prepared element's UUID, ID
                                    // and Name, so it matches a registered script only when these
                                    // equal the script's own values.
                                    AssociateWithImportantParent(currentFileElement);
                                    return;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a key from UUID, ID and name joined by "*", e.g. UUID "A1", ID "12" and name
        /// "Startup" give "A1*12*Startup".
        /// </summary>
        private string GenerateImportantParentID(FMC_FileElement elem)
        {
            return elem.FMP_UUID + "*" + elem.FMP_ID + "*" + elem.Name;
        }

        /// <summary>
        /// Sets the child as DetailElement of the parent with the same key; a child with no
        /// matching parent is logged and otherwise left unattached.
        /// </summary>
        private void AssociateWithImportantParent(FMC_FileElement child)
        {
            string localImportantParentID = GenerateImportantParentID(child);
            if (ImportantParents.ContainsKey(localImportantParentID))
            {
                // A later child with the same key replaces an earlier one.
                ImportantParents[localImportantParentID].DetailElement = child;
            }
            else
            {
                FMC_Log.WriteLine("ERROR - Could not associate " + child.Category + " with parent -> " + child.FMP_UUID);
            }

        }

        /// <summary>
        /// Parse for specific TO-Field associations (does NOT grab base table fields - just explicit TO-Field associations!)
        /// </summary>
        /// <param name="oldNew"></param>
        /// <param name="rawXML"></param>
        public async Task ParseFieldsFromFieldsForTablesAsync(string oldNew, string rawXML)
        {
            // Table context from the most recent TableOccurrenceReference or BaseTableReference;
            // fields that appear before any reference get empty parent values.
            string toID = "";
            string toName = "";

            using (var stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "TableOccurrenceReference":
                            case "BaseTableReference":
                                {
                                    // Each reference element sets the table context for the Field
                                    // elements that follow it, until the next reference.
                                    toID = reader.GetAttribute("id");
                                    toName = reader.GetAttribute("name");
                                }
                                break;
                            case "Field":
                                {
                                    // Reading the field's outer XML consumes its subtree, so any
                                    // table reference nested inside a field does not change the
                                    // table context.
                                    string fieldNode = ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                                    FMC_FileElement currentFileElement = await prepper.PrepNodeWithNameAndIDAsync(oldNew, fieldNode, "Field", "TableField");
                                    currentFileElement.FMP_UUID = await GetUUIDFromElement(fieldNode);
                                    currentFileElement.FMP_ID_Parent = toID;
                                    currentFileElement.Name_Parent = toName;
                                    // For example, with table "Invoices" this is "Invoices:",
                                    // which sets apart fields that share a name in different
                                    // tables.
                                    currentFileElement.OldName_Prepend = toName + kPREPEND_CONCATENATION_CONSTANT;
                                    RouteANewFileElement(currentFileElement);
                                }
                                break;
                        }
                    }
                }
            }
            var fetcheddef = "TableField";
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.FileParseCountUpdate, oldNew, fetcheddef, elementTypeTracker.CountForKey(fetcheddef)));
        }

        #region "XML node manipulation - LayoutObjectsForLayout & RetrieveDescendentNodeByName"

        /// <summary>
        /// Returns the outer XML of the first element named targetNode, the root included, or an
        /// empty string if none is found or reading fails.
        /// </summary>
        public string RetrieveDescendentNodeByName(string rawXML, string targetNode, string oldNew)
        {
            using (var stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == targetNode)
                    {
                        return ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Like RetrieveDescendentNodeByName but matches any of several names and always skips the
        /// first element, so the root itself is never returned even if its name is in the list.
        /// </summary>
        public string RetrieveDescendentNodeByNames(string rawXML, List<string> targetNodes, string oldNew)
        {
            using (var stream = FMC_Toolbox.GenerateStreamFromString(rawXML))
            {
                XmlTextReader reader = new XmlTextReader(stream);
                bool isItemOne = true;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // isItemOne becomes false after the first element, so from the second
                        // element onward the first name in targetNodes is returned.
                        if (targetNodes.Contains(reader.Name) && !isItemOne)
                        {
                            return ReadOuterXmlWithErrors(reader, oldNew, reader.Name);
                        }
                        isItemOne = false;
                    }
                }
            }
            return "";
        }

        #endregion

        //Layout > Part List (Parts) > Object List (Part) > Object List (LayoutObject) > recursion to grandchild
        private async Task<List<FMC_FileElement>> LayoutObjectsForLayoutAsync(string oldNew, FMC_FileElement elem)
        {
            List<FMC_FileElement> localFileElements = new List<FMC_FileElement>();
            // The layout's FMP_ID becomes the FMP_ID_Parent of every part and, through the
            // recursion, of every object on the layout.
            var layoutID = elem.FMP_ID; // also the parent ID
            // Parts are sliced only from the PartsList; a layout without one produces no parts or
            // objects.
            string backgroundPartsXML = RetrieveDescendentNodeByName(elem.EntireXML, "PartsList", oldNew);
            if (backgroundPartsXML != "")
            {
                var prepped = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, backgroundPartsXML, "Part", "LayoutPart");
                prepped.ForEach(part =>
                {
                    part.FMP_ID_Parent = layoutID;
                    // Each part gets a new GUID as LO_ID so objects can point to it through
                    // LO_ID_Parent; the GUID differs on every parse.
                    part.LO_ID = Guid.NewGuid().ToString();
                    ProcessLayoutObjectsRecursivelyAsync(oldNew, part); // runs in background
                }); // ... do layout objects to overlay all these parts
            }
            return localFileElements;
        }

        /// <summary>
        /// Walks one level of the layout object tree below elem and recurses into each child; the
        /// returned list stays empty because results reach callers only through fileElementList.
        /// </summary>
        private async Task<List<FMC_FileElement>> ProcessLayoutObjectsRecursivelyAsync(string oldNew, FMC_FileElement elem)
        {
            List<FMC_FileElement> localFileElements = new List<FMC_FileElement>();

            var layoutObjectListCandidateContent = RetrieveDescendentNodeByNames(elem.EntireXML, new List<string> { "ObjectList", "PopoverPanel" }, oldNew); // but ignore the ObjectList node that contains the entire set since that is the original element
            if (layoutObjectListCandidateContent != "")
            {
                // If the XML fetched begins with PopoverPanel, then treat it as a PopoverPanel Element and return it as such
                string trimmedXML = layoutObjectListCandidateContent.Trim();
                // When the first candidate is a popover panel, the panel itself becomes an element
                // and the recursion then looks for the ObjectList inside it.
                if (trimmedXML.StartsWith("<PopoverPanel"))
                {
                    FMC_FileElement currentFileElement = await prepper.PrepNodeWithNameAndIDAsync(oldNew, trimmedXML, "PopoverPanel", "LayoutObject");
                    currentFileElement.FMP_UUID = await GetUUIDFromElement(trimmedXML);
                    // The layout ID is passed down unchanged, while LO_ID and LO_ID_Parent link
                    // the new node to elem, e.g. layout 7, part LO_ID g1, then an object with
                    // LO_ID g2 and LO_ID_Parent g1, both with FMP_ID_Parent 7.
                    currentFileElement.FMP_ID_Parent = elem.FMP_ID_Parent;
                    currentFileElement.LO_ID = Guid.NewGuid().ToString();
                    currentFileElement.LO_ID_Parent = elem.LO_ID;
                    currentFileElement.Name = await GetNameForLayoutObject(currentFileElement);

                    localFileElements.Add(currentFileElement);
                    RouteANewFileElement(currentFileElement);
                    // Only one candidate list is handled per element, the first ObjectList or
                    // PopoverPanel below its root.
                    ProcessLayoutObjectsRecursivelyAsync(oldNew, currentFileElement);
                }
                else
                {
                    // Otherwise, treat it as a normal ObjectList on a Layout/Tab/Popover
                    var retFIX = await SliceCatalogIntoIndividualNodesForElementsAsync(oldNew, layoutObjectListCandidateContent, "LayoutObject");
                    // Slicing the ObjectList returns only its outermost LayoutObjects; objects
                    // nested inside groups, tabs or slides are reached when the recursion is
                    // called on each of them.
                    retFIX.ForEach(async lo => {
                        lo.FMP_ID_Parent = elem.FMP_ID_Parent;
                        lo.LO_ID = Guid.NewGuid().ToString();
                        lo.LO_ID_Parent = elem.LO_ID;
                        lo.Name = await GetNameForLayoutObject(lo);
                        ProcessLayoutObjectsRecursivelyAsync(oldNew, lo); // runs in background
                    });
                }
            }
            return localFileElements;
        }


        /// <summary>
        /// Builds a readable label for a layout object from its type, optional name and details
        /// chosen by its OrganizationRowType; returns an empty string for a null element.
        /// </summary>
        private async Task<string> GetNameForLayoutObject(FMC_FileElement elem)
        {
            if (elem == null)
                return "";

            XmlDocument xNode = await FMC_XMLManipulation.XMLParse(elem.EntireXML);
            // From Technical White Paper as of v18...
            //------------------------------------------------
            // Missing
            // LayoutObject types not available for scripting or not yet supported are listed below with their type names:
            // “ButtonBar” - A button bar object.
            // “CurveControl” - A layout object on iOS used to represent a curve for payments or interest.
            // “ProductSlot” - A layout object on iOS as an image placeholder for the barcodes using the products of the stores.
            // “Tooltip” - Represents the active tooltip in Layout mode.
            // “Unknown” - Unknown object type.

            string layoutObjectName = xNode.stringForPath("/LayoutObject/@type");

            // A name, when present, is shown in parentheses, e.g. type "Field" with name "Total"
            // gives "Field (Total)".
            var subName = xNode.stringForPath("/LayoutObject/@name");
            var detailsSubName = subName == ""
                ? ""
                : " ("+  subName + ")";

            var detailsNoPop = layoutObjectName + detailsSubName;
            // Default label is type, name and ID, e.g. "Text - 42"; it is kept for any type the
            // switch does not handle.
            string retVal = detailsNoPop + " - " + elem.FMP_ID;

            // The type comes from the element rather than the XML type attribute read above; the
            // switch only decides which extra details are appended.
            OrganizationRowType objType = elem.GetLayoutObjectType();
            switch (objType)
            {
                // WTP doesn't support buttons bars, alas (but it does support popovers preceding)
                //Contains Groups: PopoverButton, Button
                case OrganizationRowType.LayoutButton:
                case OrganizationRowType.LayoutPopoverButton: // v18 missing from technical white paper
                    {
                        // The label path covers both styled label text and a calculated label.
                        var buttonLabel = xNode.stringForPath("/LayoutObject/*/Label/Text/StyledText/Data | /LayoutObject/*/Label/Calculation/Text");
                        var buttonPerformScript = xNode.stringForPath("/LayoutObject/*/action/Step/@name");
                        var callsScriptByReference = xNode.stringForPath("/LayoutObject/*/action/ScriptReference/@name");
                        // A Perform Script step name takes precedence over a direct script
                        // reference; with neither, only the label is added.
                        if (buttonPerformScript != "")
                            retVal = detailsNoPop + " - " + buttonLabel + " - " + buttonPerformScript;
                        else if (callsScriptByReference != "")
                            retVal = detailsNoPop + " - " + buttonLabel + " - " + callsScriptByReference;
                        else
                            retVal = detailsNoPop + " - " + buttonLabel;
                    }
                    break;

                case OrganizationRowType.LayoutGroup:
                case OrganizationRowType.LayoutGroupedButton:
                    {
                        // Groups report how many members their ObjectList has, e.g. "Group - 3
                        // objects - Open Invoice" when a script step is attached.
                        var groupedMembership = xNode.stringForPath("/LayoutObject/*/ObjectList/@membercount");
                        var buttonPerformScript1 = xNode.stringForPath("/LayoutObject/*/action/Step/@name");
                        var callsScriptByReference1 = xNode.stringForPath("/LayoutObject/*/action/ScriptReference/@name");
                        if (buttonPerformScript1 != "")
                            retVal = detailsNoPop + " - " + groupedMembership + " objects - " + buttonPerformScript1;
                        else if (callsScriptByReference1 != "")
                            retVal = detailsNoPop + " - " + groupedMembership + " objects - " + callsScriptByReference1;
                        else
                            retVal = detailsNoPop + " - " + groupedMembership + " objects";
                    }
                    break;

                case OrganizationRowType.LayoutButtonBar:
                    {
                        // Button bars report how many buttons their ObjectList holds.
                        var groupedMembership = xNode.stringForPath("/LayoutObject/ButtonBar/ObjectList/@membercount");
                        retVal = detailsNoPop + " - " + groupedMembership + " buttons";
                    }
                    break;

                case OrganizationRowType.LayoutCheckboxSet:
                case OrganizationRowType.LayoutContainer:
                case OrganizationRowType.LayoutDropdownCalendar:
                case OrganizationRowType.LayoutDropdownList:
                case OrganizationRowType.LayoutPopupMenu:
                case OrganizationRowType.LayoutConcealedEditBox:
                case OrganizationRowType.LayoutEditBox:
                case OrganizationRowType.LayoutRadioButtonSet:
                    {
                        // Field-based objects show the table occurrence and field as "TO::Field"
                        // and, when a value list is used, its name, e.g. "... - Contacts::Status -
                        // using list Statuses".
                        var fieldTOName = xNode.stringForPath("/LayoutObject/Field/FieldReference/TableOccurrenceReference/@name");
                        var fieldName = xNode.stringForPath("/LayoutObject/Field/FieldReference/@name");
                        var fieldValueListReference = xNode.stringForPath("/LayoutObject/Field/Display/ValueListReference/@name");

                        if (fieldValueListReference != "")
                            retVal = detailsNoPop + " - " + fieldTOName + "::" + fieldName + " - using list " + fieldValueListReference;
                        else
                            retVal = detailsNoPop + " - " + fieldTOName + "::" + fieldName;
                    }
                    break;

                case OrganizationRowType.LayoutPanel:
                    {
                        // A tab panel shows its calculated text if present, otherwise its ID.
                        var tabPanel = xNode.stringForPath("/LayoutObject/TabPanel/Calculation/Text");
                        if (tabPanel != "")
                            retVal = detailsNoPop + " - "+ tabPanel;
                        else
                            retVal = detailsNoPop + " - " + elem.FMP_ID;
                    }
                    break;

                case OrganizationRowType.LayoutPopoverPanel:
                    {
                        // The root of a popover panel is PopoverPanel rather than LayoutObject, so
                        // the type read above does not apply and the label starts with fixed text
                        // instead.
                        var popoverPanel = xNode.stringForPath("/PopoverPanel/Title/Text");
                        if (popoverPanel != "")
                            retVal = "Popover Panel" + detailsSubName + " - "+ popoverPanel;
                        else
                            retVal = "Popover Panel" + detailsSubName + " - " + elem.FMP_ID;
                    }
                    break;

                case OrganizationRowType.LayoutPortal:
                    {
                        // Portals show the related table occurrence and the value of the show
                        // attribute as a row count.
                        var fieldTOName = xNode.stringForPath("/LayoutObject/Portal/TableOccurrenceReference/@name");
                        var portalRows = xNode.stringForPath("/LayoutObject/Portal/Options/@show"); // 0 defaults to '15'
                        retVal = detailsNoPop + " - " + fieldTOName + " - " + portalRows + " rows";

                    }
                    break;

                case OrganizationRowType.LayoutWebViewer:
                    {
                        // Web viewers show the calculation text of the parameter with id 0.
                        var webviewerUrl = xNode.stringForPath("/LayoutObject/External/WebViewer/ParameterValues/Parameter[@id=\"0\"]/Calculation/Text");
                        retVal = detailsNoPop + " - " + webviewerUrl;
                    }
                    break;

                case OrganizationRowType.LayoutChart:
                    {
                        var chartType = xNode.stringForPath("/LayoutObject/External/Chart/Visual/Type");
                        var chartName = xNode.stringForPath("/LayoutObject/External/Chart/Title/Text/Calculation");
                        // Charts show their type and title, with "[UNTITLED]" when the title is
                        // empty.
                        retVal = detailsNoPop + " - " + chartType + " - " + (chartName == "" ? "[UNTITLED]" : chartName);
                    }
                    break;

                case OrganizationRowType.LayoutSlideControl:
                    {
                        var slideMembership = xNode.stringForPath("/LayoutObject/SlideControl/ObjectList/@membercount");
                        retVal = detailsNoPop + " - " + slideMembership + " panels";
                    }
                    break;

                case OrganizationRowType.LayoutTabControl:
                    {
                        var tabMembership = xNode.stringForPath("/LayoutObject/TabControl/ObjectList/@membercount");
                        retVal = detailsNoPop + " - " + tabMembership + " tabs";
                    }
                    break;

                case OrganizationRowType.LayoutText:
                    {
                        var retTextContent = xNode.stringForPath("/LayoutObject/Text/StyledText/Data");
                        retVal = detailsNoPop + " - "+ retTextContent;
                    }
                    break;

                case OrganizationRowType.LayoutGraphic:
                case OrganizationRowType.LayoutLine:
                case OrganizationRowType.LayoutOval:
                case OrganizationRowType.LayoutRectangle:
                case OrganizationRowType.LayoutRoundedRectangle:
                    {
                        // Shape objects are labelled with their size, worked out from the Bounds
                        // element.
                        var boundsNode = xNode.nodeFirstForPath("/LayoutObject/Bounds");
                        var leftString = boundsNode.attributeStringForName("left");
                        var rightString = boundsNode.attributeStringForName("right");
                        var topString = boundsNode.attributeStringForName("top");
                        var bottomString = boundsNode.attributeStringForName("bottom");

                        // A bound that does not parse counts as 0, so a missing side makes the
                        // width or height equal to the other side's value or its negative.
                        if (float.TryParse(leftString, out float left) == false)
                            left = 0;
                        if (float.TryParse(rightString, out float right) == false)
                            right = 0;
                        if (float.TryParse(topString, out float top) == false)
                            top = 0;
                        if (float.TryParse(bottomString, out float bottom) == false)
                            bottom = 0;

                        // For example, left 10, right 110, top 20 and bottom 70 give "Rectangle -
                        // w:100 h:50".
                        float w = right - left;
                        float h = bottom - top;
                        string ret;
                        ret = $"{detailsNoPop} - w:{w} h:{h}";
                        retVal = ret;
                    }
                    break;
            }

            // The label is assigned to the element's Name by the callers in the layout object
            // recursion.
            return retVal;
        }
    }


}
