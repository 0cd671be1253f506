/*
 * Downloads an update installer to the temporary folder and later launches it, reporting progress
 * and outcome through ProgressEventHandler. performDownload starts the download on a separate
 * thread and returns at once. WebClient callbacks then raise progress percentages, a final 100,
 * and a result message that reads "SUCCESS" or carries an error. ActuallyPerformInstall must come
 * after a finished download, because only performDownload sets installerLocalPath and the URL
 * passed in must match the one this instance was built with.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace FMComparison_Core
{
    public class FMC_LorrivikUpdate
    {
        /// <summary>
        /// Raised directly from every callback and from the install path, so a subscriber has to be
        /// attached before performDownload or ActuallyPerformInstall is called.
        /// </summary>
        public event EventHandler<FMC_ProgressEventArgs> ProgressEventHandler;

        private string installerURL = "";
        private string installerLocalPath = "";
        private string fileName = "";
        private bool availableFlag = true;
        private string license = "";
        /// <summary>
        /// The file name is the last segment of the URL, e.g. ".../Setup.exe" yields "Setup.exe".
        /// </summary>
        public FMC_LorrivikUpdate(string installerURL)
        {
            this.installerURL = installerURL;
            this.fileName = Path.GetFileName(installerURL);
        }

        // This is the main control for performing the software update.
        public async Task<bool> performDownload()
        {

            // Three branches: open a product page, download the installer, or open a checkout page
            // carrying the license key.
            if (transitionMessageFlag)
            {
                Process.Start("http://product.example");
            }
            else if (availableFlag)
            {
                // connect to URL
                // use Path.GetTempPath() for path to temporary directory
                string tempPath = Path.GetTempPath();
                // GetTempPath ends with a separator, so the file name is appended directly, giving
                // the temp folder plus "Setup.exe".
                installerLocalPath = tempPath + this.fileName;
                Trace.WriteLine("SOURCE PATH -> " + installerURL);
                Trace.WriteLine("DOWNLOAD PATH -> " + installerLocalPath);

                this.setupProgressBar();

                // create a thread that starts to download and begin process
                Thread thread = new Thread(() =>
                {

                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                        wc.DownloadFileCompleted += wc_DownloadFileCompleted;
                        wc.DownloadFileAsync(new System.Uri(installerURL), installerLocalPath);
                    }

                });
                thread.Start();
            }
            else
            {
                //used where there is a newer version with different edd license model creator
                Process.Start("https://www.shop.example/checkout/?edd_license_key=" + license + "&download_id=82638");
            }
            // A true result only means the request was started; success or failure arrives later
            // as a VersionUpdateResultMessage event.
            return true;
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            FMC_Log.WriteLine(String.Format("FILE DOWNLOAD PROGRESS -> {0}", e.ProgressPercentage));
            double percentValue = Convert.ToDouble(e.ProgressPercentage);
            // Progress is forwarded as a double from 0 to 100, with the installer URL identifying
            // the download.
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionDownloadProgressUpdate, null, this.installerURL, percentValue));
        }

        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            FMC_Log.WriteLine("FILE DOWNLOAD COMPLETED!!!");
            ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionDownloadProgressUpdate, null, this.installerURL, 100));

            // Make sure the file size is correct.  Sometimes it seems the download fails and results in a 9 KB file.
            var fileSize = GetFileSize(this.installerLocalPath);
            FMC_Log.WriteLine(String.Format("-- File Size -> {0}", fileSize));
            // A file of 100 bytes or less counts as failed even without an error; in that case
            // e.Error is null, so the reported message is null too.
            if (e?.Error == null && fileSize > 100)
            {
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionUpdateResultMessage, this.installerURL, "SUCCESS", -1));
            }
            else
            {
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionUpdateResultMessage, this.installerURL, e?.Error?.Message, -1));
            }

        }

        // Once the update is downloaded, perform the installation by getting out of the way.
        public Boolean ActuallyPerformInstall(string url)
        {
            // Only the installer this instance downloaded may be launched; any other URL raises an
            // error event and returns false.
            if (url == this.installerURL)
            {
                try
                {
                    // Started through the shell, so the system opens the installer with its handler.
                    Process.Start(new ProcessStartInfo(this.installerLocalPath) { UseShellExecute = true });
                }
                catch (Exception e)
                {
                    FMC_Log.WriteLine("EXCEPTION: ActuallyPerformInstall - " + e.Message);
                    ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionUpdateResultMessage, this.installerURL, ("EXCEPTION: Failed to launch install - " + e.Message), -1));
                    return false;
                }

                return true;
            }
            else
            {
                string errorMessage = "Installer issue: Requested to install a different version than had been most recently downloaded.";
                ProgressEventHandler(this, new FMC_ProgressEventArgs(FMC_ProgressEvent.VersionUpdateResultMessage, this.installerURL, errorMessage, -1));
                return false;
            }
        }


        /// <summary>
        /// Returns 0 for a missing file, which the completion check treats as a failed download.
        /// </summary>
        public static long GetFileSize(string filename)
        {
            System.IO.FileInfo info = new System.IO.FileInfo(filename);
            return info.Exists ? info.Length : 0;
        }

        private void setupProgressBar()
        {
        }

        private bool transitionMessageFlag = false;
    }
}
