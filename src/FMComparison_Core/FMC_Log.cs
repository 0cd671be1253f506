/*
 * Provides a process-wide logger reached through a lazily created singleton. It appends lines to a
 * text file on the desktop, but only while file logging is switched on. Prepare must run before
 * any line is written, because it sets the path each write opens. The static WriteLine forwards to
 * the singleton, and each write opens the file, appends one line and closes it again.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace FMComparison_Core
{
    public sealed class FMC_Log
    {
        private static bool kLOG_TO_FILE = false;

        private static bool kLOG_TO_CONSOLE = true;

        private static bool kRESET_LOG_BETWEEN_RUNS = true;

        public string path;

        private static readonly Lazy<FMC_Log> lazy = new Lazy<FMC_Log>(() => new FMC_Log());
        public static FMC_Log Instance { get { return lazy.Value; } }
        public FMC_Log()
        {
        }
        public void Prepare()
        {
            if (kLOG_TO_FILE) {
                var pathString = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "FMComparison_Developer_Logging.txt");
                // With reset on, the file is first emptied and then rewritten with a single header
                // line, so each run starts a fresh log.
                if (kRESET_LOG_BETWEEN_RUNS) {
                    System.IO.File.WriteAllText(pathString, string.Empty);
                    System.IO.File.WriteAllText(pathString, "Logging started\n");
                }
                this.path = pathString;
            }
            WriteLine("PREPARING DESKTOP LOGGING");
            WriteLine("-------------------------------------------");
        }
        public void Close()
        {
            WriteLine("-------------------------------------------");
            WriteLine("CLOSING LOG CONNECTION");
        }
        public static async Task WriteLine(string text)
        {
            // With file logging off, the returned task completes without writing anything.
            if (kLOG_TO_FILE) {
                await Instance.WriteLineInst(text);
            }
        }
        async Task WriteLineInst(string text)
        {
            await this.FileWriteAsync(path, text);
        }

        public async Task FileWriteAsync(string filePath, string message, bool append = true)
        {
            // append true creates the file if needed and writes at its end; false replaces its
            // contents. FileShare.None keeps other handles off the file while the line is written.
            using (var stream = new FileStream(filePath, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            using (var sw = new StreamWriter(stream))
            {
                await sw.WriteLineAsync(message);
            }
        }
    }
}
