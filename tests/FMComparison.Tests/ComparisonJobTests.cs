/*
 * Drives the processor through its public calls in the order the program uses them: each side's
 * XML is parsed, then matching runs with a JSON settings payload, then the page-facing requests
 * are made. Every result is read back from the progress events the processor raises, not from
 * return values. Run queues those events, Compared builds a parsed and matched run, and Request
 * empties the queue before each call so that Last sees only that call's payload. Both parses must
 * come before FindMatchingElements, and matching must come before any data or export request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FMComparison_Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FMComparison.Tests
{
    /// <summary>
    /// The comparison jobs run through FMC_Processor as the program drives them, on the OLD and NEW
    /// files in Data/ (one made-up database before and after a round of edits).
    /// </summary>
    public class ComparisonJobTests
    {
        /// <summary>
        /// Data files are read from a Data folder beside the built test assembly.
        /// </summary>
        public static string DataPath(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        /// <summary>
        /// Turns on every category, link type and change kind, grouped under categories, linking
        /// and changes. Tests parse this text and switch single keys off to see their effect.
        /// </summary>
        public const string AllOnSettings = @"{""categories"":{""catOverviewHead"":true,""catTablesFieldsHead"":true,""catRelationshipGraphHead"":true,""catScriptsHead"":true,""catLayoutsHead"":true,""catCustomFunctionsHead"":true,""catValueListsHead"":true,""catAccountsHead"":true,""catCustomMenusHead"":true,""catOtherHead"":true},
            ""linking"":{""exact"":true,""name_id_uuid"":true,""name_id"":true,""name_uuid"":true,""name"":true,""id_uuid"":true,""id"":true,""uuid"":true},
            ""changes"":{""uuid"":true,""id"":true,""meta_mod_count"":true,""meta_mod_timestamp"":true,""meta_mod_user"":true,""meta_mod_account"":true,""script_comment"":true,""script_whitespace"":true,""script_break"":true,""annotation_addon"":true,""annotation_rebuild"":true,""rel_drag_direction"":true}}";

        /// <summary>
        /// A processor wired as the program wires it, with every progress event it raises kept.
        /// </summary>
        public class Run
        {
            public FMC_Processor Processor = new FMC_Processor();
            /// <summary>
            /// A concurrent queue lets the handler enqueue while Request drains, without a lock.
            /// </summary>
            public ConcurrentQueue<FMC_ProgressEventArgs> Events = new ConcurrentQueue<FMC_ProgressEventArgs>();

            public Run()
            {
                // The handler is attached before SetupProcessor, so events raised during setup are
                // kept as well.
                Processor.ProgressEventHandler += (sender, e) => Events.Enqueue(e);
                Processor.SetupProcessor();
            }

            /// <summary>
            /// Keeps the events of one kind in the order they were raised.
            /// </summary>
            public List<FMC_ProgressEventArgs> Of(FMC_ProgressEvent kind) => Events.Where(e => e.eventName == kind).ToList();

            /// <summary>
            /// Counts arrive as DiffCountUpdate events: oldNew holds the category, message the
            /// count name and progressPct the number. Single fails if a category reports that count
            /// twice or not at all.
            /// </summary>
            public int Count(string category, string key) =>
                (int)Of(FMC_ProgressEvent.DiffCountUpdate).Single(e => e.oldNew == category && e.message == key).progressPct;

            /// <summary>The JSON payload of the last event of this kind (data events carry it in oldNew).</summary>
            public JToken Last(FMC_ProgressEvent kind) => JToken.Parse(Of(kind).Last().oldNew);

            /// <summary>
            /// Draining first means Last returns this request's payload, not one left by an earlier
            /// request of the same kind. For example, two DataPreviewDataSend requests in a row
            /// each see only their own list.
            /// </summary>
            public async Task<JToken> Request(FMC_ProgressEvent kind, Func<FMC_Processor, Task> request)
            {
                while (Events.TryDequeue(out _)) { }
                await request(Processor);
                return Last(kind);
            }
        }

        /// <summary>
        /// The starting state for the comparison tests: OLD then NEW parsed, then matched with the
        /// given settings, which default to all on.
        /// </summary>
        public static async Task<Run> Compared(string settings = AllOnSettings)
        {
            var run = new Run();
            await run.Processor.SaxParseXmlForDiffAsync("OLD", DataPath("OLD.xml"));
            await run.Processor.SaxParseXmlForDiffAsync("NEW", DataPath("NEW.xml"));
            await run.Processor.FindMatchingElements(new FMC_AdvancedConfigurationSettings { Payload = JObject.Parse(settings) });
            return run;
        }

        /// <summary>
        /// Single throws unless exactly one item has this old display name.
        /// </summary>
        static JToken ByName(JToken list, string name) => list.Single(item => (string)item["OldName_Display"] == name);

        [Fact]
        public async Task ParseReadsBothFilesWithProgressAndRejectsAnUnknownSide()
        {
            var run = new Run();
            await run.Processor.SaxParseXmlForDiffAsync("OLD", DataPath("OLD.xml"));
            await run.Processor.SaxParseXmlForDiffAsync("NEW", DataPath("NEW.xml"));

            // The NEW file picker broadcast carries the file's metadata as JSON in message.
            var metadata = JObject.Parse(run.Of(FMC_ProgressEvent.FilePickerResponseBroadcast).First(e => e.oldNew == "NEW").message);
            Assert.Equal("Shop.fmp12", (string)metadata["File"]);
            Assert.Equal(100, run.Of(FMC_ProgressEvent.FileParseProgressUpdate).Where(e => e.oldNew == "OLD").Max(e => e.progressPct));
            Assert.Contains(run.Of(FMC_ProgressEvent.FileParseStatusUpdate), e => e.oldNew == "NEW" && e.message == "Parsing - Complete");
            // Element counts per category arrive in FileParseCountUpdate events, with the category
            // in message and the count in progressPct.
            var counts = run.Of(FMC_ProgressEvent.FileParseCountUpdate).Where(e => e.oldNew == "NEW").ToDictionary(e => e.message, e => (int)e.progressPct);
            Assert.Equal(3, counts["LayoutObject"]);
            Assert.Equal(4, counts["TableField"]);

            // Any side other than OLD or NEW is refused with an ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => run.Processor.SaxParseXmlForDiffAsync("MIDDLE", DataPath("OLD.xml")));
        }

        [Fact]
        public async Task FilesBeforeVersion19AndDesignReportsAreRefused()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // Only the Source version changes, from 19.6.1 to 18.0.3, so the version is the sole
            // reason this file is refused.
            File.WriteAllText(Path.Combine(dir, "old18.xml"), File.ReadAllText(DataPath("OLD.xml")).Replace("Source=\"19.6.1\"", "Source=\"18.0.3\""));
            // A root named FMPReport gets the DDR message, not the pre-19 one, even though its
            // version is also below 19.
            File.WriteAllText(Path.Combine(dir, "ddr.xml"), "<FMPReport version=\"18.0.1\" File=\"Shop.fmp12\"><File/></FMPReport>");
            var run = new Run();

            await run.Processor.SaxParseXmlForDiffAsync("OLD", Path.Combine(dir, "old18.xml"));
            await run.Processor.SaxParseXmlForDiffAsync("NEW", Path.Combine(dir, "ddr.xml"));

            var messages = run.Of(FMC_ProgressEvent.ConfigurationMessageUpdate).Select(e => e.message).ToList();
            // Exactly these two messages arrive, in this order, one per side, each key ending with
            // its side name.
            Assert.Equal(new[] { "___ERROR_PRE19_FILE_OLD___", "___ERROR_DDR_FILE_NEW___" }, messages);
            // A refused OLD file ends as a cancelled import for that side.
            Assert.Contains(run.Of(FMC_ProgressEvent.FilePickerResponseBroadcast), e => e.message == "EVENT_Import_Canceled - OLD");
        }

        [Fact]
        public async Task ComparisonCountsWhatTheFilesDifferBy()
        {
            var run = await Compared();

            Assert.Contains(run.Of(FMC_ProgressEvent.ComparisonStatusUpdate), e => e.message == "Comparison - Complete");
            Assert.Equal(100, run.Of(FMC_ProgressEvent.ComparisonProgressUpdate).Max(e => e.progressPct));
            // Created, deleted and edited counts per category for the sample files. A category
            // with no changes still reports zeros, as CustomMenuSet does.
            var expected = new Dictionary<string, (int created, int deleted, int edited)>
            {
                ["BaseTable"] = (1, 1, 1),
                ["TableField"] = (2, 2, 1),
                ["TableOccurrence"] = (1, 1, 0),
                ["Relationship"] = (1, 1, 0),
                ["Script"] = (1, 1, 1),
                ["Layout"] = (0, 0, 1),
                ["LayoutObject"] = (1, 0, 1),
                ["ValueList"] = (1, 1, 1),
                ["CustomFunction"] = (1, 0, 1),
                ["PrivilegeSet"] = (1, 0, 1),
                ["Account"] = (1, 1, 0),
                ["CustomMenu"] = (0, 0, 1),
                ["CustomMenuItem"] = (1, 0, 0),
                ["CustomMenuSet"] = (0, 0, 0),
                ["ScriptOrganization"] = (1, 1, 0),
                ["CustomMenuOrganization"] = (1, 0, 0),
                ["GraphOrganization"] = (2, 2, 1),
            };
            foreach (var (category, counts) in expected)
            {
                // The three counts are compared as one tuple, so a failure shows all three for the
                // category.
                Assert.Equal(counts, (run.Count(category, "createdCount"), run.Count(category, "deletedCount"), run.Count(category, "editedCount")));
            }
        }

        [Fact]
        public async Task HiddenCategoriesAndDisabledLinkTypesChangeTheCounts()
        {
            var settings = JObject.Parse(AllOnSettings);
            settings["categories"]["catTablesFieldsHead"] = false;
            // Every link type except uuid is turned off.
            foreach (var link in ((JObject)settings["linking"]).Properties().Where(p => p.Name != "uuid"))
            {
                link.Value = false;
            }
            var run = await Compared(settings.ToString());

            // Ignored categories are neither matched nor counted.
            Assert.Equal((0, 0, 0), (run.Count("TableField", "createdCount"), run.Count("TableField", "deletedCount"), run.Count("TableField", "editedCount")));
            // With UUID linking alone, value lists still pair by their UUIDs, while layout objects,
            // which carry none, no longer pair at all.
            Assert.Equal((1, 1, 1), (run.Count("ValueList", "createdCount"), run.Count("ValueList", "deletedCount"), run.Count("ValueList", "editedCount")));
            // Unpaired objects count as added or deleted: all three NEW layout objects are counted
            // as created and the two OLD ones as deleted, with none edited.
            Assert.Equal((3, 2, 0), (run.Count("LayoutObject", "createdCount"), run.Count("LayoutObject", "deletedCount"), run.Count("LayoutObject", "editedCount")));
        }

        [Fact]
        public async Task ChangedItemsOfACategoryAreListed()
        {
            var run = await Compared();

            // Because Request drains the queue first, each list here holds only the requested
            // category.
            var fields = await run.Request(FMC_ProgressEvent.DataPreviewDataSend, p => p.GetChangedDataByCategory("TableField"));
            // The names are sorted because list order is not asserted. The five fields match the 2
            // created, 2 deleted and 1 edited counted above.
            Assert.Equal(new[] { "Email", "InvoiceID", "Name", "Phone", "ProductID" }, fields.Select(f => (string)f["OldName_Display"]).OrderBy(n => n));
            // ChangeType is compared as an int, since the JSON holds the number.
            Assert.Equal((int)ChangeType.Edit, (int)ByName(fields, "Name")["ChangeType"]);
            // The sort key is the table and field names, lowercased and joined by a colon.
            Assert.Equal("contacts:name", (string)ByName(fields, "Name")["Name_Sort"]);

            // Script organization rows come in folder order, each giving display type, old name,
            // change type and old indent. The added script has no old name, so its OrigValue is
            // empty.
            var scripts = await run.Request(FMC_ProgressEvent.DataPreviewDataSend, p => p.GetChangedDataByCategory("ScriptOrganization"));
            Assert.Equal(new[] { "Folder:Utilities:NoChange:0", "Script:Greet:NoChange:1", "Script:Cleanup:Delete:0", "Script::Add:0" },
                scripts.Select(r => $"{r["DisplayType"]}:{r["OrigValue"]}:{r["ChangeType"]}:{r["OrigIndent"]}"));

            // Graph changes are split by side, and each side holds lists such as to and link.
            var graph = await run.Request(FMC_ProgressEvent.DataPreviewDataSend, p => p.GetChangedDataByCategory("GraphOrganization"));
            Assert.Equal("Move", (string)graph["OLD"]["to"].Single(t => (string)t["Name"] == "Contacts")["DisplayType"]);
            Assert.Equal("Add", (string)graph["NEW"]["link"].Single()["DisplayType"]);

            var objects = await run.Request(FMC_ProgressEvent.DataPreviewDataSend, p => p.GetChangedDataByCategory("LayoutObject"));
            // The truncated display name puts a U+200C character after each colon of the double
            // colon.
            Assert.Equal("Edit Box - Contacts:\u200C:\u200CName", (string)ByName(objects, "Edit Box - Contacts::Name")["OldName_DisplayTrunc"]);
        }

        [Fact]
        public async Task ChangeRowsOfChosenElementsShowOldAndNewValues()
        {
            var run = await Compared();
            var fields = await run.Request(FMC_ProgressEvent.DataPreviewDataSend, p => p.GetChangedDataByCategory("TableField"));
            // P_ID is the ID that the detail requests take.
            string nameId = (string)ByName(fields, "Name")["P_ID"];

            // PARENT asks for the element's own change rows, which are sent as DataDetailDataSend.
            var detail = await run.Request(FMC_ProgressEvent.DataDetailDataSend, p => p.GetDataByIDs(new List<string> { nameId }, "PARENT"));
            var comment = detail[0]["Changes"].Single(c => (string)c["Description"] == "Field Comment");
            // An edited value is a Change row, with the OLD value in OrigValue and the NEW value
            // in ModValue.
            Assert.Equal(("Change", "Full name", "Given and family name"), ((string)comment["RowType"], (string)comment["OrigValue"], (string)comment["ModValue"]));
            // OldEntireXML is the OLD element's XML as base64 of UTF-8. Its first 13 characters
            // are the opening tag and its ID.
            Assert.Equal("<Field id=\"2\"", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)detail[0]["OldEntireXML"])).Substring(0, 13));

            var scripts = await run.Request(FMC_ProgressEvent.DataPreviewDataSend, p => p.GetChangedDataByCategory("Script"));
            // CHILD asks for child rows, which are sent as ChildDataDetailDataSend; for a script
            // these are its step changes.
            var script = await run.Request(FMC_ProgressEvent.ChildDataDetailDataSend, p => p.GetDataByIDs(new List<string> { (string)ByName(scripts, "Greet")["P_ID"] }, "CHILD"));
            var steps = script[0]["ScriptChanges"].Select(s => $"{s["ChangeType"]}|{s["OrigValue"]}|{s["ModValue"]}").ToList();
            Assert.Contains("Edit|Set Variable[ $greeting = \"Hello\" ]|Set Variable[ $greeting = \"Hello, \" & Contacts::Name ]", steps);
            // An added step has an empty OrigValue, and a multi-line step keeps its newline and
            // tab.
            Assert.Contains("Add||Show Custom Dialog[\n\tTitle: $greeting\n]", steps);
        }

        [Fact]
        public async Task ALayoutsObjectRowsNestUnderTheirParts()
        {
            var run = await Compared();
            var layouts = await run.Request(FMC_ProgressEvent.DataPreviewDataSend, p => p.GetChangedDataByCategory("Layout"));
            string layoutId = (string)ByName(layouts, "Contacts")["P_ID"];

            var detail = await run.Request(FMC_ProgressEvent.DataDetailDataSend, p => p.GetDataByIDs(new List<string> { layoutId }, "PARENT"));
            // The NoChange rows here are summary lines whose OrigValue is a count.
            var report = detail[0]["Changes"].Where(c => (string)c["RowType"] == "NoChange").ToDictionary(c => (string)c["Description"], c => (string)c["OrigValue"]);
            Assert.Equal(("1", "1", "0"), (report["Added Layout Objects"], report["Edited Layout Objects"], report["Deleted Layout Objects"]));
            // The ChildButton row carries the layout's own ID, which is the value the child-row
            // request takes.
            Assert.Equal(layoutId, (string)detail[0]["Changes"].Single(c => (string)c["RowType"] == "ChildButton")["OrigValue"]);

            // Parts sit at indent 0, each followed by its objects at indent 1, in layout order.
            var rows = await run.Request(FMC_ProgressEvent.ChildDataPreviewDataSend, p => p.GetChangedDataByElement_OrganizationChildData(layoutId));
            Assert.Equal(new[]
            {
                "LayoutPart:Header:NoChange:0", "LayoutText:Text - Contact Details:NoChange:1",
                "LayoutPart:Body:NoChange:0", "LayoutEditBox:Edit Box - Contacts::Name:Edit:1", "LayoutEditBox:Edit Box - Contacts::Email:Add:1",
            }, rows.Select(r => $"{r["DisplayType"]}:{r["ModValue"]}:{r["ChangeType"]}:{r["ModIndent"]}"));

            // Each row names the element whose change rows the page asks for next.
            var editedRow = rows.Single(r => (string)r["ChangeType"] == "Edit");
            // The DetailUUID of a child row is the ID a CHILD detail request takes.
            var objectDetail = await run.Request(FMC_ProgressEvent.ChildDataDetailDataSend, p => p.GetDataByIDs(new List<string> { (string)editedRow["DetailUUID"] }, "CHILD"));
            var right = objectDetail[0]["Changes"].Single(c => (string)c["Description"] == "Right");
            // The Right edge of the edited edit box went from 200 to 300.
            Assert.Equal(("200", "300"), ((string)right["OrigValue"], (string)right["ModValue"]));
        }

        [Fact]
        public async Task ExportsCarryListsDetailsAndChildren()
        {
            var run = await Compared();
            var categories = new List<string> { "Layout", "ScriptOrganization", "GraphOrganization" };

            // A LIST export raises one DataPreviewExportItems event per category, so three
            // categories give three events, and Request keeps only the last.
            var list = await run.Request(FMC_ProgressEvent.DataPreviewExportItems, p => p.GetDataByCategories_Export(categories, "LIST"));
            // All three events are read from the queue instead, in the order the categories were
            // asked for.
            var items = run.Of(FMC_ProgressEvent.DataPreviewExportItems).Select(e => JObject.Parse(e.oldNew)).ToList();
            Assert.Equal(3, items.Count);
            // List items carry no Changes rows, and a Layout entry also brings its LayoutObject
            // list.
            Assert.Null(items[0]["Layout"][0]["Changes"]);
            Assert.Equal(2, items[0]["LayoutObject"].Count());
            Assert.Equal(4, items[1]["ScriptOrganization"].Count());
            Assert.NotNull(items[2]["GraphOrganization"]["NEW"]);

            // DETAIL adds each element's change rows to the export.
            var details = await run.Request(FMC_ProgressEvent.DataPreviewExportDetails, p => p.GetDataByCategories_Export(new List<string> { "TableField" }, "DETAIL"));
            Assert.Contains(details["TableField"].SelectMany(f => f["Changes"]), c => (string)c["ModValue"] == "Given and family name");

            // CHILDREN for Layout gives the layouts' objects, two in these files.
            var children = await run.Request(FMC_ProgressEvent.DataPreviewExportChildren, p => p.GetDataByCategories_Export(new List<string> { "Layout" }, "CHILDREN"));
            Assert.Equal(2, children["LayoutObject"].Count());

            // Any other export kind throws a plain Exception, and ThrowsAsync requires that exact
            // type, not a subclass.
            await Assert.ThrowsAsync<Exception>(() => run.Processor.GetDataByCategories_Export(new List<string> { "Layout" }, "PDF"));
        }

        [Fact]
        public async Task ContentIsWrittenToAPathAndToTheDesktop()
        {
            // A bare processor, with no SetupProcessor call and no parse, is enough for writing.
            var processor = new FMC_Processor();
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "report.json");

            // Both write calls take a JSON string holding the target and the content, and the
            // content is written unchanged.
            await processor.WriteStringToPath_Exposed(new JObject { ["filePath"] = path, ["content"] = "{\"a\":\"b\"}" }.ToString());
            Assert.Equal("{\"a\":\"b\"}", File.ReadAllText(path));

            // The GUID keeps the name from clashing with an existing desktop file, and the file is
            // deleted after the check.
            string fileName = $"fmc-test-{Guid.NewGuid()}.txt";
            await processor.WriteStringToFile_Exposed(new JObject { ["fileName"] = fileName, ["content"] = "desk" }.ToString());
            string desktopFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName);
            Assert.Equal("desk", File.ReadAllText(desktopFile));
            File.Delete(desktopFile);

            // This path runs through the file just written and a folder that does not exist, so
            // the write fails with DirectoryNotFoundException.
            await Assert.ThrowsAsync<DirectoryNotFoundException>(() => processor.WriteStringToPath_Exposed(new JObject { ["filePath"] = Path.Combine(path, "no", "such.txt"), ["content"] = "x" }.ToString()));
        }
    }
}
