/*
 * Each test builds a `Feed`: a temporary folder holding zero-filled installers of given sizes and
 * an appcast listing them, served by an `HttpListener` on a free loopback port. `Feed.Start`
 * launches the program with its appcast setting aimed at that feed, its temporary folder inside
 * its home, and a shell script named `xdg-open` first on `PATH` that appends its arguments to
 * `opened.txt` in the home. `AfterStartChecks` waits until the start's registration check has
 * failed and the appcast has been fetched, then asks for the version list. The tests then check
 * the new-version alert, the listed versions, downloads and the install request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FMComparison.Tests
{
    /// <summary>
    /// The update jobs, run from the program's start against an update feed that each test serves
    /// on loopback: an appcast and the installers it names.
    /// </summary>
    [Collection("Program runs")]
    public class UpdateJobTests
    {
        /// <summary>Serves the files of one folder over HTTP on 127.0.0.1 until disposed.</summary>
        sealed class Feed : IDisposable
        {
            /// <summary>
            /// Closing this listener in `Dispose` is what stops the `Serve` loop.
            /// </summary>
            readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// The folder is created once per feed and not removed by `Dispose`.
            /// </summary>
            public readonly string Folder = Directory.CreateTempSubdirectory("fmc-feed-").FullName;
            public readonly string Url;
            /// <summary>
            /// Every path asked for is queued, found or not, so tests can see what the program
            /// fetched.
            /// </summary>
            public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

            public Feed(params (string version, string pubDate, string installer, int size)[] items)
            {
                // A loopback URL on a port free when chosen; its trailing slash is the form an
                // `HttpListener` prefix needs.
                Url = ProgramRun.Unreachable();
                listener.Prefixes.Add(Url);
                listener.Start();
                Task.Run(Serve);

                var channel = new System.Text.StringBuilder();
                foreach (var (version, pubDate, installer, size) in items)
                {
                    // Installers hold only zero bytes; `size` alone decides what a download test
                    // sees.
                    File.WriteAllBytes(Path.Combine(Folder, installer), new byte[size]);
                    // The release-notes URL is padded with spaces, and the notes files are never
                    // written, so any request for them gets 404. The enclosure length matches the
                    // file size.
                    channel.Append($"<item><title>FMComparison {version}</title><pubDate>{pubDate}</pubDate>" +
                        $"<releaseNotesLink> {Url}notes-{version}.html </releaseNotesLink>" +
                        $"<enclosure url=\"{Url}{installer}\" version=\"{version}\" length=\"{size}\" type=\"application/octet-stream\"/></item>");
                }
                // Items appear in the order given, which
                // `TheVersionListCarriesEveryVersionOfTheFeed` expects the program to keep.
                File.WriteAllText(Path.Combine(Folder, "appcast.xml"), $"<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\"><channel><title>FMComparison</title>{channel}</channel></rss>");
            }

            void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // `GetContext` throws once the listener is closed, and returning then ends the
                    // serving task.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    // The leading slash is trimmed so `Path.Combine` does not treat the request
                    // path as rooted and drop the folder.
                    string path = Path.Combine(Folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                    Requests.Enqueue(context.Request.Url.AbsolutePath);
                    if (File.Exists(path))
                    {
                        byte[] content = File.ReadAllBytes(path);
                        context.Response.ContentLength64 = content.Length;
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else
                    {
                        // An unknown name, such as the 9.9.9 installer, gets 404 with an empty
                        // body.
                        context.Response.StatusCode = 404;
                    }
                    // Each request is answered before the next is taken, so the feed serves one
                    // request at a time.
                    context.Response.Close();
                }
            }

            /// <summary>
            /// The program with its update feed setting pointed here, its downloads in its own
            /// temporary folder, and a system opener on its PATH that notes what it is asked to open.
            /// </summary>
            public ProgramRun Start()
            {
                string home = Directory.CreateTempSubdirectory("fmc-home-").FullName;
                string bin = Directory.CreateDirectory(Path.Combine(home, "bin")).FullName;
                // The script receives whatever the program asks the system to open and appends it
                // as one line.
                File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" >> \"$HOME/opened.txt\"\n");
                // Without the execute bit the shell would not run the script from `PATH`.
                File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                // `TMPDIR` ends in a slash; downloads are expected at `home/tmp/<installer name>`.
                return new ProgramRun(home, new Dictionary<string, string>
                {
                    ["FMC_APPCAST_URL"] = Url + "appcast.xml",
                    ["TMPDIR"] = Directory.CreateDirectory(Path.Combine(home, "tmp")).FullName + "/",
                    ["PATH"] = bin + ":" + Environment.GetEnvironmentVariable("PATH"),
                });
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        /// <summary>
        /// The program's own version is 1.0.0, as the registration tests read it, so only feed
        /// versions above that raise this alert.
        /// </summary>
        const string Alert = "js: receiveAlertKey(\"___NEW_VERSION_ALERT___\")";

        static int AfterStartChecks(ProgramRun app, Feed feed)
        {
            int loaded = app.WaitFor("js: receiveAlertKey(\"___FAILED_REGISTRATION_ERROR___\")");
            // Polls every 50 ms with no time limit until the start's own appcast request has
            // arrived.
            while (!feed.Requests.Contains("/appcast.xml"))
            {
                System.Threading.Thread.Sleep(50);
            }
            // A second request for the versions ends after the start's own check.
            app.Post("C#RequestAutoUpdateVersionInformation");
            // The returned index points at the list call, which can be parsed for the versions.
            return app.WaitFor("js: versionInformationUpdate(", loaded);
        }

        [Fact]
        public void StartAlertsWhenTheFeedListsANewerVersion()
        {
            using var feed = new Feed(("1.0.1", "Mon, 02 Nov 2026 10:00:00 +00:00", "FMComparison-1.0.1.pkg", 4096));
            using var app = feed.Start();

            AfterStartChecks(app, feed);
            // Exactly one alert for 1.0.1 from the start's check; the extra version request raises
            // none.
            Assert.Equal(1, app.Count(Alert));
            Assert.Equal(0, app.Quit());
        }

        [Fact]
        public void OnlyAHigherVersionNumberCountsAsNewer()
        {
            using var feed = new Feed(
                ("1.0.0", "Mon, 02 Nov 2026 10:00:00 +00:00", "FMComparison-1.0.0.pkg", 4096),
                ("0.10.0", "Mon, 02 Nov 2026 10:00:00 +00:00", "FMComparison-0.10.0.pkg", 4096));
            using var app = feed.Start();

            AfterStartChecks(app, feed);
            // 1.0.0 equals the program's version and 0.10.0 is below it, so neither alerts.
            Assert.Equal(0, app.Count(Alert));
            Assert.Equal(0, app.Quit());
        }

        [Fact]
        public void TheVersionListCarriesEveryVersionOfTheFeed()
        {
            using var feed = new Feed(
                ("1.0.1", "Mon, 02 Nov 2026 10:00:00 +00:00", "FMComparison-1.0.1.pkg", 4096),
                ("0.9.0", "sometime last spring", "FMComparison-0.9.0.pkg", 4096));
            using var app = feed.Start();

            int listed = AfterStartChecks(app, feed);
            string line = app.Lines[listed];
            var versions = JArray.Parse(JToken.Parse(line.Substring("js: versionInformationUpdate(".Length).TrimEnd(')')).ToString());
            Assert.Equal(0, app.Quit());

            // Order and count follow the feed, including the item whose date cannot be parsed.
            Assert.Equal(new[] { "1.0.1", "0.9.0" }, versions.Select(v => (string)v["version"]));
            // The URLs come back without the padding spaces, and the title is the item's `title`
            // text.
            Assert.Equal((feed.Url + "FMComparison-1.0.1.pkg", feed.Url + "notes-1.0.1.html", "FMComparison 1.0.1"),
                ((string)versions[0]["installerURL"], (string)versions[0]["releaseNotesURL"], (string)versions[0]["title"]));
            // The feed's date, given with a zero offset, is compared in UTC.
            Assert.Equal(new DateTime(2026, 11, 2, 10, 0, 0), versions[0]["pubdate"].ToObject<DateTimeOffset>().UtcDateTime);
            // A pubDate the reader cannot parse is read as 1 January 2050.
            Assert.Equal(new DateTime(2050, 1, 1), (DateTime)versions[1]["pubdate"]);
        }

        [Fact]
        public void ADownloadReportsProgressThenSuccessOrWhyItFailed()
        {
            using var feed = new Feed(
                ("1.0.1", "Mon, 02 Nov 2026 10:00:00 +00:00", "FMComparison-1.0.1.pkg", 40000),
                ("1.0.2", "Mon, 09 Nov 2026 10:00:00 +00:00", "FMComparison-1.0.2.pkg", 60));
            using var app = feed.Start();
            int from = AfterStartChecks(app, feed);

            string good = feed.Url + "FMComparison-1.0.1.pkg";
            app.Post("C#RequestInstallDownload", new JObject { ["url"] = good }.ToString());
            // The 40000-byte installer must report 100 percent progress and then success for the
            // same URL.
            ProgramJobTests.WaitInOrder(app, $"js: installProgressUpdate(\"{good}\",100)", $"js: installMessageReceived(\"{good}\", \"SUCCESS\")");

            // A download of 100 bytes or less is not a success.
            string small = feed.Url + "FMComparison-1.0.2.pkg";
            app.Post("C#RequestInstallDownload", new JObject { ["url"] = small }.ToString());
            // Waits start at `from`, so each download's message is found regardless of the order
            // in which they finish.
            int tooSmall = app.WaitFor($"js: installMessageReceived(\"{small}\", ", from);

            string missing = feed.Url + "FMComparison-9.9.9.pkg";
            app.Post("C#RequestInstallDownload", new JObject { ["url"] = missing }.ToString());
            int failed = app.WaitFor($"js: installMessageReceived(\"{missing}\", ", from);
            Assert.Equal(0, app.Quit());

            Assert.DoesNotContain("SUCCESS", app.Lines[tooSmall]);
            // The message for an installer missing from the feed carries the server's 404 status.
            Assert.Contains("404", app.Lines[failed]);
            // The successful download is kept whole in the program's temporary folder.
            Assert.Equal(40000, new FileInfo(Path.Combine(app.Home, "tmp", "FMComparison-1.0.1.pkg")).Length);
        }

        [Fact]
        public void InstallOpensTheDownloadedInstallerButNotAnotherVersion()
        {
            using var feed = new Feed(
                ("1.0.1", "Mon, 02 Nov 2026 10:00:00 +00:00", "FMComparison-1.0.1.pkg", 4096),
                ("1.0.2", "Mon, 09 Nov 2026 10:00:00 +00:00", "FMComparison-1.0.2.pkg", 4096));
            using var app = feed.Start();
            AfterStartChecks(app, feed);
            string downloaded = feed.Url + "FMComparison-1.0.1.pkg";
            app.Post("C#RequestInstallDownload", new JObject { ["url"] = downloaded }.ToString());
            int done = app.WaitFor($"js: installMessageReceived(\"{downloaded}\", \"SUCCESS\")");

            // 1.0.2 was never downloaded, so this install request is refused with the logged
            // message and nothing is opened.
            app.Post("C#RequestPerformInstall", new JObject { ["url"] = feed.Url + "FMComparison-1.0.2.pkg" }.ToString());
            app.WaitFor("Requested to install a different version than had been most recently downloaded.", done);
            app.Post("C#RequestPerformInstall", new JObject { ["url"] = downloaded }.ToString());
            string opened = Path.Combine(app.Home, "opened.txt");
            // Polls up to 200 times at 50 ms, about ten seconds, for the script to write its file.
            for (int i = 0; i < 200 && !File.Exists(opened); i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            Assert.Equal(0, app.Quit());

            // The opener received the path of the downloaded 1.0.1 installer in the temporary
            // folder, not the feed URL.
            Assert.Equal(Path.Combine(app.Home, "tmp", "FMComparison-1.0.1.pkg"), File.ReadAllText(opened).Trim());
        }
    }
}
