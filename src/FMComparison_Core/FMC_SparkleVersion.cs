/*
 * Plain holder for one update-feed item: its title, release-notes link, publish date, installer
 * URL and version text.
 */
using System;

namespace FMComparison_Core
{
    public class FMC_SparkleVersion
    {
        public String title;
        public String releaseNotesURL;
        public DateTime pubdate;
        public String installerURL;
        public String version;
    }
}
