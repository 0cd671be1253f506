using System.Collections.Generic;
using System.IO;
using System.Linq;
using FMComparison_Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FMComparison.Tests
{
    /// <summary>
    /// The registration jobs, run from the program's start against the licensing server's
    /// stand-in, which refuses everything, and against a setting where nothing listens. The
    /// machine stays unregistered throughout.
    /// </summary>
    [Collection("Program runs")]
    public class RegistrationJobTests
    {
        /// <summary>
        /// Output lines of this call carry the information as JSON between the prefix and the
        /// closing parenthesis, so `InformationAt` cuts by this length.
        /// </summary>
        const string Information = "js: registrationInformationUpdate(";
        const string Failed = "js: receiveAlertKey(\"___FAILED_REGISTRATION_ERROR___\")";

        /// <summary>
        /// The text after the prefix, minus every trailing ')', is parsed once. If it is a JSON
        /// string, the token's `ToString` gives the unquoted inner JSON, which is parsed again; if
        /// it is already an object, `ToString` re-serialises it. Both forms end as a `JObject`.
        /// </summary>
        static JObject InformationAt(ProgramRun app, int index)
        {
            string line = app.Lines[index];
            return JObject.Parse(JToken.Parse(line.Substring(Information.Length).TrimEnd(')')).ToString());
        }

        /// <summary>The program talking to a fresh stand-in server; both end with the test.</summary>
        sealed class Session : System.IDisposable
        {
            public ProgramRun Server;
            public ProgramRun App;
            /// <summary>
            /// One past the first failure alert, so later waits starting here skip output from the
            /// start's own check.
            /// </summary>
            public int Loaded;

            public Session()
            {
                Server = ProgramRun.LicensingServer(out string url);
                App = new ProgramRun(environment: new Dictionary<string, string> { ["FMC_LICENSING_URL"] = url });
                Loaded = App.WaitFor(Failed) + 1;
            }

            /// <summary>Posts a message and waits until the page has the refreshed information.</summary>
            public int Request(string action, string parameters, string serverSees)
            {
                // Counting lines before posting makes the later information wait match only a
                // refresh caused by this post.
                int from = App.Lines.Count;
                App.Post(action, parameters);
                // This matches the first server line containing the text from index 0, so an
                // action already logged at start satisfies it at once.
                Server.WaitFor(serverSees);
                // The failure alert is looked for only after the refreshed information, and its
                // index is returned for later waits.
                return App.WaitFor(Failed, App.WaitFor(Information, from));
            }

            public void Dispose()
            {
                // Quitting first lets the program finish writing its files before the home folder
                // is searched below; `user.config` files are left out of that search.
                Assert.Equal(0, App.Quit());
                // Only a server's grant writes a FULL or TRIAL row into the local registration file.
                Assert.DoesNotContain(Directory.GetFiles(App.Home, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith("user.config")),
                    file => File.ReadAllText(file).Contains("FULL") || File.ReadAllText(file).Contains("TRIAL"));
                App.Dispose();
                Server.Dispose();
            }
        }

        [Fact]
        public void StartChecksRegistrationWithTheServerAndReportsThisMachineUnregistered()
        {
            using var session = new Session();
            var app = session.App;

            ProgramJobTests.WaitInOrder(app, "js: receiveAlertKey(\"___CHECKING_REGISTRATION_ALERT___\")", Information, Failed);
            var information = InformationAt(app, app.WaitFor(Information));
            string deviceId = FMC_FingerPrint.GetHash(System.Environment.MachineName);
            Assert.Equal(("unregistered", "NONE", "NEVERBEFORERUN", "", deviceId, "1.0.0"),
                ((string)information["regType"], (string)information["regLicenseType"], (string)information["regRegistrationState"], (string)information["license"], (string)information["deviceId"], (string)information["version"]));
            int asked = session.Server.WaitFor("searchActivations");
            Assert.Contains($"\"identifier\":\"{deviceId}\"", session.Server.Lines[asked]);
        }

        [Fact]
        public void RegistrationMenuShowsTheRegistrationPageThenItsInformation()
        {
            using var session = new Session();
            // Counted before the menu command so exactly one extra information call can be
            // checked.
            int before = session.App.Count(Information);

            session.App.Send("menuNavigateRegistration:");
            // This is a raw line, not a posted JSON message; the navigation call is awaited only
            // after the start's output.
            int shown = session.App.WaitFor("js: TopLevelNav_Registration()", session.Loaded);
            session.App.WaitFor(Information, shown);
            Assert.Equal(before + 1, session.App.Count(Information));
        }

        [Fact]
        public void RefreshAsksTheServerAgain()
        {
            using var session = new Session();

            session.Request("C#RegistrationDataRefresh", "", "searchActivations");
            // One search from the start plus one from the refresh.
            Assert.Equal(2, session.Server.Count("searchActivations"));
        }

        [Fact]
        public void AnAddedLicenceIsCheckedAndRefused()
        {
            using var session = new Session();

            session.Request("C#RegistrationAddLicense", "AAAA-BBBB-CCCC", "checkLicense");
            int asked = session.Server.WaitFor("checkLicense");
            Assert.Contains("\"license\":\"AAAA-BBBB-CCCC\"", session.Server.Lines[asked]);
            session.App.WaitFor("js: receiveAlertKey(\"__REGISTRATION_INDETERMINATE_ERROR__\")", session.Loaded);
            // The last information line still reports no licence type after the refusal.
            Assert.Equal("NONE", (string)InformationAt(session.App, session.App.Lines.FindLastIndex(l => l.StartsWith(Information)))["regLicenseType"]);
            // The refused check must stop the program before it asks for activation.
            Assert.Equal(0, session.Server.Count("activateLicense"));
        }

        [Fact]
        public void RemovingTheLicenceAsksTheServerToDeactivateIt()
        {
            using var session = new Session();

            session.Request("C#RegistrationInformationRemove", "", "deactivateLicense");
            session.App.WaitFor("js: receiveAlertKey(\"__REGISTRATION_API_ERROR__\")", session.Loaded);
        }

        [Fact]
        public void ATrialIsAskedForAndRefusedSoTheLicenceCheckStaysInForce()
        {
            using var session = new Session();

            int refreshed = session.Request("C#RegistrationTrial", "", "activateTrial");
            session.App.WaitFor("js: receiveAlertKey(\"__REGISTRATION_API_ERROR__\")", session.Loaded);
            Assert.Equal("NEVERBEFORERUN", (string)InformationAt(session.App, session.App.Lines.FindLastIndex(l => l.StartsWith(Information)))["regRegistrationState"]);

            session.App.Post("C#RequestDataByCategory", "TableField");
            // After the refused trial, a data request ends in another failure alert, found only
            // past the refresh.
            session.App.WaitFor(Failed, refreshed + 1);
        }

        [Fact]
        public void AnUnreachableServerLeavesTheMachineUnregisteredWithAnAlert()
        {
            // Default settings point the licensing URL at a port with no listener.
            using var app = new ProgramRun();

            int alert = app.WaitFor("js: receiveAlertKey(\"FMPerception can not reach the registration server.");
            int information = app.WaitFor(Information, alert);
            app.WaitFor(Failed, information);
            Assert.Equal("unregistered", (string)InformationAt(app, information)["regType"]);

            app.Post("C#RegistrationAddLicense", "AAAA-BBBB-CCCC");
            // With no server, adding a licence gives the indeterminate alert rather than the API
            // error.
            app.WaitFor("js: receiveAlertKey(\"__REGISTRATION_INDETERMINATE_ERROR__\")", information);
            Assert.Equal(0, app.Quit());
        }
    }
}
