/*
 * Carries one progress notification: the event kind, an optional old/new tag, an optional message
 * and a percentage.
 */
using FMComparison_Core;

namespace FMComparison_Core
{
    public class FMC_ProgressEventArgs
    {
        public FMC_ProgressEvent eventName { get; set; }
        public string oldNew { get; set; }
        public string message { get; set; }
        public double progressPct { get; set; }

        public FMC_ProgressEventArgs()
        {

        }

        /// <summary>
        /// An omitted percentage stays -1, so it differs from an explicit 0; an omitted tag or
        /// message stays null.
        /// </summary>
        public FMC_ProgressEventArgs(FMC_ProgressEvent EventName, string OldNew = null, string Message = null, double ProgressPct = -1)
        {
            eventName = EventName;
            oldNew = OldNew;
            message = Message;
            progressPct = ProgressPct;
        }
    }
}
