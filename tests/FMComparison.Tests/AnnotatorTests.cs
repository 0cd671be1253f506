/*
 * Tests the change rows that the comparison produces for one changed element at a time. Each test
 * builds an OLD and a NEW save-as-XML body from the helpers below, and Detail writes both to files
 * in a fresh temporary folder. It parses them with the processor of a ComparisonJobTests.Run,
 * matches them with every setting on, and asks for the category's preview. It then asks for the
 * detail of the preview's one item. Assertions then pick single rows out of that detail by
 * description or change type.
 */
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
    /// Change rows of single elements, compared from small OLD and NEW files made for each case.
    /// </summary>
    public class AnnotatorTests
    {
        /// <summary>
        /// {0} is the element's UUID text and {1} its modification count, filled in by
        /// string.Format.
        /// </summary>
        const string Uuid = "<UUID modifications=\"{1}\" userName=\"Sam\" accountName=\"Admin\" timestamp=\"2024-01-10T10:00:00\">{0}</UUID>";

        /// <summary>The detail of the one element of this category, after comparing the two bodies.</summary>
        static async Task<JToken> Detail(string category, string oldBody, string newBody, string parentChild = "PARENT")
        {
            // Both sides are written into one new folder per call, in files named OLD and NEW,
            // which are also the side names given to the parser.
            string dir = Directory.CreateTempSubdirectory().FullName;
            var run = new ComparisonJobTests.Run();
            foreach (var (side, body) in new[] { ("OLD", oldBody), ("NEW", newBody) })
            {
                File.WriteAllText(Path.Combine(dir, side), "<FMSaveAsXML version=\"2.2.3.0\" Source=\"19.6.1\" File=\"T.fmp12\" UUID=\"0C57A1D2-0000-4000-8000-000000000001\" locale=\"English\">"
                    + $"<Structure><AddAction>{body}</AddAction></Structure></FMSaveAsXML>");
                await run.Processor.SaxParseXmlForDiffAsync(side, Path.Combine(dir, side));
            }
            await run.Processor.FindMatchingElements(new FMC_AdvancedConfigurationSettings { Payload = JObject.Parse(ComparisonJobTests.AllOnSettings) });
            var items = await run.Request(FMC_ProgressEvent.DataPreviewDataSend, p => p.GetChangedDataByCategory(category));
            var kind = parentChild == "PARENT" ? FMC_ProgressEvent.DataDetailDataSend : FMC_ProgressEvent.ChildDataDetailDataSend;
            // Single() throws unless the category has exactly one changed item, so a test fails
            // outright when the two bodies differ in more than the one element. The detail request
            // returns an array, and the detail of that one ID is its first entry.
            return (await run.Request(kind, p => p.GetDataByIDs(new List<string> { (string)items.Single()["P_ID"] }, parentChild)))[0];
        }

        /// <summary>
        /// Both sides get the same id, name, UUID and modification count, so the hidden option is
        /// the only difference between them.
        /// </summary>
        static string Layout(string hidden) => "<LayoutCatalog membercount=\"1\"><Layout id=\"1\" name=\"L\" width=\"600\">"
            + string.Format(Uuid, "1A000000-0000-4000-8000-000000000001", 1) + $"<Options hidden=\"{hidden}\"/><PartsList membercount=\"0\"/></Layout></LayoutCatalog>";

        // As in a saved file, the catalogs start on lines of their own and a script saved with other
        // steps has another modification count.
        static string Script(string steps) => "<ScriptCatalog membercount=\"1\"><Script id=\"1\" name=\"S\">" + string.Format(Uuid, "5C000000-0000-4000-8000-000000000001", steps.Length)
            + "<Options hidden=\"False\" access=\"ReadWrite\" runwithfullaccess=\"False\" SiriShortcutVisible=\"False\"/></Script></ScriptCatalog>"
            + "\n<StepsForScripts membercount=\"1\"><Script><ScriptReference id=\"1\" name=\"S\" UUID=\"5C000000-0000-4000-8000-000000000001\"/>"
            + $"<ObjectList><Step index=\"0\" id=\"89\" name=\"# (comment)\" enable=\"True\"><ParameterValues membercount=\"1\"><Parameter type=\"Comment\"><Comment value=\"c\"/></Parameter></ParameterValues></Step>{steps}</ObjectList></Script></StepsForScripts>";

        /// <summary>
        /// Unlike the comment step that Script always puts first, these steps carry no index
        /// attribute.
        /// </summary>
        static string Step(string id, string name, string parameters) => $"<Step id=\"{id}\" name=\"{name}\" enable=\"True\"><ParameterValues>{parameters}</ParameterValues></Step>";

        [Fact]
        public async Task ALayoutShownInTheMenuReadsAsIncluded()
        {
            var detail = await Detail("Layout", Layout("False"), Layout("True"));

            // The row reads the inverse of hidden: OLD has hidden="False", so OrigValue is "True",
            // and NEW has hidden="True", so ModValue is "False".
            var row = detail["Changes"].Single(c => (string)c["Description"] == "Include in Layouts Menu");
            Assert.Equal(("True", "False"), ((string)row["OrigValue"], (string)row["ModValue"]));
        }

        [Fact]
        public async Task ImportAndPrintStepsShowTheirXslPathAndPageRange()
        {
            string steps = Step("35", "Import Records", "<Parameter type=\"DataSourceReference\"><DataSourceReference fileType=\"XML\"><XSL><UniversalPathList membercount=\"1\">"
                    + "<ObjectList membercount=\"1\"><Location>file:a.xsl</Location></ObjectList></UniversalPathList></XSL></DataSourceReference></Parameter>")
                + Step("43", "Print", "<Parameter type=\"Print\"><Print name=\"P\" toFile=\"False\"><Pages All=\"False\" From=\"2\" To=\"3\"/><Copies value=\"1\"/></Print></Parameter>");

            // OLD holds only the comment step and NEW adds the two steps, with modification counts
            // of 0 and steps.Length. "CHILD" asks for the detail through ChildDataDetailDataSend.
            var script = await Detail("Script", Script(""), Script(steps), "CHILD");

            // The added rows are expected in step order: Import Records first, then Print.
            var added = script["ScriptChanges"].Where(r => (string)r["ChangeType"] == "Add").Select(r => (string)r["ModValue"]).ToList();
            Assert.Contains("\tXSL Path: file:a.xsl\n", added[0]);
            // The Print step's From="2" To="3" with All="False" is expected to read as "Pages: 2
            // to 3".
            Assert.Contains("\tPages: 2 to 3\n", added[1]);
        }
    }
}
