/*
 * Checks the change rows of a privilege set whose OLD version grants custom access to a script and
 * a value list that NEW no longer has. The OLD file is rewritten with those rules, both sides are
 * parsed and matched with everything on, and the set's detail rows are read. Each rule row must be
 * titled with the name taken from its reference.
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
    /// The change rows of a privilege set's custom access rules.
    /// </summary>
    public class PrivilegeSetTests
    {
        [Fact]
        public async Task OldCustomValueListAndScriptRulesAreTitledWithTheirNames()
        {
            // The old privilege set gives custom access to the value list and script deleted in NEW.
            string old = Path.Combine(Directory.CreateTempSubdirectory().FullName, "OLD.xml");
            // String.Replace inserts the two rules after every occurrence of Custom="False"/> in
            // the file.
            File.WriteAllText(old, File.ReadAllText(ComparisonJobTests.DataPath("OLD.xml")).Replace("Custom=\"False\"/>", "Custom=\"False\"/>"
                + "<Scripts Custom=\"True\"><Custom><ObjectList><Script type=\"existing\" access=\"Executable\"><ScriptReference id=\"4\" name=\"Cleanup\" UUID=\"5C000000-0000-4000-8000-000000000004\"/></Script></ObjectList></Custom></Scripts>"
                + "<ValueLists Custom=\"True\"><Custom><ObjectList><ValueList type=\"existing\" access=\"Modifiable\"><ValueListReference id=\"2\" name=\"Sizes\" UUID=\"A1000000-0000-4000-8000-000000000002\"/></ValueList></ObjectList></Custom></ValueLists>"));
            var run = new ComparisonJobTests.Run();
            await run.Processor.SaxParseXmlForDiffAsync("OLD", old);
            await run.Processor.SaxParseXmlForDiffAsync("NEW", ComparisonJobTests.DataPath("NEW.xml"));
            await run.Processor.FindMatchingElements(new FMC_AdvancedConfigurationSettings { Payload = JObject.Parse(ComparisonJobTests.AllOnSettings) });

            var sets = await run.Request(FMC_ProgressEvent.DataPreviewDataSend, p => p.GetChangedDataByCategory("PrivilegeSet"));
            // The privilege set is picked by its old display name.
            string id = (string)sets.Single(s => (string)s["OldName_Display"] == "Data Entry")["P_ID"];
            var detail = await run.Request(FMC_ProgressEvent.DataDetailDataSend, p => p.GetDataByIDs(new List<string> { id }, "PARENT"));
            // Only the titles of the specific-privilege rows are compared, in their listed order.
            var titles = detail[0]["Changes"].Select(c => (string)c["Description"]).Where(d => d.Contains("-Specific Privileges"));
            Assert.Equal(new[] { "Script-Specific Privileges: Cleanup", "Value List-Specific Privileges: Sizes" }, titles);
        }
    }
}
