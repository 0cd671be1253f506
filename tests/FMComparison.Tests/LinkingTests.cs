/*
 * Exercises storage, the script organizer, the XML helpers and the node preparer directly. Also
 * runs a comparison that pairs only by name and UUID on an edited NEW file, and the install
 * download through the running program against a local HTTP server that cuts every response short.
 * The class belongs to the Program runs collection, which is not run in parallel with other
 * collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using FMComparison_Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FMComparison.Tests
{
    /// <summary>
    /// Pairing, storage, reading and organizing of elements, and how a download that fails ends.
    /// </summary>
    [Collection("Program runs")]
    public class LinkingTests
    {
        [Fact]
        public async Task ASideReadAgainDropsTheElementsOfTheFileBefore()
        {
            var db = new FMC_DatabaseStorage();
            var before = new FMC_FileElement { OldNew = "OLD", Category = "Script", Name = "Greet" };
            await db.InjectFileElements(new List<FMC_FileElement> { before });
            await db.CommitStorage();

            await db.DeleteFileElementsForOldNew("OLD");
            // Once the OLD side is deleted, a lookup by the element's ID returns null.
            Assert.Null(await db.GetRecordByID(before.P_ID));
        }

        [Fact]
        public async Task AnOldElementWithoutANameDoesNotStopTheScriptList()
        {
            // A script separator read without a name attribute has a null name.
            var db = new FMC_DatabaseStorage();
            await db.InjectFileElements(new List<FMC_FileElement>
            {
                new FMC_FileElement { OldNew = "OLD", Category = "ScriptSeparator", Name = null },
                new FMC_FileElement { OldNew = "NEW", Category = "Script", Name = "Report" },
            });

            var rows = await new FMC_OrganizerGeneric().GetScriptStructureOrganizationChangesAsync(db);
            // The nameless OLD separator is still listed, as a Delete after the NEW script's Add.
            Assert.Equal(new[] { OrganizationChangeType.Add, OrganizationChangeType.Delete }, rows.Select(r => r.ChangeTypeEnumerated));
        }

        [Fact]
        public async Task CalculationTextIsReadFromTheNodes()
        {
            var doc = await FMC_XMLManipulation.XMLParse("<Calculation><Text><![CDATA[number * 2]]></Text></Calculation>");
            // CDATA content is returned as the node's text.
            Assert.Equal(new[] { "number * 2" }, await FMC_XMLManipulation.ReadNodesByPath(doc, "//Calculation/Text"));
        }

        [Fact]
        public async Task AHiddenLayoutIsNotVisibleInTheMenu()
        {
            // Options hidden="True" leaves the layout out of the menu.
            var layout = await new FMC_XMLPrepper().PrepNodeWithNameAndIDAsync("OLD", "<Layout id=\"1\" name=\"Contacts\"><Options hidden=\"True\"/></Layout>", "Layout");
            Assert.False(layout.IsVisibleInMenu);
        }

        [Fact]
        public async Task NameAndUUIDPairAnElementWhoseIDChanged()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // Only the first value list's ID changes, from 1 to 7; its name and UUID stay the
            // same.
            File.WriteAllText(Path.Combine(dir, "NEW.xml"), File.ReadAllText(ComparisonJobTests.DataPath("NEW.xml")).Replace("<ValueList id=\"1\"", "<ValueList id=\"7\""));
            var settings = JObject.Parse(ComparisonJobTests.AllOnSettings);
            // Every link type except name_uuid is turned off, so a pair needs both name and UUID
            // to match.
            foreach (var link in ((JObject)settings["linking"]).Properties().Where(p => p.Name != "name_uuid"))
            {
                link.Value = false;
            }
            var run = new ComparisonJobTests.Run();
            await run.Processor.SaxParseXmlForDiffAsync("OLD", ComparisonJobTests.DataPath("OLD.xml"));
            await run.Processor.SaxParseXmlForDiffAsync("NEW", Path.Combine(dir, "NEW.xml"));
            await run.Processor.FindMatchingElements(new FMC_AdvancedConfigurationSettings { Payload = settings });

            // Colors keeps its UUID and name under a new ID; Sizes and Status share neither.
            Assert.Equal((1, 1, 1), (run.Count("ValueList", "createdCount"), run.Count("ValueList", "deletedCount"), run.Count("ValueList", "editedCount")));
        }

        [Fact]
        public void ADownloadThatFailsReportsItsError()
        {
            using var server = new HttpListener();
            // The listener serves the URL prefix that Unreachable returns.
            string url = ProgramRun.Unreachable();
            server.Prefixes.Add(url);
            server.Start();
            // Each download is cut off after 4000 of its 40000 bytes.
            Task.Run(() =>
            {
                while (true)
                {
                    var context = server.GetContext();
                    // The response announces 40000 bytes but sends 4000 and then aborts, so the
                    // client gets a short body.
                    context.Response.ContentLength64 = 40000;
                    context.Response.OutputStream.Write(new byte[4000]);
                    context.Response.OutputStream.Flush();
                    Thread.Sleep(200);
                    context.Response.Abort();
                }
            });
            string home = Directory.CreateTempSubdirectory("fmc-home-").FullName;
            string tmp = Path.Combine(home, "tmp");
            // TMPDIR points at a folder that does not exist yet.
            using var app = new ProgramRun(home, new Dictionary<string, string> { ["TMPDIR"] = tmp + "/" });
            // Registration fails on this machine, and the downloads are posted after that alert.
            int from = app.WaitFor("js: receiveAlertKey(\"___FAILED_REGISTRATION_ERROR___\")");
            string installer = url + "FMComparison-1.0.1.pkg";
            // The install result line names the installer URL, followed by its message.
            string done = $"js: installMessageReceived(\"{installer}\", ";

            // First the temporary folder is missing, so nothing is saved; then the download is cut.
            app.Post("C#RequestInstallDownload", new JObject { ["url"] = installer }.ToString());
            // Each wait starts past the previous match, so the second result is not mistaken for
            // the first.
            int unsaved = app.WaitFor(done, from);
            Directory.CreateDirectory(tmp);
            app.Post("C#RequestInstallDownload", new JObject { ["url"] = installer }.ToString());
            int cut = app.WaitFor(done, unsaved + 1);
            Assert.Equal(0, app.Quit());

            // The second attempt keeps the 4000 bytes that arrived before the cut.
            Assert.Equal(4000, new FileInfo(Path.Combine(tmp, "FMComparison-1.0.1.pkg")).Length);
            // Both attempts end with the same exception text.
            Assert.All(new[] { unsaved, cut }, line => Assert.EndsWith("\"An exception occurred during a WebClient request.\")", app.Lines[line]));
        }
    }
}
