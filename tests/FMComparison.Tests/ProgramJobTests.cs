/*
 * Starts the program through ProgramRun and drives it by posting page messages and sending menu
 * and window commands, then checks the lines it writes: js: calls into the page, open: requests to
 * the system, alert: prompts and scheme: answers. WaitFor returns the index of the matching line,
 * and passing an index makes later waits search from there, which is how order is checked.
 * Registration fails on this machine, so only jobs outside the licence check do their work. Each
 * test ends by asserting that Quit returns 0.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FMComparison.Tests
{
    /// <summary>
    /// The jobs open to every machine, run from the program's start.
    /// </summary>
    [Collection("Program runs")]
    public class ProgramJobTests
    {
        /// <summary>
        /// The alert sent when the registration check fails; gated messages answer with it again.
        /// </summary>
        const string Failed = "js: receiveAlertKey(\"___FAILED_REGISTRATION_ERROR___\")";

        /// <summary>
        /// Each fragment is searched from just past the previous match, so the fragments must
        /// appear in this order. The result is the index after the last match.
        /// </summary>
        public static int WaitInOrder(ProgramRun app, params string[] fragments)
        {
            int at = 0;
            foreach (string fragment in fragments)
            {
                at = app.WaitFor(fragment, at) + 1;
            }
            return at;
        }

        [Fact]
        public void StartLoadsThePageWithStoredPreferencesAndChecksRegistration()
        {
            using var app = new ProgramRun();

            // A fresh home gets font size 16, the default presets with UNDEFINED details and light
            // mode, then the registration check, which fails.
            WaitInOrder(app,
                "js: windowFontSizeChange(16)",
                "js: configurationSettingsDataSend_CategoriesPreset(\"Application Default\", \"UNDEFINED\")",
                "js: configurationSettingsDataSend_LinkingPreset(\"Sequential\", \"UNDEFINED\")",
                "js: configurationSettingsDataSend_RelevantChangesPreset(\"Application Default\", \"UNDEFINED\")",
                "js: setDarkMode('False')",
                "js: receiveAlertKey(\"___CHECKING_REGISTRATION_ALERT___\")",
                "js: registrationInformationUpdate(",
                Failed);
            Assert.Equal(0, app.Quit());
        }

        [Fact]
        public void PresetsSettingsAndUIStringsComeBackAtTheNextStart()
        {
            string home;
            // The first run's home folder is reused, so the second run reads what the first one
            // stored.
            using (var first = new ProgramRun())
            {
                home = first.Home;
                first.Post("C#SavePresets", "{\"categories\":\"Mine\",\"linking\":\"Loose\",\"changes\":\"Strict\"}");
                first.Post("C#SendSetting_userDefinedChangesPreset", "Custom Changes");
                first.Post("C#SendSetting_userDefinedCategoryGroups", "{\"catScriptsHead\":false}");
                // unknownKey is not a linking key.
                first.Post("C#SendSetting_userDefinedLinkingCustom", "{\"exact\":true,\"unknownKey\":true}");
                first.Post("C#SendSetting_userDefinedChangeItems", "{\"uuid\":false}");
                first.Post("C#PreferencesStoreString", "{\"key\":\"UIWindowStates\",\"value\":\"{\\\"cssClass\\\":\\\"layout90_10\\\"}\"}");
                first.Post("C#PreferencesStoreString", "{\"key\":\"\",\"value\":\"dropped\"}");
                // Each details message is echoed as sent; the next start repairs it.
                first.WaitFor("js: configurationSettingsDataSend_CategoriesDetails(\"{\\\"catScriptsHead\\\":false}\")");
                first.WaitFor("js: configurationSettingsDataSend_LinkingDetails(\"{\\\"exact\\\":true,\\\"unknownKey\\\":true}\")");
                first.WaitFor("js: configurationSettingsDataSend_RelevantChangesDetails(\"{\\\"uuid\\\":false}\")");
                Assert.Equal(0, first.Quit());
            }

            // Missing keys added, unknown keys dropped.
            using var second = new ProgramRun(home);
            // Details come back filled out: the stored key first, then the missing keys added. The
            // first added key is true for categories and changes but false for linking.
            second.WaitFor("js: configurationSettingsDataSend_CategoriesPreset(\"Mine\", \"{\\\"catScriptsHead\\\":false,\\\"catOverviewHead\\\":true,");
            second.WaitFor("js: configurationSettingsDataSend_LinkingPreset(\"Loose\", \"{\\\"exact\\\":true,\\\"name_id_uuid\\\":false,");
            second.WaitFor("js: configurationSettingsDataSend_RelevantChangesPreset(\"Custom Changes\", \"{\\\"uuid\\\":false,\\\"id\\\":true,");
            Assert.DoesNotContain(second.Lines, line => line.Contains("unknownKey"));
            second.Post("C#PreferencesRetrieveString", "{\"key\":\"UIWindowStates\"}");
            second.Post("C#PreferencesRetrieveString", "{\"key\":\"\"}");
            second.WaitFor("js: preferenceStringRetrieved(\"UIWindowStates\", \"{\\\"cssClass\\\":\\\"layout90_10\\\"}\")");
            Assert.Equal(0, second.Quit());
            // The retrieve with an empty key gets no answer, so only one preferenceStringRetrieved
            // line appears.
            Assert.Equal(1, second.Count("preferenceStringRetrieved"));
        }

        [Fact]
        public void DisplaySizeStaysWithin8And20AndIsSaved()
        {
            string home;
            using (var first = new ProgramRun())
            {
                home = first.Home;
                first.WaitFor("js: setDarkMode");
                // Five increases from 16 stop at the upper limit: 17, 18, 19, 20, then 20 again.
                for (int i = 0; i < 5; i++)
                {
                    first.Send("increaseDisplaySize:");
                }
                WaitInOrder(first, "windowFontSizeChange(17)", "windowFontSizeChange(18)", "windowFontSizeChange(19)", "windowFontSizeChange(20)", "windowFontSizeChange(20)");
                Assert.Equal(0, first.Quit());
            }

            using var second = new ProgramRun(home);
            int loaded = second.WaitFor("js: setDarkMode");
            // The saved size 20 is sent before setDarkMode.
            Assert.Contains("js: windowFontSizeChange(20)", second.Lines.Take(loaded));
            // Twelve decreases from 20 reach 8, and the thirteenth repeats 8.
            for (int i = 0; i < 13; i++)
            {
                second.Send("decreaseDisplaySize:");
            }
            WaitInOrder(second, "windowFontSizeChange(9)", "windowFontSizeChange(8)", "windowFontSizeChange(8)");
            Assert.Equal(0, second.Quit());
            Assert.DoesNotContain("js: windowFontSizeChange(7)", second.Lines);
        }

        [Fact]
        public void ContentIsWrittenToTheDesktopOrAPathAndAFailedWriteIsReported()
        {
            using var app = new ProgramRun();
            string path = Path.Combine(app.Home, "export.json");

            // WriteStringToFile writes to the Desktop folder under the home folder, and
            // WriteStringToPath writes to the path given.
            app.Post("C#WriteStringToFile", new JObject { ["fileName"] = "items.json", ["content"] = "[1,2]" }.ToString());
            app.Post("C#WriteStringToPath", new JObject { ["filePath"] = path, ["content"] = "{\"a\":1}" }.ToString());
            app.WaitFor("js: receiveAlertKey(\"___EXPORT_COMPLETE___\")");
            app.Post("C#WriteStringToPath", new JObject { ["filePath"] = Path.Combine(app.Home, "missing", "x.json"), ["content"] = "x" }.ToString());
            // A path inside a missing folder is reported to the page as an export error.
            app.WaitFor("js: receiveAlertKey(\"___EXPORT_ERROR___\")");
            Assert.Equal(0, app.Quit());

            Assert.Equal("{\"a\":1}", File.ReadAllText(path));
            Assert.Equal("[1,2]", File.ReadAllText(Path.Combine(app.Home, "Desktop", "items.json")));
        }

        [Fact]
        public void SupportOpensAMailWithThePagesSettingsAndHelpOpensTheHelpPage()
        {
            using var app = new ProgramRun();
            app.WaitFor("js: setDarkMode");

            // Support first asks the page for its debug data, and the answer posted back goes into
            // the mail.
            app.Send("menuSupport:");
            app.WaitFor("js: window.requestDebugData()");
            app.Post("C#SendDebugDataToBackend", "linking: Loose");
            int mail = app.WaitFor("open: mailto:support@vendor.example?subject=FMComparison%20Support");
            app.Send("menuHelp:");
            app.WaitFor("open: https://appupdates.vendor.example/fmcomparison/help/index.htm");
            Assert.Equal(0, app.Quit());

            // The posted settings text appears URL-encoded in the mail link.
            Assert.Contains("Configuration%20Settings%3A%20%20%20linking%3A%20Loose", app.Lines[mail]);
            Assert.Equal(1, app.Count("open: mailto:"));
        }

        [Fact]
        public void NavigationMenusTellThePageWhereToGo()
        {
            using var app = new ProgramRun();
            app.WaitFor("js: setDarkMode");

            foreach (string menu in new[] { "About", "Diff", "Home", "Preferences", "Updates" })
            {
                app.Send("menuNavigate" + menu + ":");
            }
            app.Send("menuKeyboardShortcuts:");

            WaitInOrder(app, "js: TopLevelNav_About()", "js: TopLevelNav_Diff()", "js: TopLevelNav_Home()", "js: TopLevelNav_Preferences()",
                "js: TopLevelNav_Updates()", "js: TopLevelNav_KeyboardShortcuts()");
            Assert.Equal(0, app.Quit());
        }

        [Fact]
        public void DeveloperModeAsksForAURLAndReloadsThePage()
        {
            using var app = new ProgramRun();
            int loaded = app.WaitFor("js: receiveAlertKey(\"___CHECKING_REGISTRATION_ALERT___\")");

            // Developer mode prompts for a URL, showing a default in brackets, and the answer
            // reloads the page, which checks registration again.
            app.Send("menuDeveloperMode:");
            int asked = app.WaitFor("alert: URL for Developer Mode? [http://localhost:8080]", loaded);
            app.Send("http://127.0.0.1:9");
            int reloaded = app.WaitFor("js: receiveAlertKey(\"___CHECKING_REGISTRATION_ALERT___\")", asked);

            app.Send("NewWindowDeveloper:");
            int askedAgain = app.WaitFor("alert: URL for Developer Mode? [http://localhost:8080]", reloaded);
            // An empty answer also reloads the page.
            app.Send("");
            app.WaitFor("js: receiveAlertKey(\"___CHECKING_REGISTRATION_ALERT___\")", askedAgain);
            Assert.Equal(0, app.Quit());
        }

        [Fact]
        public void KeyCommandsAreOnlyLoggedAndUnknownActionsAreReportedBack()
        {
            using var app = new ProgramRun();
            app.WaitFor("js: setDarkMode");
            int from = app.Lines.Count;

            // KeyCommand gets no reply, while an unknown action comes back to the page as
            // invalidMessageSentToBackEnd with the message's JSON.
            app.Post("C#KeyCommand", "cmd-F");
            app.Post("C#Teleport", "now");
            app.WaitFor("js: invalidMessageSentToBackEnd(\"{\\\"action\\\":\\\"C#Teleport\\\",\\\"parameters\\\":\\\"now\\\"}\")", from);
            Assert.Equal(0, app.Quit());
            Assert.DoesNotContain(app.Lines.Skip(from), line => line.Contains("KeyCommand") && !line.Contains("Teleport"));
        }

        [Fact]
        public void MessagesBehindTheLicenceCheckAreRefusedOnThisMachine()
        {
            using var app = new ProgramRun();
            // Each gated message answers with the failed registration alert, so every wait steps
            // past the previous one.
            int from = app.WaitFor(Failed) + 1;
            var gated = new (string action, string parameters)[]
            {
                ("C#RequestFile", "OLD"),
                ("C#RequestFolder", "exports"),
                ("C#SelectSaveFile", "{\"tag\":\"report\",\"directory\":\"\",\"fileName\":\"r.json\"}"),
                ("C#LoadXMLWithHardcodedPath_DEVELOPER", "{\"oldNew\":\"OLD\",\"path\":\"" + ComparisonJobTests.DataPath("OLD.xml") + "\"}"),
                ("C#BeginComparison", ComparisonJobTests.AllOnSettings),
                ("C#RequestDataByCategory", "TableField"),
                ("C#RequestRowsByIDs", "[\"x\"]"),
                ("C#RequestChildRowsByIDs", "[\"x\"]"),
                ("C#RequestChildDiffData", "x"),
                ("C#ExportItems_JSON", "[\"TableField\"]"),
                ("C#ExportDetails_JSON", "[\"TableField\"]"),
                ("C#ExportChildren_JSON", "[\"Layout\"]"),
            };
            foreach (var (action, parameters) in gated)
            {
                app.Post(action, parameters);
                from = app.WaitFor(Failed, from) + 1;
            }
            // The file, folder and save pickers answer as cancelled.
            app.WaitFor("js: filePickerResponse_OLD(\"EVENT_Import_Canceled - OLD\")");
            app.WaitFor("js: folderPickerResponse(\"{\\\"tag\\\":\\\"exports\\\",\\\"status\\\":\\\"CANCELED\\\",\\\"path\\\":\\\"\\\"}\")");
            app.WaitFor("js: saveFilePickerResponse(\"{\\\"tag\\\":\\\"report\\\",\\\"status\\\":\\\"CANCELED\\\"");
            Assert.Equal(0, app.Quit());
            // No panel opens, and no comparison or data preview begins.
            Assert.DoesNotContain(app.Lines, line => line.StartsWith("panel:") || line.Contains("comparisonBegins") || line.Contains("dataPreview"));
        }

        [Fact]
        public void OutsideLinksGoToTheSystemCustomSchemeRequestsAreAnsweredEmptyAndLocalFilesLoad()
        {
            using var app = new ProgramRun();
            app.WaitFor("js: setDarkMode");

            app.Send("link: https://example.org/page");
            app.Send("link: custom-scheme://message?x=1");
            app.Send("link: file:///tmp/other.html");
            app.Send("link: mailto:someone@example.org");
            // A host that only begins with the update host's name is an outside one.
            app.Send("link: https://appupdates.vendor.example.other.org/page");
            // Outside links and mailto go to the system, and the custom scheme is answered with an
            // empty text/html body. The file link is loaded in place, so it gets no open: line.
            WaitInOrder(app, "open: https://example.org/page", "scheme: custom-scheme://message?x=1 text/html 0 bytes, finished", "open: mailto:someone@example.org",
                "open: https://appupdates.vendor.example.other.org/page");
            Assert.Equal(0, app.Quit());
            Assert.DoesNotContain(app.Lines, line => line.StartsWith("open: file:") || line.StartsWith("open: custom-scheme:"));
        }

        [Fact]
        public void AChangeOfAppearanceReachesThePage()
        {
            using var app = new ProgramRun();
            app.WaitFor("js: setDarkMode('False')");

            // Each appearance change reaches the page as a setDarkMode call.
            app.Send("appearance: Dark");
            app.Send("appearance: Light");
            WaitInOrder(app, "js: setDarkMode('True')", "js: setDarkMode('False')");
            Assert.Equal(0, app.Quit());
        }

        [Fact]
        public void FileNewOpensASecondWindowWithItsOwnPage()
        {
            using var app = new ProgramRun();
            int first = app.WaitFor("js: receiveAlertKey(\"___CHECKING_REGISTRATION_ALERT___\")");

            // The new window loads its own page, whose registration check must come after the
            // first window's.
            app.Send("newDocument:");
            int second = app.WaitFor("js: receiveAlertKey(\"___CHECKING_REGISTRATION_ALERT___\")", first + 1);
            app.WaitFor("js: setDarkMode", first + 1);
            app.Post("C#Teleport", "now");
            app.WaitFor("js: invalidMessageSentToBackEnd(", second);
            Assert.Equal(0, app.Quit());
            // No line reports a command that found no responder.
            Assert.DoesNotContain(app.Lines, line => line.Contains("no responder"));
        }
    }

    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other test
    /// collection.
    /// </summary>
    [CollectionDefinition("Program runs", DisableParallelization = true)]
    public class ProgramRunsCollection
    {
    }
}
