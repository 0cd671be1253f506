/*
 * Turns back-end events and direct calls into JavaScript statements and runs them in the page
 * hosted by webView. OnProgressEvent maps each FMC_ProgressEvent type it handles to one of the
 * sender methods, passing along the event's oldNew, message and progressPct fields; the other
 * public methods are called directly. Each sender builds one call expression, quoting text through
 * JsStringLiteral and formatting fractional numbers with the invariant culture, then hands it to
 * actuallyBroadcast. actuallyBroadcast moves the evaluation onto the main thread. webView has to
 * be assigned before the first broadcast.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FMComparison_Core;
using WebKit;

namespace FMComparison
{
    // Receives progress events from C# code and pushes information into the browser front-end.

    public class FMC_JavascriptBroadcaster
    {
        /// <summary>
        /// The page every script is sent to. No constructor assigns it, so the owner sets it. It is
        /// read on each broadcast rather than captured once, so replacing it redirects later
        /// broadcasts.
        /// </summary>
        public WKWebView webView;


        public FMC_JavascriptBroadcaster() {
        }


        /// <summary>
        /// Fans a progress event out to the matching sender. The same three fields mean different
        /// things per case: oldNew can be a side, a diff type, a URL, a preset name or a data
        /// payload; message can be text, a key or JSON; and progressPct is either a percentage or,
        /// when cast to int, a count.
        /// </summary>
        protected internal void OnProgressEvent( object sender, FMC_ProgressEventArgs e ) {

            switch (e.eventName) {

                case FMC_ProgressEvent.FileParseProgressUpdate:
                    fileParseProgressUpdate( e.oldNew, e.progressPct );
                    break;

                case FMC_ProgressEvent.FileParseStatusUpdate:
                    fileParseStatusUpdate( e.oldNew, e.message );
                    break;

                case FMC_ProgressEvent.FileParseCountUpdate:
                    // The cast truncates toward zero, so a progressPct of 7.9 arrives as a count
                    // of 7.
                    fileParseCountUpdate( e.oldNew, e.message, (int)e.progressPct );
                    break;

                case FMC_ProgressEvent.FilePickerResponseBroadcast:
                    filePickerResponseBroadcast( e.oldNew, e.message );
                    break;


                case FMC_ProgressEvent.ComparisonProgressUpdate:
                    ComparisonProgressUpdate( e.progressPct );
                    break;

                case FMC_ProgressEvent.ComparisonStatusUpdate:
                    ComparisonStatusUpdate( e.message );
                    break;


                case FMC_ProgressEvent.DiffCountUpdate:
                    // The same truncating cast applies here: a progressPct of 42.0 becomes the
                    // call diffCountUpdate(type, key, 42), with oldNew as the type and message as
                    // the key.
                    diffCountUpdate( e.oldNew, e.message, (int)e.progressPct );
                    break;

                // For the four data channels the JSON payload travels in oldNew, not in message.
                case FMC_ProgressEvent.DataPreviewDataSend:
                    DataPreviewDataSend( e.oldNew );
                    break;

                case FMC_ProgressEvent.DataDetailDataSend:
                    DataDetailDataSend(e.oldNew);
                    break;

                case FMC_ProgressEvent.ChildDataPreviewDataSend:
                    ChildDataPreviewDataSend( e.oldNew );
                    break;

                case FMC_ProgressEvent.ChildDataDetailDataSend:
                    ChildDataDetailDataSend( e.oldNew );
                    break;


                case FMC_ProgressEvent.RegistrationInformationBroadcast:
                    registrationInformationBroadcast( e.message );
                    break;

                case FMC_ProgressEvent.VersionListBroadcast:
                    versionBroadcast( e.message );
                    break;

                case FMC_ProgressEvent.VersionDownloadProgressUpdate:
                    // Here the URL comes from message and the percentage from progressPct.
                    VersionDownloadProgressUpdate( e.message, e.progressPct );
                    break;

                case FMC_ProgressEvent.VersionUpdateResultMessage:
                    // Unlike the download progress case, the URL for the result message comes from
                    // oldNew.
                    VersionUpdateResultMessage( e.oldNew, e.message );
                    break;

                case FMC_ProgressEvent.ConfigurationMessageUpdate:
                    // A configuration message is shown through the registration alert channel,
                    // receiveAlertKey.
                    RegistrationErrorMessage( e.message );
                    break;


                case FMC_ProgressEvent.FMC_GraphOrgDataUpdated:
                    FMC_GraphOrgDataUpdated();
                    break;


                case FMC_ProgressEvent.ConfigurationSettingsDataSend_CategoriesPreset:
                    // For the three preset events, oldNew holds the preset name and message holds
                    // its details. Both are sent together in one call.
                    ConfigurationSettingsDataSend_CategoriesPreset( e.oldNew, e.message );
                    break;

                case FMC_ProgressEvent.ConfigurationSettingsDataSend_LinkingPreset:
                    ConfigurationSettingsDataSend_LinkingPreset( e.oldNew, e.message );
                    break;

                case FMC_ProgressEvent.ConfigurationSettingsDataSend_RelevantChangesPreset:
                    ConfigurationSettingsDataSend_RelevantChangesPreset( e.oldNew, e.message );
                    break;


                case FMC_ProgressEvent.ConfigurationSettingsDataSend_CategoriesDetails:
                    // The three details events send only message.
                    ConfigurationSettingsDataSend_CategoriesDetails(e.message );
                    break;

                case FMC_ProgressEvent.ConfigurationSettingsDataSend_LinkingDetails:
                    ConfigurationSettingsDataSend_LinkingDetails( e.message );
                    break;

                case FMC_ProgressEvent.ConfigurationSettingsDataSend_RelevantChangesDetails:
                    ConfigurationSettingsDataSend_RelevantChangesDetails( e.message );
                    break;


                case FMC_ProgressEvent.DataPreviewExportItems:
                    DataPreviewExportItems( e.oldNew );
                    break;

                case FMC_ProgressEvent.DataPreviewExportDetails:
                    DataPreviewExportDetails( e.oldNew );
                    break;

                case FMC_ProgressEvent.DataPreviewExportChildren:
                    DataPreviewExportChildren( e.oldNew );
                    break;

                default:
                    // Any event type without a case above throws. A new event type therefore needs
                    // a case here before it is raised.
                    throw new Exception( "Unhandled Progress Event Type" );
            }

        }


        // ## Configuration
        public void SetDarkMode( bool data )
        {
            // The bool is formatted with its .NET text inside single quotes, so the page receives
            // the string 'True' or 'False', not a JavaScript boolean.
            string js = string.Format("setDarkMode('{0}')", data );
            actuallyBroadcast( js );
        }

        public void versionBroadcast( string data ) {
            // data is quoted as one string argument, so the page receives its exact text.
            string js = "versionInformationUpdate(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }


        /// <summary >
        /// updates browser using Javascript via the web view
        /// </summary >
        /// <param name="url">url for which the progress event occurs</param>
        /// <param name="pct">Progress from 0.0 .. 100.0</param>
        public void VersionDownloadProgressUpdate( string url, double pct )
        {
            // pct is formatted with the invariant culture, so a locale with a decimal comma still
            // gives installProgressUpdate one numeric argument.
            string js = string.Format(CultureInfo.InvariantCulture, "installProgressUpdate({0},{1})", JsStringLiteral(url), pct);
            actuallyBroadcast(js);
        }

        /// <summary >
        /// updates browser using Javascript via the web view
        /// </summary >
        /// <param name="message">Message to return to front-end with the version installation result</param>
        public void VersionUpdateResultMessage( string url, string message )
        {
            // Both arguments are quoted. A null URL or message arrives as an empty string because
            // JsStringLiteral substitutes "" for null.
            string js = "installMessageReceived(" + JsStringLiteral(url) + ", " + JsStringLiteral(message) + ")";
            actuallyBroadcast(js);
        }

        public void registrationInformationBroadcast( string data ) {
            string js = "registrationInformationUpdate(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }

        public void RegistrationErrorMessage( string message )
        {
            string js = "receiveAlertKey(" + JsStringLiteral( message ) + ")";
            actuallyBroadcast( js );
        }


        // ## Backend Control

        public void topLevelNavBroadcast( string category ) {
            // The category text becomes part of the function name rather than an argument, so a
            // category of Scripts calls TopLevelNav_Scripts(). The category has to match a
            // function the page defines.
            string js = "TopLevelNav_" + category + "()";
            actuallyBroadcast( js );
        }

        public void filePickerResponseBroadcast( string oldNew, string data ) {
            // oldNew selects the function the same way: a value of X calls filePickerResponse_X
            // with data as its only argument.
            string js = "filePickerResponse_" + oldNew + "(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }

        public void folderPickerResponseBroadcast( string tag, string status, string path ) {

            // The three values are packed into one JSON object, and that JSON text is then quoted
            // again. The page therefore receives a single string such as
            // {"tag":"t","status":"s","path":"p"}, which it parses itself.
            Dictionary<string, Object> pickedResultData = new Dictionary<string, Object>() { { "tag", tag }, { "status", status }, { "path", path } };
            string pickedResult = JsonConvert.SerializeObject( pickedResultData );

            string js = "folderPickerResponse(" + JsStringLiteral( pickedResult ) + ")";
            actuallyBroadcast( js );
        }

        public void saveFilePickerResponseBroadcast( string tag, string status, string path, string fileName ) {

            // Same double encoding as the folder picker, with fileName as a fourth key in the
            // object.
            Dictionary<string, Object> pickedResultData = new Dictionary<string, Object>() { { "tag", tag }, { "status", status }, { "path", path }, { "fileName", fileName } };
            string pickedResult = JsonConvert.SerializeObject( pickedResultData );

            string js = "saveFilePickerResponse(" + JsStringLiteral( pickedResult ) + ")";
            actuallyBroadcast( js );
        }

        // ## Comparison

        public void fileParseCountUpdate( string oldNew, string type, int count ) {
        }


        public void fileParseProgressUpdate( string oldNew, double pct ) {

            // As with the other pct calls, the number's text does not depend on the current culture.
            string js = string.Format(CultureInfo.InvariantCulture, "fileParseProgressUpdate({0}, {1})", JsStringLiteral(oldNew), pct);
            actuallyBroadcast(js);

        }

        public void fileParseStatusUpdate( string oldNew, string msg ) {

            string js = "fileParseStatusUpdate(" + JsStringLiteral( oldNew ) + ", " + JsStringLiteral( msg ) + ")";
            actuallyBroadcast( js );
        }

        public void diffCountUpdate( string type, string key, int count ) {
            // The two texts are quoted and count follows as a bare number, e.g.
            // diffCountUpdate("t", "k", 3).
            string js = string.Format("diffCountUpdate({0}, {1}, {2})", JsStringLiteral(type), JsStringLiteral(key), count);
            actuallyBroadcast(js);
        }


        public void DEV_EnteredDevMode() {
            string js = "DEV_EnteredDevMode()";
            actuallyBroadcast( js );
        }


        public void windowFontSizeChange( int newSize ) {

           // newSize goes in as a bare integer argument.
           string js = string.Format("windowFontSizeChange({0})", newSize);
           actuallyBroadcast( js );

        }

        public void ComparisonBegin() {
            string js = "comparisonBegins()";
            actuallyBroadcast( js );
        }

        public void ComparisonEnd() {
            string js = "comparisonEnds()";
            actuallyBroadcast( js );
        }

        public void ComparisonProgressUpdate( double pct ) {
            // The exact script sent is also written to the log with a leading --, so the log shows
            // what the page was asked to run.
            string js = string.Format(CultureInfo.InvariantCulture, "comparisonProgressUpdate({0})", pct);
            FMC_Log.WriteLine("--" + js);
            actuallyBroadcast( js );
        }

        public void ComparisonStatusUpdate( string msg ) {
            string js = "comparisonStatusUpdate(" + JsStringLiteral( msg ) + ")";
            FMC_Log.WriteLine("--" + js);
            actuallyBroadcast( js );
        }

        public void DataPreviewCategorySend( string category ) {
            string js = "dataPreviewCategoryChannel(" + JsStringLiteral( category ) + ")";
            actuallyBroadcast( js );
        }

        public void FMC_GraphOrgDataUpdated() {
            string js = "FMC_GraphOrgDataUpdated()";
            actuallyBroadcast(js);
        }


        /// <summary>
        /// data is passed as one quoted string argument, so any JSON in it reaches the page as
        /// text, not as an object literal. The same holds for the other data and export channels
        /// below.
        /// </summary>
        public void DataPreviewDataSend( string data ) {
            string js = "dataPreviewDataChannel(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }

        public void ChildDataPreviewDataSend( string data ) {
            string js = "childDataPreviewDataChannel(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }

        public void DataPreviewExportItems(string data) {
            string js = "dataPreviewExportItems(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }

        public void DataPreviewExportDetails( string data ) {
            string js = "dataPreviewExportDetails(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }

        public void DataPreviewExportChildren( string data ) {
            string js = "dataPreviewExportChildren(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }


        public void DataDetailDataSend(string data) {
            string js = "dataDetailDataChannel(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }

        public void ChildDataDetailDataSend( string data ) {
            string js = "childDataDetailDataChannel(" + JsStringLiteral( data ) + ")";
            actuallyBroadcast( js );
        }


        // Settings

        public void ConfigurationSettingsDataSend_CategoriesPreset(string preset, string details) {
            // The preset name and its details go out together as two string arguments.
            actuallyBroadcast("configurationSettingsDataSend_CategoriesPreset(" + JsStringLiteral(preset) + ", " + JsStringLiteral(details) + ")");
        }

        public void ConfigurationSettingsDataSend_LinkingPreset(string preset, string details) {
            actuallyBroadcast("configurationSettingsDataSend_LinkingPreset(" + JsStringLiteral(preset) + ", " + JsStringLiteral(details) + ")");
        }

        public void ConfigurationSettingsDataSend_RelevantChangesPreset(string preset, string details) {
            actuallyBroadcast("configurationSettingsDataSend_RelevantChangesPreset(" + JsStringLiteral(preset) + ", " + JsStringLiteral(details) + ")");

        }


        public void ConfigurationSettingsDataSend_CategoriesDetails(string data) {
            actuallyBroadcast("configurationSettingsDataSend_CategoriesDetails(" + JsStringLiteral(data) + ")");
        }

        public void ConfigurationSettingsDataSend_LinkingDetails(string data) {
            actuallyBroadcast("configurationSettingsDataSend_LinkingDetails(" + JsStringLiteral(data) + ")");
        }

        public void ConfigurationSettingsDataSend_RelevantChangesDetails(string data) {
            actuallyBroadcast("configurationSettingsDataSend_RelevantChangesDetails(" + JsStringLiteral(data) + ")");
        }





        // MISCELLANEOUS / DEBUG


        public void RequestDebugData() {
            actuallyBroadcast("window.requestDebugData()");
        }

        public void InvalidMessageSentToBackEnd( string data )
        {
            actuallyBroadcast("invalidMessageSentToBackEnd(" + JsStringLiteral(data) + ")");
        }

        public void PreferenceStringRetrieved( string key, string value )
        {
            // Sends a key and its value back to the page. A null value arrives as an empty string.
            actuallyBroadcast("preferenceStringRetrieved(" + JsStringLiteral(key) + ", " + JsStringLiteral(value) + ")");
        }






        // Send messages to Javascript running in browser

        private void actuallyBroadcast( string javascriptQuery )
        {
            // The script runs on the main thread, as WebKit requires; its result is ignored.
            // webView must be set before any broadcast, or this line throws.
            this.webView.InvokeOnMainThread(() => this.webView.EvaluateJavaScript(javascriptQuery, null));
            return;
        }

        // Encodes a value as a quoted JavaScript string literal.
        private static string JsStringLiteral( string value )
        {
            // JSON string encoding doubles as JavaScript quoting: the result is wrapped in double
            // quotes, with quotes, backslashes and control characters escaped, so the text a"b
            // becomes "a\"b". Null is replaced first, so the page gets "" instead of the bare word
            // null.
            return JsonConvert.SerializeObject( value ?? "" );
        }

    }

}
