using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FMComparison.Tests
{
    /// <summary>
    /// The program started as the README starts it, from its built output, talking through the
    /// macOS stand-in on standard input and output. Each run gets its own home folder (settings
    /// store, Desktop) unless it is handed the one of an earlier run, and its licensing server and
    /// update feed settings point at this machine (by default at ports where nothing listens).
    /// The same runs a stand-in server from the test output.
    /// </summary>
    public sealed class ProgramRun : IDisposable
    {
        readonly Process process;
        readonly List<string> output = new List<string>();

        public string Home { get; }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Unreachable() => $"http://127.0.0.1:{FreePort()}/";

        /// <summary>The licensing server's stand-in, listening on a free port of this machine.</summary>
        public static ProgramRun LicensingServer(out string url)
        {
            int port = FreePort();
            url = $"http://127.0.0.1:{port}/api/v1/licensing/actions";
            var server = new ProgramRun(dll: "LicensingServer.dll", arguments: port.ToString());
            server.WaitFor("listening on");
            return server;
        }

        public ProgramRun(string home = null, IDictionary<string, string> environment = null, string dll = "FMComparison.dll", string arguments = "")
        {
            Home = home ?? Directory.CreateTempSubdirectory("fmc-home-").FullName;
            Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, dll)}\" {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Home,
            };
            start.Environment["HOME"] = Home;
            start.Environment.Remove("XDG_DATA_HOME");
            start.Environment["FMC_LICENSING_URL"] = Unreachable();
            start.Environment["FMC_APPCAST_URL"] = Unreachable() + "appcast.xml";
            foreach (var (name, value) in environment ?? new Dictionary<string, string>())
            {
                start.Environment[name] = value;
            }
            process = Process.Start(start);
            process.StandardInput.AutoFlush = true;
            process.OutputDataReceived += (sender, e) => Collect(e.Data);
            process.ErrorDataReceived += (sender, e) => Collect(e.Data == null ? null : "stderr: " + e.Data);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        void Collect(string line)
        {
            if (line == null)
            {
                return;
            }
            lock (output)
            {
                output.Add(line);
                Monitor.PulseAll(output);
            }
        }

        public List<string> Lines
        {
            get { lock (output) { return output.ToList(); } }
        }

        public void Send(string line) => process.StandardInput.WriteLine(line);

        /// <summary>A message that the page posts; parameters are always a string.</summary>
        public void Post(string action, string parameters = "") =>
            Send(new JObject { ["action"] = action, ["parameters"] = parameters }.ToString(Formatting.None));

        /// <summary>
        /// Waits for the first output line from index 'from' on that contains the text; returns its
        /// index.
        /// </summary>
        public int WaitFor(string text, int from = 0, int seconds = 60)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            lock (output)
            {
                while (true)
                {
                    int index = output.FindIndex(from, line => line.Contains(text));
                    if (index >= 0)
                    {
                        return index;
                    }
                    TimeSpan left = deadline - DateTime.Now;
                    if (left <= TimeSpan.Zero || process.HasExited)
                    {
                        throw new TimeoutException($"No line with {text} after line {from}. Output:\n" + string.Join("\n", output));
                    }
                    Monitor.Wait(output, left < TimeSpan.FromMilliseconds(200) ? left : TimeSpan.FromMilliseconds(200));
                }
            }
        }

        public int Count(string text) => Lines.Count(line => line.Contains(text));

        /// <summary>Sends terminate: and returns the exit code.</summary>
        public int Quit()
        {
            Send("terminate:");
            if (!process.WaitForExit(60000))
            {
                throw new TimeoutException("The program did not quit. Output:\n" + string.Join("\n", Lines));
            }
            process.WaitForExit();
            return process.ExitCode;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill(true);
            }
            process.Dispose();
        }
    }
}
