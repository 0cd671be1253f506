using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Xml;
using System.Threading.Tasks;
using System.Globalization;
using System.Diagnostics;

namespace FMComparison_Core
{
    class FMC_LorrivikSparkle
    {

        private string appcastURL = "https://appupdates.example/fmcomparison/win/FMComparison_Appcast.xml";

        /// <summary>
        /// The variable is read once, at construction. An empty value keeps the default feed.
        /// </summary>
        public FMC_LorrivikSparkle()
        {
            // A setting can point the reader at another update feed, such as one served on this machine.
            string settingURL = Environment.GetEnvironmentVariable("FMC_APPCAST_URL");
            if (!string.IsNullOrEmpty(settingURL))
            {
                appcastURL = settingURL;
            }
        }

        /**
         * This method uses asynchronous processing to pull the appcast XML into a list of SparkleVersion.
         */
        public async Task<List<FMC_SparkleVersion>> checkForUpdates(bool silent = true)
        {
            // downloadVersionXML blocks inside XmlDocument.Load, so Task.Run keeps the download
            // and the parse off the caller's thread.
            return await Task.Run(async () =>
            {
                XmlDocument xmlDoc = await downloadVersionXML();
                return this.ConvertVersionXMLToListOfSparkleVersions(xmlDoc);
            });   
        }

        /**
         * This method simply does the work of pulling down the appcast XML from the server hosting it.
         * Having this as its own method allows us to make sure the try/catch is isolated to that area.
         */
        public async Task<XmlDocument> downloadVersionXML()
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // SecurityProtocol is process-wide, so this limits every later ServicePointManager
                // connection in the process to TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                xmlDoc.Load(appcastURL);
                
                return xmlDoc;
            }
            catch
            {
                Trace.WriteLine("Failed to pull XML.  Catch needs to be more specific to provide more detail");
            }
            // Any failure to load yields null rather than an exception.
            return null;
        }

        /**
         * This ultimately converts the XML version of available downloads (versions of the app that are available) to a .NET wrapper class -- SparkleVersion.
         */
        private List<FMC_SparkleVersion> ConvertVersionXMLToListOfSparkleVersions(XmlDocument doc)
        {
            // Produces one FMC_SparkleVersion per item, in feed order.
            return doc.nodeArrayForPath("/rss/channel/item").ConvertAll(item => ConvertXMLItemToSparkleVersion(item));
        }

        // Helper for the above method, converts each item of XML (each version) to the wrapper class
        private FMC_SparkleVersion ConvertXMLItemToSparkleVersion(XmlNode version)
        {
            FMC_SparkleVersion obj = new FMC_SparkleVersion();

            String versionValue = version.stringForPath("./enclosure/@version");
            String pubDateString = version.stringForPath("./pubDate");
            DateTime pubDate;
            CultureInfo provider = CultureInfo.InvariantCulture;
            try
            {
                // The invariant culture makes the day and month names parse as English whatever
                // the machine's culture.
                pubDate = DateTime.ParseExact(pubDateString, "ddd, dd MMM yyyy HH:mm:ss K", provider);
            }
            catch (Exception)
            {
                // Sometimes appcast files are manaully maintained, this is just a catch-all for a date format that doesn't correctly inform our app of the release date.
                pubDate = new DateTime(2050, 1, 1);
            }


            obj.title = version.stringForPath("./title");
            // Trim drops the whitespace and newlines around the link text in the XML.
            obj.releaseNotesURL = version.stringForPath("./releaseNotesLink").Trim();
            obj.pubdate = pubDate;
            obj.installerURL = version.stringForPath("./enclosure/@url");
            obj.version = versionValue;

            return obj;
        }
    }
}
