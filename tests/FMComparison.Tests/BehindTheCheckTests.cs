/*
 * Tests what the licence check guards by driving that code directly, with the checking part left
 * out. One test wires an FMC_Processor to an FMC_JavascriptBroadcaster whose web view records
 * every script. It then checks the page calls that parsing, comparing and a preview request
 * produce. The other tests make a window through Document, put a RecordingWebView in place of the
 * controller's private webView, and call the controller's private async handlers by reflection.
 * Standard input is replaced with prepared lines, which the file, folder and save panels read as
 * their answers, and the tests wait for the page calls that follow.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FMComparison_Core;
using Foundation;
using Newtonsoft.Json.Linq;
using WebKit;
using Xunit;

namespace FMComparison.Tests
{
    /// <summary>
    /// What the licence check guards, started behind it: the processor wired to the broadcaster as
    /// ViewDidLoad and ViewWillAppear wire it, and the handlers' own code below the check, on a
    /// window made as the program makes it. The machine is never registered.
    /// </summary>
    [Collection("Program runs")]
    public class BehindTheCheckTests
    {
        /// <summary>A web view that keeps the scripts it is asked to evaluate.</summary>
        public class RecordingWebView : FMCMAC_KeyboardInterceptingView
        {
            /// <summary>
            /// A concurrent queue, because handlers and the broadcaster may evaluate scripts from
            /// other threads while the test reads them.
            /// </summary>
            public ConcurrentQueue<string> Scripts = new ConcurrentQueue<string>();

            public RecordingWebView() : base(new NSCoder())
            {
            }

            /// <summary>
            /// The script is only recorded: nothing is written to standard output, and the
            /// completion handler is never called.
            /// </summary>
            public override void EvaluateJavaScript(string javascript, WKJavascriptEvaluationResult completionHandler)
            {
                Scripts.Enqueue(javascript);
            }

            /// <summary>
            /// Polls every 50 ms, 600 times, so about 30 seconds, for the first recorded script
            /// that contains the text. It returns that script, or throws with every recorded script
            /// listed.
            /// </summary>
            public string WaitFor(string text)
            {
                for (int i = 0; i < 600; i++)
                {
                    string found = Scripts.FirstOrDefault(script => script.Contains(text));
                    if (found != null)
                    {
                        return found;
                    }
                    Thread.Sleep(50);
                }
                throw new TimeoutException($"No script with {text}:\n" + string.Join("\n", Scripts));
            }
        }

        [Fact]
        public async Task TheBroadcasterTurnsProgressIntoThePagesCalls()
        {
            var page = new RecordingWebView();
            var broadcaster = new FMC_JavascriptBroadcaster { webView = page };
            var processor = new FMC_Processor();
            processor.ProgressEventHandler += broadcaster.OnProgressEvent;
            // The handler is added before SetupProcessor and before parsing, so every progress
            // event of this run reaches the broadcaster.
            processor.SetupProcessor();

            await processor.SaxParseXmlForDiffAsync("OLD", ComparisonJobTests.DataPath("OLD.xml"));
            await processor.SaxParseXmlForDiffAsync("NEW", ComparisonJobTests.DataPath("NEW.xml"));
            await processor.FindMatchingElements(new FMC_AdvancedConfigurationSettings { Payload = JObject.Parse(ComparisonJobTests.AllOnSettings) });
            await processor.GetChangedDataByCategory("ValueList");

            var scripts = page.Scripts.ToList();
            Assert.Contains("fileParseProgressUpdate(\"NEW\", 100)", scripts);
            Assert.Contains("fileParseStatusUpdate(\"OLD\", \"Parsing - Complete\")", scripts);
            Assert.Contains(scripts, s => s.StartsWith("filePickerResponse_NEW(\"{\\\"Version\\\":\\\"2.2.3.0\\\",\\\"Source\\\":\\\"19.6.1\\\""));
            Assert.Contains("comparisonStatusUpdate(\"Comparison - Complete\")", scripts);
            Assert.Contains("diffCountUpdate(\"ValueList\", \"deletedCount\", 1)", scripts);
            // The preview request is the last step of the run, so the final recorded call is
            // expected to carry its JSON list for ValueList.
            string list = scripts.Last();
            Assert.StartsWith("dataPreviewDataChannel(\"[{", list);
            Assert.Contains("Sizes", list);
        }

        /// <summary>
        /// A window made as Document.MakeWindowControllers makes it, shown, with the page's web
        /// view in place of the storyboard's.
        /// </summary>
        static (ViewController controller, RecordingWebView page) ShownWindow()
        {
            var document = new Document(IntPtr.Zero);
            document.MakeWindowControllers();
            var controller = (ViewController)document.WindowController.Window.ContentViewController;
            var page = new RecordingWebView();
            // The page replaces the private webView property after the window controllers are made
            // and before the window is shown, so every call the controller makes to its page lands
            // in the recording view.
            typeof(ViewController).GetProperty("webView", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, page);
            document.ShowWindows();
            return (controller, page);
        }

        /// <summary>
        /// Invokes a private async method of the controller and returns its Task, so the caller can
        /// await the handler's whole run.
        /// </summary>
        static Task Call(ViewController controller, string method, params object[] args) =>
            (Task)typeof(ViewController).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, args);

        [Fact]
        public async Task PickedFilesAreParsedAndAQueuedComparisonRunsWhenBothAreIn()
        {
            var (controller, page) = ShownWindow();
            // Each panel takes the next line as its answer: the OLD path, then an empty line, then
            // the NEW path.
            Console.SetIn(new StringReader(ComparisonJobTests.DataPath("OLD.xml") + "\n\n" + ComparisonJobTests.DataPath("NEW.xml") + "\n"));

            await Call(controller, "SelectXMLFile", "OLD");
            page.WaitFor("filePickerResponse_OLD(\"EVENT_Import_Complete - OLD\")");
            // An empty answer cancels the panel.
            await Call(controller, "SelectXMLFile", "NEW");
            page.WaitFor("filePickerResponse_NEW(\"EVENT_Import_Canceled - NEW\")");

            // The third pick is started but not awaited, so the comparison can be requested while
            // NEW is still outstanding. It is then expected to run once both files are in.
            Task picking = Call(controller, "SelectXMLFile", "NEW");
            // The settings are set through reflection, because the comparison is run with them and
            // this window was never given any.
            typeof(ViewController).GetField("AdvancedConfigurationSettings", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(controller, new FMC_AdvancedConfigurationSettings { Payload = JObject.Parse(ComparisonJobTests.AllOnSettings) });
            typeof(ViewController).GetMethod("RequestComparison", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, null);
            await picking;

            string picked = page.WaitFor("filePickerResponse_NEW(\"{");
            Assert.Contains("\\\"safeFilename\\\":\\\"NEW.xml\\\"", picked);
            page.WaitFor("comparisonBegins()");
            page.WaitFor("diffCountUpdate(\"Account\", \"createdCount\", 1)");
            page.WaitFor("comparisonEnds()");

            // A later request compares again.
            page.Scripts.Clear();
            // The queue was cleared first, so finding comparisonBegins here shows that this second
            // request started a comparison of its own.
            typeof(ViewController).GetMethod("RequestComparison", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(controller, null);
            page.WaitFor("comparisonEnds()");
            Assert.Contains("comparisonBegins()", page.Scripts);
        }

        [Fact]
        public async Task FolderAndSaveFilePanelsAnswerThePageWithWhatWasChosen()
        {
            var (controller, page) = ShownWindow();
            string folder = Directory.CreateTempSubdirectory().FullName;
            // The answers are, in order: the folder, an empty line, a file in the folder, and
            // another empty line. The fourth call is therefore answered by the empty line, not by
            // its missing folder.
            Console.SetIn(new StringReader(folder + "\n\n" + Path.Combine(folder, "changes.json") + "\n\n"));

            await Call(controller, "SelectFolder", "exports");
            await Call(controller, "SelectFolder", "exports");
            await Call(controller, "SelectSaveFile", "report", folder, "report.json");
            await Call(controller, "SelectSaveFile", "report", "/no/such/folder", "report.json");

            // Each answer's argument is a JSON string whose text is itself a JSON object, so it is
            // parsed once as a token and again as an object.
            var answers = page.Scripts.Where(s => s.Contains("PickerResponse")).Select(s => JObject.Parse(JToken.Parse(s.Substring(s.IndexOf('(') + 1).TrimEnd(')')).ToString())).ToList();
            Assert.Equal(new[] { "SUCCESS", "CANCELED", "SUCCESS", "CANCELED" }, answers.Select(a => (string)a["status"]));
            Assert.Equal(folder, (string)answers[0]["path"]);
            // The save answer reports the chosen changes.json with its folder, not the report.json
            // name the call suggested.
            Assert.Equal((folder, "changes.json"), ((string)answers[2]["path"], (string)answers[2]["fileName"]));
        }
    }
}
