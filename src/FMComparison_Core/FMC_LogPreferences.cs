/*
 * Keeps one shared logger that, when file logging is switched on, resets a text file on the
 * desktop and appends each line to it. Prepare must run first, because it is what sets path for
 * the file writes. WriteLine goes through the lazily created Instance to WriteLineInst, which
 * opens, writes and closes the file for every line. Close only writes a closing banner.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace FMComparison_Core
{
    public sealed class FMC_LogPreferences
    {
        // Singleton Objc: https://csharpindepth.com/articles/singleton
        private static readonly Lazy<FMC_LogPreferences> lazy = new Lazy<FMC_LogPreferences>(() => new FMC_LogPreferences());
        /// <summary>
        /// Lazy&lt;T&gt; builds the single instance on first access, so Prepare and every later
        /// WriteLine see the same path field.
        /// </summary>
        public static FMC_LogPreferences Instance { get { return lazy.Value; } }
        
        /// <summary>
        /// While this is false, Prepare never sets path and WriteLine sends nothing to the file.
        /// </summary>
        static bool kLOG_TO_FILE = false;
        static bool kLOG_TO_CONSOLE = true;
        /// <summary>
        /// Read only when file logging is on; true empties the file and writes a start line at each
        /// Prepare.
        /// </summary>
        static bool kRESET_LOG_BETWEEN_RUNS = true;

        public string path;


        public FMC_LogPreferences()
        {

        }

        public void Prepare()
        {
            if (kLOG_TO_FILE)
            {
                string deskToPCFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "FMComparison_Preference_Logging.txt");
                if (kRESET_LOG_BETWEEN_RUNS)
                {
                    File.WriteAllText(deskToPCFilePath, string.Empty);
                    // WriteAllText overwrites rather than appends, so this second call leaves the
                    // file holding just the start line.
                    File.WriteAllText(deskToPCFilePath, "Logging started\n");
                }


                // Set after the reset so that later appends go to the same desktop file.
                path = deskToPCFilePath;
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
            if (kLOG_TO_FILE)
            {
                await Instance.WriteLineInst(text);
            }
            if (kLOG_TO_CONSOLE)
            {
            }
        }

        async Task WriteLineInst(string text)
        {
            await FileWriteAsync(path, text);
        }

        public async Task FileWriteAsync(string filePath, string message, bool append = true)
        {
            // Each line opens its own stream in append mode. FileShare.None refuses other handles
            // while it is open, and the final true asks for asynchronous I/O.
            using (FileStream stream = new FileStream(filePath, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            using (StreamWriter sw = new StreamWriter(stream))
            {
                await sw.WriteLineAsync(message);
            }
        }
    }
}
