using System;
using System.IO;
using System.Runtime.InteropServices;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CoreGraphics;
using System.Threading.Tasks;
using FMComparison_Core;
using WebKit;
using ObjCRuntime;
using System.Collections.Generic;
using System.Net;
using System.Diagnostics;

namespace FMComparison
{
    [Register("ViewController")]
    public partial class ViewController : NSViewController, IWKUIDelegate, IWKNavigationDelegate, IWKScriptMessageHandler
    {
        readonly NSString themeKeyString = new NSString("AppleInterfaceThemeChangedNotification");
        readonly Selector modeSelector = new Selector("themeChanged:");
       
        public bool kDEV_MODE = false;
        private string kDEV_MODE_URL = "http://localhost:8080";
        private bool kDEV_MODE_FONT_PREFERENCES_APPLIED = true;

        private FMC_Processor processor;

        private int windowFontSize;
        private bool flagREGISTERED_ON_THIS_MACHINE = false;
        private bool flagDARK_MODE = false;

        private FMC_JavascriptBroadcaster broadcaster = new FMC_JavascriptBroadcaster();

        private FMC_RegistrationWrapper RegistrationWrapper;

#pragma warning disable

        private string FileNameOld = "";
        private string FileNameNew = "";

        private ProcessStatus processStatusOld;
        private ProcessStatus processStatusNew;
        private ProcessStatus processStatusCompare;

        private FMC_AdvancedConfigurationSettings AdvancedConfigurationSettings;
        private bool CheckingRegistration = true;
        private int kMAX_FONT_SIZE = 20;
        private int kMIN_FONT_SIZE = 8;

#pragma warning restore

        [Export("themeChanged:")]
        public void ThemeChanged(NSObject change)
        {
            if (NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle") == "Dark")
            {
                Console.WriteLine("Now Dark");
                broadcaster.SetDarkMode(true);
            }
            else
            {
                Console.WriteLine("Now not Dark");
                broadcaster.SetDarkMode(false);
            }
        }

        public void sendRegistrationInformationToUI()
        {
            string deviceId = FMC_FingerPrint.GetSerialNumber();
            FMC_Log.WriteLine("deviceId -> " + deviceId);
            object tmpRegData;
            switch (RegistrationWrapper.regRegistrationState)
            {
                case RegistrationStateType.FullActive:
                    tmpRegData = new
                    {
                        regType = "registered",
                        regLicenseType = RegistrationWrapper.regLicenseType.ToString().ToUpper(),
                        regRegistrationState = RegistrationWrapper.regRegistrationState.ToString().ToUpper(),
                        regLicenseEndDate = RegistrationWrapper.regLicenseEndDate.ToLongDateString(),
                        regLicenseStartDate = RegistrationWrapper.regLicenseStartDate.ToLongDateString(),
                        license = RegistrationWrapper.license,
                        deviceId = deviceId,
                        version = FMC_InfoPListReader.getVersionNumber()
                    };
                    break;
                case RegistrationStateType.FullExpiredButActiveVersion:
                    tmpRegData = new
                    {
                        regType = "registered",
                        regLicenseType = RegistrationWrapper.regLicenseType.ToString().ToUpper(),
                        regRegistrationState = RegistrationWrapper.regRegistrationState.ToString().ToUpper(),
                        regLicenseEndDate = RegistrationWrapper.regLicenseEndDate.ToLongDateString(),
                        regLicenseStartDate = RegistrationWrapper.regLicenseStartDate.ToLongDateString(),
                        license = RegistrationWrapper.license,
                        deviceId = deviceId,
                        version = FMC_InfoPListReader.getVersionNumber()
                    };
                    break;
                case RegistrationStateType.TrialInProgress:
                    tmpRegData = new
                    {
                        regType = "registered",
                        regLicenseType = RegistrationWrapper.regLicenseType.ToString().ToUpper(),
                        regRegistrationState = RegistrationWrapper.regRegistrationState.ToString().ToUpper(),
                        regLicenseEndDate = RegistrationWrapper.regLicenseEndDate.ToLongDateString(),
                        regLicenseStartDate = RegistrationWrapper.regLicenseStartDate.ToLongDateString(),
                        license = RegistrationWrapper.license,
                        deviceId = deviceId,
                        version = FMC_InfoPListReader.getVersionNumber()
                    };
                    break;
                case RegistrationStateType.FullExpired:
                    tmpRegData = new
                    {
                        regType = "unregistered",
                        regLicenseType = RegistrationWrapper.regLicenseType.ToString().ToUpper(),
                        regRegistrationState = RegistrationWrapper.regRegistrationState.ToString().ToUpper(),
                        regLicenseEndDate = RegistrationWrapper.regLicenseEndDate.ToLongDateString(),
                        regLicenseStartDate = RegistrationWrapper.regLicenseStartDate.ToLongDateString(),
                        license = RegistrationWrapper.license,
                        deviceId = deviceId,
                        version = FMC_InfoPListReader.getVersionNumber()
                    };
                    break;
                case RegistrationStateType.TrialExpired:
                    tmpRegData = new
                    {
                        regType = "unregistered",
                        regLicenseType = RegistrationWrapper.regLicenseType.ToString().ToUpper(),
                        regRegistrationState = RegistrationWrapper.regRegistrationState.ToString().ToUpper(),
                        regLicenseEndDate = RegistrationWrapper.regLicenseEndDate.ToLongDateString(),
                        regLicenseStartDate = RegistrationWrapper.regLicenseStartDate.ToLongDateString(),
                        license = "",
                        deviceId = deviceId,
                        version = FMC_InfoPListReader.getVersionNumber()
                    };
                    break;
                case RegistrationStateType.NeverBeforeRun:
                    tmpRegData = new
                    {
                        regType = "unregistered",
                        regLicenseType = RegistrationWrapper.regLicenseType.ToString().ToUpper(),
                        regRegistrationState = RegistrationWrapper.regRegistrationState.ToString().ToUpper(),
                        regLicenseEndDate = "",
                        regLicenseStartDate = "",
                        license = "",
                        deviceId = deviceId,
                        version = FMC_InfoPListReader.getVersionNumber()
                    };
                    break;
                case RegistrationStateType.Unknown:
                    tmpRegData = new
                    {
                        regType = "unregistered",
                        regLicenseType = RegistrationWrapper.regLicenseType.ToString().ToUpper(),
                        regRegistrationState = RegistrationWrapper.regRegistrationState.ToString().ToUpper(),
                        regLicenseEndDate = "",
                        regLicenseStartDate = "",
                        license = "",
                        deviceId = deviceId,
                        version = FMC_InfoPListReader.getVersionNumber()
                    };
                    break;
                default:
                    tmpRegData = new
                    {
                        regType = "unregistered",
                        regLicenseType = RegistrationWrapper.regLicenseType.ToString().ToUpper(),
                        regRegistrationState = RegistrationWrapper.regRegistrationState.ToString().ToUpper(),
                        regLicenseEndDate = "",
                        regLicenseStartDate = "",
                        license = "",
                        deviceId = deviceId,
                        version = FMC_InfoPListReader.getVersionNumber()
                    };
                    break;
            }

            string regData = JsonConvert.SerializeObject(tmpRegData);
            broadcaster.registrationInformationBroadcast(regData);
        }

        public ViewController(IntPtr handle) : base(handle)
        {

        }

        public override void ViewDidLoad()
        {
            FMC_Log.WriteLine("ViewController.ViewDidLoad:");

            base.ViewDidLoad();

            processor = new FMC_Processor();

            WKUserContentController userController = webView.Configuration.UserContentController;
            userController.AddScriptMessageHandler(this, "jsHandler");

            WKUserScript script = new WKUserScript(new NSString("function probe() {console.log('probe');} "),
                                                            WKUserScriptInjectionTime.AtDocumentEnd, true);

            userController.AddUserScript(script);
            webView.Configuration.SetUrlSchemeHandler(new FMCMAC_CustomSchemeHandler(), "custom-scheme");

            webView.viewController = this; //maintain wk reference to window in the wk object
            setupBrowserPrefs();
            broadcaster.webView = webView;
            RegistrationWrapper = new FMC_RegistrationWrapper(broadcaster);

            webView.UIDelegate = this;
            webView.NavigationDelegate = this;
            WebViewDidFinishRenderingFirstTime = false;
            LoadAppropriateBaseURL(kDEV_MODE);
            windowFontSize = Settings.FontSize;

            FMC_Log.WriteLine("ViewController.ViewDidLoad: - DONE");

            //DARK MODE
            // Detect dark mode
            var darkModeString = NSUserDefaults.StandardUserDefaults.PersistentDomainForName(NSUserDefaults.GlobalDomain)[new NSString("AppleInterfaceStyle")];
            var isDarkMode = darkModeString != null && darkModeString is NSString s && s.ToString().ToLower() == "dark";
            FMC_Log.WriteLine($"DARK MODE: {isDarkMode}");
            flagDARK_MODE = isDarkMode;

            // Add observer for theme changes
            NSDistributedNotificationCenter.GetDefaultCenter().AddObserver(
                this,
                modeSelector,
                themeKeyString,
                null);
        }

        public override void ViewWillAppear()
        {
            processor.ProgressEventHandler += broadcaster.OnProgressEvent;
            processor.SetupProcessor();
        }

        protected override void Dispose(bool disposing)
        {
            // The theme observer added in ViewDidLoad goes with the controller.
            NSDistributedNotificationCenter.GetDefaultCenter().RemoveObserver(this);
            base.Dispose(disposing);
        }

        private NSDocument Document()
        {
            return WindowController()?.Document;
        }
        private NSWindowController WindowController()
        {
            return View?.Window?.WindowController as NSWindowController;
        }

        public override void ViewDidAppear()
        {
            FMC_Log.WriteLine("ViewController.ViewDidAppear:");
            base.ViewDidAppear();

            broadcaster.windowFontSizeChange(windowFontSize);
            SendConfigurationSettingsToUI();
        }

        void setupBrowserPrefs()
        {
            var preferences = webView.Configuration.Preferences;
            preferences.SetValueForKey(NSNumber.FromBoolean(true), new NSString("developerExtrasEnabled"));      
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }
        public async Task<Boolean> GatherRegistrationData()
        {
            var isSuccess = await RegistrationWrapper.requestCurrentRegistrationData(true);

            if (RegistrationWrapper.regLicenseType == RegistrationLicenseType.Full || RegistrationWrapper.regLicenseType == RegistrationLicenseType.Trial)
            {
                this.flagREGISTERED_ON_THIS_MACHINE = true;
                InformUIOfRegistrationSuccess();
            }
            else
            {
                this.flagREGISTERED_ON_THIS_MACHINE = false;
            }

            return isSuccess;
        }

        public void InformUIOfCheckingRegistration()
        {
            if (CheckingRegistration)
                broadcaster.RegistrationErrorMessage("___CHECKING_REGISTRATION_ALERT___");
        }

        public void InformUIOfRegistrationSuccess()
        {
            broadcaster.RegistrationErrorMessage("___SUCCESS___");
        }

        public void InformUIOfRegistrationIssues()
        {
            RegistrationLicenseType licenseType = RegistrationWrapper.regLicenseType;
            if (licenseType == RegistrationLicenseType.None || licenseType == RegistrationLicenseType.Unknown)
                broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");


            DateTime plistReleaseDate = FMC_InfoPListReader.getPListReleaseDate();
            DateTime regLicenseEndDate = RegistrationWrapper.regLicenseEndDate;
            DateTime defaultBlankEndDate = new DateTime(1, 1, 1);
            var bufferedRegLicenseEndDate = regLicenseEndDate.addDays(1);

            if (plistReleaseDate > bufferedRegLicenseEndDate && defaultBlankEndDate != regLicenseEndDate)
                broadcaster.RegistrationErrorMessage("___EXPIRED_REGISTRATION_ERROR___");
        }

        public void InformUIOfNewerVersions(List<FMC_SparkleVersion> versions)
        {
            if (versions != null && versions.Count > 0)
                broadcaster.RegistrationErrorMessage("___NEW_VERSION_ALERT___");
        }

        bool IsReadyToStartComparison()
        {
            if (processStatusOld == ProcessStatus.Complete && 
                processStatusNew == ProcessStatus.Complete &&
                processStatusCompare == ProcessStatus.Requested)
            {
                return true;
            }
            return false;
        }

        bool IsReadyToQueueComparison()
        {
            if (processStatusOld != ProcessStatus.UNDETERMINED &&           // old is complete, processing, or queued, not UNDETERMINED
                processStatusNew != ProcessStatus.UNDETERMINED &&           // new is complete, processing, or queued, not UNDETERMINED
                (processStatusCompare == ProcessStatus.UNDETERMINED ||
                processStatusCompare == ProcessStatus.Complete ||           // comparison is undetermined, complete, requested
                processStatusCompare == ProcessStatus.Requested))
            {
                return true;
            }
            return false;
        }

        void RequestComparison()
        {
            if (IsReadyToStartComparison())
            {
                StartComparisonIfQueued();
            }
            else if (IsReadyToQueueComparison())
            {
                this.processStatusCompare = ProcessStatus.Requested;
                StartComparisonIfQueued();
            }
            else
            {
                broadcaster.ComparisonEnd(); ///incorrect execution point
            }
        }

        void StartComparisonIfQueued()
        {
            if (IsReadyToStartComparison())
            {
                this.processStatusCompare = ProcessStatus.Processing;
                SetWindowName();
                BeginComparison();
            }
        }
        void SetWindowName()
        {
            string newName = FileNameOld + " –> " + FileNameNew;

            InvokeOnMainThread(() =>
            {
                NSDocument currDocument = this?.Document();
                if (currDocument != null)
                {
                    currDocument.DisplayName = newName;
                }
                NSWindowController currWindowController = this?.WindowController();
                if (currWindowController != null)
                {
                    currWindowController.SynchronizeWindowTitleWithDocumentName();
                }
            });
        }

        void SendConfigurationSettingsToUI()
        {
            FMC_Log.WriteLine($"SendConfigurationSettingsToUI:");
            broadcaster.ConfigurationSettingsDataSend_CategoriesPreset(Settings.CategoryPreset, Settings.CategoryDetails);
            broadcaster.ConfigurationSettingsDataSend_LinkingPreset(Settings.LinkingPreset, Settings.LinkingDetails);
            broadcaster.ConfigurationSettingsDataSend_RelevantChangesPreset(Settings.ChangesPreset, Settings.ChangesDetails);
        }

        public void Preferences_StoreUIString(string key, string val)
        {
            Settings.Preferences_StoreUIString(key, val);
            return;
        }
        public void Preferences_RetrieveUIString(string key)
        {
            var value = Settings.Preferences_RetrieveUIString(key);
            FMC_Log.WriteLine("VC - key retrieved - " + value);
            broadcaster.PreferenceStringRetrieved(key, value);
        }

        void ChangeFontSize(int delta)
        {
            int tempFontSize = windowFontSize + delta;
            tempFontSize = Math.Clamp(tempFontSize, kMIN_FONT_SIZE, kMAX_FONT_SIZE);
            windowFontSize = tempFontSize;
            broadcaster.windowFontSizeChange(windowFontSize);
            Settings.PreferenceUpdate_FontSize(windowFontSize);
        }

        void menuSupportCompletion(string supportData)
        {
            FMC_Log.WriteLine($"menu option - menuSupport:");
            var lineEnd = "\r";
            var prefix = $"mailto:support@vendor.example?subject=FMComparison%20Support%20Issue%20or%20Feature%20Request&body=";
            var body = $"" + lineEnd +
                lineEnd +
                lineEnd +
                lineEnd +
                $"------------------------------------------------" + lineEnd +
                $"DO NOT EDIT BELOW THE LINE" + lineEnd +
                lineEnd +
                $"FMComparison Version:   {FMC_InfoPListReader.getVersionNumber()}" + lineEnd +
                $"Platform:   macOS" + lineEnd +
                $"Registration Type:   {RegistrationWrapper.regLicenseType.ToString()}" + lineEnd +
                $"Expiration Date:   {RegistrationWrapper.regLicenseEndDate.ToLongDateString()}" + lineEnd +
                $"License Key:   {RegistrationWrapper.license}" + lineEnd +
                $"Machine ID:   {RegistrationWrapper.identifier}" + lineEnd +
                $"Configuration Settings:   {supportData}" + lineEnd;

            string url = WebUtility.UrlEncode(body);

            url = url.Replace("+", "%20");
            OpenURL(prefix + url);
        }

        void OpenURL(string url)
        {
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
        }
        void DisplayDeveloperTools()
        {
            FMC_Log.WriteLine("DisplayDeveloperTools() - Start");
         NSDictionary error;
         var appleScript = new NSAppleScript(@"tell application ""System Events""
				tell process ""FMComparison""
					perform action ""AXShowMenu"" of UI element 1 of scroll area 1 of group 1 of group 1 of window 1
					perform action ""AXPress"" of menu item ""Inspect Element"" of menu 1 of group 1 of window 1
				end tell
			end tell
			");

            if (appleScript != null)
            {
                var state = appleScript.ExecuteAndReturnError(out error);
                if (state != null)
                {
                    FMC_Log.WriteLine("APPLESCRIPT - SUCCESS - " + state.StringValue);
                }
                else
                {
                    FMC_Log.WriteLine("APPLESCRIPT - ERROR - " + error.Description + " --- " + error.DebugDescription);
                }
            }
            FMC_Log.WriteLine("DisplayDeveloperTools() - COMPLETE");
        }

        void LoadAppropriateBaseURL(bool devMode)
        {
            if (devMode)
            {
                FMC_Log.WriteLine("Loading web content from local server");
                var request = new NSUrlRequest(new NSUrl(kDEV_MODE_URL));
                webView.LoadRequest(request);
            }
            else
            {
                FMC_Log.WriteLine("Loading web content from app bundle");
                var str_file_url = "./js/index.html";
                var file_url = Path.Combine(NSBundle.MainBundle.ResourcePath, str_file_url);

                // IMPORTANT - prepends "file://" to the url string as well, required by LoadFileUrl
                NSUrl url = NSUrl.CreateFileUrl(new string[] { file_url }).FilePathUrl;

                //load the index.html page so that we can receive events back from it
                webView.LoadFileUrl(url, url);
            }

        }

        public void DisplayAlertForDevURL()
        {
            NSAlert alert = new NSAlert();

            alert.MessageText = "URL for Developer Mode?";
            alert.InformativeText = "This setting is window specific.  If you make a new window, you'll have to do this again.  Leave blank to disable developer mode (for embedded HTML).";

            alert.AddButton("OK");
            alert.AddButton("Cancel");

            alert.AlertStyle = NSAlertStyle.Informational;

            // Create a new NSView object with a frame size of 200 x 50
            var view = new NSView(new CGRect(0, 0, 200, 50));

            // Add an input NSTextField with a frame size of 200 x 24
            var input = new NSTextField(new CGRect(0, 26, 200, 24));
            input.StringValue = kDEV_MODE_URL;

            // Add a checkbox below the input with a frame size of 200 x 24
            var checkbox = new NSButton(new CGRect(0, 0, 200, 24));
            checkbox.SetButtonType(NSButtonType.Switch);
            checkbox.Title = "Apply font size preferences";
            checkbox.State = NSCellStateValue.On;

            view.AddSubview(input);
            view.AddSubview(checkbox);

            // Set the NSAlert's accessory view to the newly created NSView object
            alert.AccessoryView = view;

            NSWindowController windowRef = this.WindowController();
            NSWindow NSWindow = null;
            if (windowRef != null)
                NSWindow = this.WindowController().Window;

            if (NSWindow != null)
            {
                alert.BeginSheetForResponse(NSWindow, result =>
                {
                    FMC_Log.WriteLine($"Alert Result: {result}");
                    if (result == (int)NSAlertButtonReturn.First)
                    {
                        if (input.StringValue == "")
                        {
                            this.kDEV_MODE = false;
                        }
                        else
                        {
                            this.kDEV_MODE = true;
                            this.kDEV_MODE_URL = input.StringValue;
                        }

                        this.WebViewDidFinishRenderingFirstTime = false;
                        LoadAppropriateBaseURL(this.kDEV_MODE);

                        if (checkbox.State == NSCellStateValue.On)
                        {
                            this.kDEV_MODE_FONT_PREFERENCES_APPLIED = true;
                        }
                        else
                        {
                            this.kDEV_MODE_FONT_PREFERENCES_APPLIED = false;
                        }
                    }
                });
            }
        }


        private void writeStringToFile(string text, string fileName)
        {
            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), fileName), text);
        }

        [Export("webView:decidePolicyForNavigationAction:decisionHandler:")]
        public void DecidePolicy(WebKit.WKWebView webView, WebKit.WKNavigationAction navigationAction, Action<WebKit.WKNavigationActionPolicy> decisionHandler)
        {
            //This method is called when a URL is going to be loaded by the web view
            FMC_Log.WriteLine("webView:decidePolicyForNavigationAction:decisionHandler");
            NSUrl url = navigationAction.Request.Url;
            string scheme = url.Scheme;

            FMC_Log.WriteLine(string.Format("url->{0}      scheme->{1}", url, scheme));

            if (url.AbsoluteString == @"https://appupdates.vendor.example/fmcomparison/help/index.htm" ||
                url.AbsoluteString == @"https://appupdates.vendor.example/fmcomparison/win/latestFMComparison.php" ||
                url.AbsoluteString == @"https://appupdates.vendor.example/fmcomparison/mac/latestFMComparison.php")
            {
                NSWorkspace.SharedWorkspace.OpenUrl(url);
                decisionHandler(WKNavigationActionPolicy.Cancel);

            }
            else if (scheme.Contains("mailto"))
            {
                FMC_Log.WriteLine(" -- Mailto link: Proceed to open in external browser");
                NSWorkspace.SharedWorkspace.OpenUrl(url);
                decisionHandler(WKNavigationActionPolicy.Cancel);
            }
            else if (this.kDEV_MODE)
            {
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
            else if (url != null && url.AbsoluteString == "about:blank")
            {
                FMC_Log.WriteLine(" -- Proceed (about:blank)...");
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
            else if (url != null && url.AbsoluteString.StartsWith(@"https://appupdates.vendor.example/") && scheme == "https")
            {
                FMC_Log.WriteLine(" -- Proceed (AppUpdates)...");
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
            else if (url != null && scheme != null && scheme.Contains("custom-scheme"))
            {
                FMC_Log.WriteLine(" -- Proceed (custom-scheme)...");
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
            else if (url != null && scheme != null && scheme.Contains("file"))
            {
                FMC_Log.WriteLine(" -- Proceed (local)...");
                decisionHandler(WKNavigationActionPolicy.Allow);
            }
            else
            {
                FMC_Log.WriteLine(" -- Proceed - Open in external browser");
                NSWorkspace.SharedWorkspace.OpenUrl(url);
                decisionHandler(WKNavigationActionPolicy.Cancel);
            }
        }

        private bool WebViewDidFinishRenderingFirstTime = false;
        [Export("webView:didFinishNavigation:")]
        public void DidFinishNavigation(WebKit.WKWebView webView, WebKit.WKNavigation navigation)
        {
            FMC_Log.WriteLine("webView:didFinishNavigation:");
            if (!WebViewDidFinishRenderingFirstTime)
            {
                if ((!kDEV_MODE) || (kDEV_MODE && kDEV_MODE_FONT_PREFERENCES_APPLIED))
                {
                    broadcaster.windowFontSizeChange(windowFontSize);
                    SendConfigurationSettingsToUI();
                    ThemeChanged(null);
                }
                WebViewDidFinishRenderingFirstTime = true;

                InformUIOfCheckingRegistration();
                Task.Run(async () =>
                {
                    await GatherRegistrationData();
                    sendRegistrationInformationToUI();
                    InformUIOfRegistrationIssues();
                });

                Task.Run(async () =>
                {
                    var versions = await this.processor.GetMoreRecentVersionData();
                    InformUIOfNewerVersions(versions);
                });
            }
        }

        /// <summary>
        /// Receive JS Messages here.
        /// </summary>
        [Export("userContentController:didReceiveScriptMessage:")]
        public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message)
        {
            //To receive a message from JavaScript in a WebView, you must 
            //create a WKUserContentController, with a script message handler 
            //and add it to the configuration of your webView.  In this project
            //  and example, we have done that in the ViewDidLoad()
            JObject msgData = JObject.Parse(message.Body.ToString());
            string action = msgData["action"].ToString();
            string parameters = msgData["parameters"].ToString();
            bool hideParameters = action == "C#RegistrationAddLicense";

            FMC_Log.WriteLine($"Received JS Event - {(hideParameters ? action : message.Body.ToString())}");
            FMC_Log.WriteLine("Parsed JS Event - " + action + " -> " + (hideParameters ? "***" : parameters));

            FMC_Log.WriteLine("Action - " + action);
            switch (action)
            {
                case "C#RequestFile":           //OldNew
                    {
                        var oldNew = parameters;        // OLD or NEW
                        if (flagREGISTERED_ON_THIS_MACHINE)
                        {
                            SelectXMLFile(oldNew);

                        }
                        else
                        {
                            this.processStatusOld = ProcessStatus.UNDETERMINED;
                            broadcaster.filePickerResponseBroadcast(oldNew, $"EVENT_Import_Canceled - " + oldNew);
                            broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                        }
                        break;
                    }
                case "C#RequestFolder":       //Tag
                    {
                        var tag = parameters;
                        if (flagREGISTERED_ON_THIS_MACHINE)
                            SelectFolder(tag);
                        else
                        {
                            this.processStatusOld = ProcessStatus.UNDETERMINED;
                            broadcaster.folderPickerResponseBroadcast(tag, "CANCELED", string.Empty);
                            broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                        }
                        break;
                    }
                case "C#SelectSaveFile":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        try
                        {
                            JObject jsonParams = JObject.Parse(parameters);
                            string tag = jsonParams["tag"]?.ToString();
                            string directory = jsonParams["directory"]?.ToString();
                            string fileName = jsonParams["fileName"]?.ToString();

                            SelectSaveFile(tag, directory, fileName);
                        }
                        catch (Exception)
                        {
                            string tag2 = JObject.Parse(parameters)["tag"]?.ToString();
                            this.processStatusOld = ProcessStatus.UNDETERMINED;
                            broadcaster.saveFilePickerResponseBroadcast(tag2, "CANCELED", string.Empty, string.Empty);
                            broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                        }
                    }
                    else
                    {
                        broadcaster.saveFilePickerResponseBroadcast(JObject.Parse(parameters)["tag"]?.ToString(), "CANCELED", string.Empty, string.Empty);
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                    }
                    break;
                case "C#BeginComparison":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        try
                        {
                            JObject test = JObject.Parse(parameters);
                            AdvancedConfigurationSettings = new FMC_AdvancedConfigurationSettings();
                            AdvancedConfigurationSettings.Payload = test;
                            RequestComparison();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                            broadcaster.InvalidMessageSentToBackEnd("___INVALID_ADVANCED_CONFIGURATION___");
                        }
                    }
                    else
                    {
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                    }
                    break;
                case "C#SavePresets":
                    if (string.IsNullOrEmpty(parameters) || (parameters == "IGNORE_PARAMETER"))
                    {
                        break;
                    }
                    try
                    {
                        JObject advancedChoicesPayload = JObject.Parse(parameters);
                        string categoryPreset = advancedChoicesPayload["categories"]?.ToString();
                        string linkingPreset = advancedChoicesPayload["linking"]?.ToString();
                        string changesPreset = advancedChoicesPayload["changes"]?.ToString();

                        categoryPreset = string.IsNullOrEmpty(categoryPreset) ? "Application Default" : categoryPreset;
                        linkingPreset = string.IsNullOrEmpty(linkingPreset) ? "Sequential" : linkingPreset;
                        changesPreset = string.IsNullOrEmpty(changesPreset) ? "Application Default" : changesPreset;

                        Settings.PreferenceUpdate_CategoryPreset(categoryPreset);
                        Settings.PreferenceUpdate_LinkingPreset(linkingPreset);
                        Settings.PreferenceUpdate_ChangesPreset(changesPreset);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        broadcaster.InvalidMessageSentToBackEnd("___INVALID_ADVANCED_CONFIGURATION___");
                    }
                    break;

                case "C#RequestDataByCategory":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        string category = parameters;
                        RetrieveDataByCategory(category);
                    }
                    else
                    {
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                    }
                    break;
                case "C#RequestRowsByIDs":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        var listv = JArray.Parse(parameters);
                        List<string> stringList = new List<string>();

                        foreach (var id in listv)
                        {
                            var universe_id = id.ToObject<string>();
                            stringList.Add(universe_id);
                        }
                        RetrieveDataByIDs(stringList, "PARENT");
                    }
                    else
                    {
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                    }
                    break;

                case "C#RequestChildRowsByIDs":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        var listv = JArray.Parse(parameters);
                        List<string> stringList = new List<string>();

                        foreach (var id in listv)
                        {
                            var universe_id = id.ToObject<string>();
                            stringList.Add(universe_id);
                        }
                        RetrieveDataByIDs(stringList, "CHILD");        //CHILD
                    }
                    else
                    {
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                    }
                    break;
                case "C#RequestChildDiffData":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        var id = parameters;
                        RetrieveChildDataByID(id);
                    }
                    else
                    {
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                    }
                    break;
                case "C#ExportItems_JSON":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        var list = JArray.Parse(parameters);
                        List<string> stringList = new List<string>();

                        foreach (var category in list)
                        {
                            var cat = category.ToObject<string>();
                            stringList.Add(cat);
                        }
                        RetrieveDataByCategories_Export(stringList, "LIST");
                    }
                    else
                    {
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                    }
                    break;
                case "C#ExportDetails_JSON":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        var list = JArray.Parse(parameters);
                        List<string> stringList = new List<string>();

                        foreach (var category in list)
                        {
                            var cat = category.ToObject<string>();
                            stringList.Add(cat);
                        }
                        RetrieveDataByCategories_Export(stringList, "DETAIL");
                    }
                    else
                    {
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                    }
                    break;
                case "C#ExportChildren_JSON":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        var list = JArray.Parse(parameters);
                        List<string> stringList = new List<string>();

                        foreach (var category in list)
                        {
                            var cat = category.ToObject<string>();
                            stringList.Add(cat);
                        }
                        RetrieveDataByCategories_Export(stringList, "CHILDREN");        //CHILD
                    }
                    else
                    {
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                    }
                    break;
                case "C#KeyCommand":
                    FMC_Log.WriteLine("RECEIVED KEY COMMAND FROM JS");
                    break;
                case "C#RequestAutoUpdateVersionInformation":
                    //Called when the updater is in the foreground
                    RetrieveAutoUpdateVersionData();
                    break;
                case "C#RequestInstallDownload":
                    {
                        JObject json = JObject.Parse(parameters);
                        string urlpath = json["url"].ToString();
                        FMC_Log.WriteLine("Received request to install version: (" + urlpath + ")");
                        Task.Run(async () =>
                        {
                            await processor.DownloadUpdateVersion(urlpath);
                        });
                        break;
                    }
                case "C#RequestPerformInstall":
                    {
                        JObject json = JObject.Parse(parameters);
                        string urlpath = json["url"].ToString();
                        FMC_Log.WriteLine("Received request to perform install:  (" + urlpath + ")");
                        processor.ActuallyPerformInstall(urlpath);
                        break;
                    }
                case "C#LoadXMLWithHardcodedPath_DEVELOPER":
                    if (flagREGISTERED_ON_THIS_MACHINE)
                    {
                        JObject json = JObject.Parse(parameters);
                        var oldNew = json["oldNew"].ToString();
                        var path = json["path"].ToString();
                        Task.Run(async () =>
                        {
                            await HandleXmlPathRequest(oldNew, path);
                        });
                        break;
                    }
                    else
                    {
                        broadcaster.RegistrationErrorMessage("___FAILED_REGISTRATION_ERROR___");
                        break;
                    }
                case "C#SendSetting_userDefinedCategoryPreset":
                    {
                        string preset = parameters;
                        Task.Run(async () =>
                        {
                            Settings.PreferenceUpdate_CategoryPreset(preset);
                        });
                        break;
                    }
                case "C#SendSetting_userDefinedLinkingPreset":
                    {
                        string preset = parameters;
                        Task.Run(async () =>
                        {
                            Settings.PreferenceUpdate_LinkingPreset(preset);
                        });
                        break;
                    }
                case "C#SendSetting_userDefinedChangesPreset":
                    {
                        string preset = parameters;
                        Task.Run(async () =>
                        {
                            Settings.PreferenceUpdate_ChangesPreset(preset);
                        });
                        break;
                    }

                case "C#SendSetting_userDefinedCategoryGroups":
                    {
                        string categories = parameters;
                        Task.Run(async () =>
                        {
                            Settings.PreferenceUpdate_CategoryDetails(categories);
                            broadcaster.ConfigurationSettingsDataSend_CategoriesDetails(Settings.CategoryDetails);
                        });
                        break;
                    }
                case "C#SendSetting_userDefinedLinkingCustom":
                    {
                        string linkingRules = parameters;
                        Task.Run(async () =>
                        {
                            Settings.PreferenceUpdate_LinkingDetails(linkingRules);
                            broadcaster.ConfigurationSettingsDataSend_LinkingDetails(Settings.LinkingDetails);
                        });
                        break;
                    }
                case "C#SendSetting_userDefinedChangeItems":
                    {
                        string changeItems = parameters;
                        Task.Run(async () =>
                        {
                            Settings.PreferenceUpdate_ChangesDetails(changeItems);
                            broadcaster.ConfigurationSettingsDataSend_RelevantChangesDetails(Settings.ChangesDetails);
                        });
                        break;
                    }
                case "C#SendDebugDataToBackend":
                    if (supportRequestCompleted)
                        break;                                      //the timeout already sent the support mail
                    supportRequestCompleted = true;
                    string supportData = parameters;
                    menuSupportCompletion(supportData);
                    break;
                case "C#WriteStringToFile":
                    FMC_Log.WriteLine("Received request to write to file.");
                    Task.Run(async () =>
                    {
                        await processor.WriteStringToFile_Exposed(parameters);
                    });
                    break;
                case "C#WriteStringToPath":
                    FMC_Log.WriteLine("Received request to write to path.");
                    Task.Run(async () =>
                    {
                        try
                        {
                            await processor.WriteStringToPath_Exposed(parameters);
                            broadcaster.RegistrationErrorMessage("___EXPORT_COMPLETE___");
                        }
                        catch(Exception e)
                        {
                            FMC_Log.WriteLine(e.Message);
                            broadcaster.RegistrationErrorMessage("___EXPORT_ERROR___");
                            throw;
                        }
                    });
                    break;

                case "C#RegistrationDataRefresh":
                    {
                        Task.Run(async () =>
                        {
                            await GatherRegistrationData();
                            sendRegistrationInformationToUI();
                            InformUIOfRegistrationIssues();
                        });
                        break;
                    }
                case "C#RegistrationAddLicense":
                    {
                        RegistrationWrapper.license = parameters;  //needs to go above the FIRST program load delay

                        Task.Run(async () =>
                        {
                            await RegistrationWrapper.requestFullLicenseActivation("");
                            await GatherRegistrationData();
                            sendRegistrationInformationToUI();
                            InformUIOfRegistrationIssues();
                        });
                        break;
                    }
                case "C#RegistrationInformationRemove":
                    {
                        Task.Run(async () =>
                        {
                            Console.WriteLine("Deregistering");
                            await RegistrationWrapper.requestFullLicenseDeActivation();
                            Console.WriteLine("--Deregistered");
                            await GatherRegistrationData();
                            sendRegistrationInformationToUI();
                            InformUIOfRegistrationIssues();
                        });
                        break;
                    }
                case "C#RegistrationTrial":
                    {
                        RegistrationWrapper.license = null;  //needs to go above the FIRST program load delay

                        Task.Run(async () =>
                        {
                            await RegistrationWrapper.requestTrialActivation();
                            await GatherRegistrationData();
                            sendRegistrationInformationToUI();
                            InformUIOfRegistrationIssues();
                        });
                        break;
                    }
                case "C#PreferencesStoreString":
                    if (string.IsNullOrEmpty(parameters) || (parameters == "IGNORE_PARAMETER"))
                    {
                        break;
                    }
                    try
                    {
                        JObject preferencesPayload = JObject.Parse(parameters);
                        //StoreString Key: UIWindowStates  Val:{ "cssClass":"layout90_10","layout90_10":"opened_right",... }
                        string key = preferencesPayload["key"]?.ToString();
                        string val = preferencesPayload["value"]?.ToString();

                        if (string.IsNullOrEmpty(key))
                        {
                            FMC_Log.WriteLine("C#PreferencesStoreString - key was null or empty - " + parameters);
                        }
                        else
                        {
                            this.Preferences_StoreUIString(key, val);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        broadcaster.InvalidMessageSentToBackEnd("___INVALID_PREFERENCE_STRING_STORAGE___");
                    }
                    break;
                case "C#PreferencesRetrieveString":
                    if (string.IsNullOrEmpty(parameters) || (parameters == "IGNORE_PARAMETER"))
                    {
                        break;
                    }
                    try
                    {
                        JObject preferencesPayload = JObject.Parse(parameters);
                        string key = preferencesPayload["key"]?.ToString();

                        if (string.IsNullOrEmpty(key))
                        {
                            FMC_Log.WriteLine("C#PreferencesStoreString - key was null or empty - " + parameters);
                        }
                        else
                        {
                            this.Preferences_RetrieveUIString(key);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        broadcaster.InvalidMessageSentToBackEnd("___INVALID_PREFERENCE_STRING_RETRIEVAL___");
                    }
                    break;

                default:
                    FMC_Log.WriteLine($"ERROR: InvalidMessageSentToBackEnd ({message.Body})");
                    broadcaster.InvalidMessageSentToBackEnd(message.Body.ToString());
                    break;
            }
        }

        async Task SelectXMLFile(string oldNew)
        {
            ProcessStatus oldReset = this.processStatusOld;
            ProcessStatus newReset = this.processStatusNew;
            FMC_Log.WriteLine("Handling File Selection");

            if (oldNew == "OLD")
            {
                if (processStatusOld == ProcessStatus.Processing)
                    return;                                         //don't do anything if we are processing a file
                else
                    this.processStatusOld = ProcessStatus.Processing;
            }
            else if (oldNew == "NEW")
            {
                if (processStatusNew == ProcessStatus.Processing)
                    return;                                         //don't do anything if we are processing a file
                else
                    this.processStatusNew = ProcessStatus.Processing;
            }
            else
            {
                FMC_Log.WriteLine("ERROR: Unanticipated OldNew value -> " + oldNew);
            }

            NSOpenPanel op = NSOpenPanel.OpenPanel;
            op.CanChooseFiles = true;
            op.CanChooseDirectories = false;
            op.AllowedFileTypes = new string[] { "xml" };
            if (op.RunModal() == (int)NSModalResponse.OK)
            {
                NSUrl selectedUrl = op.Urls[0];
                if (selectedUrl != null)
                {
                    var selectedPath = selectedUrl.Path;
                    await HandleXmlPathRequest(oldNew, selectedPath);

                }
                else
                {
                    if (oldNew == "OLD")
                    {
                        this.processStatusOld = ProcessStatus.UNDETERMINED;
                    }
                    else if (oldNew == "NEW")
                    {
                        this.processStatusNew = ProcessStatus.UNDETERMINED;
                    }
                    else
                    {
                        FMC_Log.WriteLine("ERROR: Unanticipated OldNew value -> " + oldNew);
                    }

                    broadcaster.filePickerResponseBroadcast(oldNew, $"EVENT_Import_Canceled - " + oldNew);
                }

            }
            else
            {
                if (oldNew == "OLD")
                {
                    this.processStatusOld = oldReset;
                }
                else if (oldNew == "NEW")
                {
                    this.processStatusNew = newReset;
                }
                else
                {
                    FMC_Log.WriteLine("ERROR: Unanticipated OldNew value -> " + oldNew);
                }

                broadcaster.filePickerResponseBroadcast(oldNew, $"EVENT_Import_Canceled - " + oldNew);
            }
        }

        async Task<Boolean> HandleXmlPathRequest(string oldNew, string path)
        {
            if (oldNew == "OLD")
            {
                this.processStatusOld = ProcessStatus.Processing;
            }
            else if (oldNew == "NEW")
            {
                this.processStatusNew = ProcessStatus.Processing;
            }
            else
            {
                FMC_Log.WriteLine("ERROR: Unanticipated OldNew value -> " + oldNew);
            }
            FMC_Log.WriteLine("Handling Import - FOUND -> " + path + " ");

            var fileData = new FileInfo(path);
            string safeFilename = fileData.Name;
            long fileSize = fileData.Length;
            DateTime fileDate = fileData.CreationTime;
            string wordbreakedPath = path.Replace("/", "/<wbr>");

            // new code for emeding of actual file name 
            if (oldNew == "OLD")
            {
                FileNameOld = safeFilename;
            }
            else if (oldNew == "NEW")
            {
                FileNameNew = safeFilename;
            }
            else
            {
                throw new Exception($"HandleXmlPathRequest received an unanticipated Old/New value -> {oldNew}");
            }
            var stuff = new {
                safeFilename = safeFilename,
                fullPath = wordbreakedPath,
                fileSize = fileSize,
                fileDate = fileDate,
                tag = oldNew
            };
            string fileAsJSON = JsonConvert.SerializeObject(stuff);

            broadcaster.filePickerResponseBroadcast(oldNew, fileAsJSON);

            await ParseXMLFile(oldNew, path);

            if (oldNew == "OLD")
            {
                this.processStatusOld = ProcessStatus.Complete;
            }
            else if (oldNew == "NEW")
            {
                this.processStatusNew = ProcessStatus.Complete;
            }
            else
            {
                FMC_Log.WriteLine("ERROR: Unanticipated OldNew value -> " + oldNew);
            }
            StartComparisonIfQueued();

            return true;
        }

        async Task SelectFolder(string tag)
        {
            FMC_Log.WriteLine("Handling Folder Selection for tag " + tag);
            NSOpenPanel op = NSOpenPanel.OpenPanel;
            op.CanChooseFiles = false;
            op.CanChooseDirectories = true;
            if (op.RunModal() == (int)NSModalResponse.OK)
            {
                NSUrl selectedFile = op.Urls[0];
                if (selectedFile != null)
                {
                    var selectedPath = selectedFile.Path;

                    broadcaster.folderPickerResponseBroadcast(tag, "SUCCESS", selectedPath);
                }
                else
                {

                    broadcaster.folderPickerResponseBroadcast(tag, "CANCELED", "");

                }

            }
            else
            {
                broadcaster.folderPickerResponseBroadcast(tag, "CANCELED", "");
            }
        }

        async Task SelectSaveFile(string tag, string folderPath, string fileName)
        {
            FMC_Log.WriteLine("Handling Folder Selection for tag " + tag);
            NSSavePanel savePanel = NSSavePanel.SavePanel;
            savePanel.CanCreateDirectories = true;
            savePanel.NameFieldStringValue = fileName;

            string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (string.IsNullOrEmpty(folderPath))
            {
                savePanel.DirectoryUrl = new NSUrl(desktopFolder);
            }
            else if (!Directory.Exists(folderPath))
            {
                savePanel.DirectoryUrl = new NSUrl(desktopFolder);
            }
            else
            {
                savePanel.DirectoryUrl = new NSUrl(folderPath);
            }

            if (savePanel.RunModal() == (int)NSModalResponse.OK)
            {
                NSUrl selectedFile = savePanel.Url;
                if (selectedFile != null)
                {
                    var selectedPath = selectedFile.RemoveLastPathComponent().Path;
                    var selectedFileName = selectedFile.LastPathComponent;
                    broadcaster.saveFilePickerResponseBroadcast(tag, "SUCCESS", selectedPath, selectedFileName);

                }
                else
                {

                    broadcaster.saveFilePickerResponseBroadcast(tag, "CANCELED", string.Empty, string.Empty);

                }

            }
            else
            {
                broadcaster.saveFilePickerResponseBroadcast(tag, "CANCELED", string.Empty, string.Empty);
            }
        }

        async Task<Boolean> ParseXMLFile(string oldNew, string path)
        {
            FMC_Log.WriteLine("Handling Import - prepping to parse ");
            var res = await Task.Run<Boolean>(async () =>
            {
                await processor.SaxParseXmlForDiffAsync(oldNew, path);

                broadcaster.filePickerResponseBroadcast(oldNew, $"EVENT_Import_Complete - " + oldNew);
                FMC_Log.WriteLine("Handling Import - Parse Completed ");
                return true;
            });

            return res;

        }

        async Task<Boolean> BeginComparison()
        {
            FMC_Log.WriteLine("BeginComparison");
            broadcaster.ComparisonBegin();
            var res = await Task.Run<Boolean>(async () =>
            {
                await processor.FindMatchingElements(AdvancedConfigurationSettings);
                this.processStatusCompare = ProcessStatus.Complete;

                broadcaster.ComparisonEnd();
                FMC_Log.WriteLine("BeginComparison - Comparison Completed");
                return true;
            });

            return res;

        }

        async Task<Boolean> RetrieveDataByCategory(string category)
        {
            FMC_Log.WriteLine("RetrieveDataByCategory");
            broadcaster.DataPreviewCategorySend(category);
            broadcaster.DataPreviewDataSend("[]");
            var res = await Task.Run<Boolean>(async () =>
            {
                await processor.GetChangedDataByCategory(category);              //without await, it CAN execute after this section


                FMC_Log.WriteLine("RetrieveDataByCategory - Send Completed");
                return true;
            });
            return res;

        }

        async Task<Boolean> RetrieveChildDataByID(string id)
        {
            FMC_Log.WriteLine("RetrieveChildDataByID");
            broadcaster.DataDetailDataSend("[]");
            var res = await Task.Run<Boolean>(() =>
            {
                processor.GetChangedDataByElement_OrganizationChildData(id);

                FMC_Log.WriteLine("RetrieveChildDataByID - Send Completed");
                return true;
            });
            return res;

        }


        async Task<Boolean> RetrieveDataByIDs(List<string> idList, string parentChild)
        {
            FMC_Log.WriteLine("RetrieveDataByIDs - " + idList.joinWithSeparator("-"));
            broadcaster.DataDetailDataSend("[]");
            var res = await Task.Run<Boolean>(() =>
            {
                processor.GetDataByIDs(idList, parentChild);

                FMC_Log.WriteLine("RetrieveDataByIDs - Send Completed");
                return true;
            });
            return res;

        }

        async Task<Boolean> RetrieveDataByCategories_Export(List<string> categoryList, string exportType)
        {
            //LIST, DETAIL, CHILDREN

            FMC_Log.WriteLine("RetrieveDataByCategories_Export - " + categoryList.joinWithSeparator("-"));
            broadcaster.DataDetailDataSend("[]");
            var res = await Task.Run<Boolean>(() =>
            {
                processor.GetDataByCategories_Export(categoryList, exportType);

                FMC_Log.WriteLine("RetrieveDataByCategories_Export - Send Completed");
                return true;
            });
            return res;

        }

        async Task<Boolean> RetrieveAutoUpdateVersionData()
        {
            FMC_Log.WriteLine("RetrieveAutoUpdateVersionData");
            var res = await Task.Run<Boolean>(async () =>
            {
                await processor.GetAutoUpdateVersions();              //without await, it CAN execute after this section


                FMC_Log.WriteLine("RetrieveAutoUpdateVersionData - Send Completed");
                return true;
            });
            return res;
        }

        #region VIEWCONTROLLER CONTROL BACK TO JS View
        partial void decreaseDisplaySize(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - decreaseDisplaySize:");
            ChangeFontSize(-1);
        }

        partial void increaseDisplaySize(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - increaseDisplaySize:");
            ChangeFontSize(+1);
        }


        partial void menuDeveloperMode(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - menuDeveloperMode:");
            DisplayAlertForDevURL();
        }

        partial void menuHelp(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - menuHelp:");
            OpenURL(@"https://appupdates.vendor.example/fmcomparison/help/index.htm");
        }

        partial void menuKeyboardShortcuts(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - menuKeyboardShortcuts:");
            broadcaster.topLevelNavBroadcast("KeyboardShortcuts");
        }

        partial void menuNavigateAbout(NSObject sender)    //topLevelNavBroadcast
        {
            FMC_Log.WriteLine($"menu option - menuNavigateAbout:");
            broadcaster.topLevelNavBroadcast("About");
        }

        partial void menuNavigateDiff(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - menuNavigateDiff:");
            broadcaster.topLevelNavBroadcast("Diff");
        }

        partial void menuNavigateHome(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - menuNavigateHome:");
            broadcaster.topLevelNavBroadcast("Home");
        }

        partial void menuNavigatePreferences(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - menuNavigatePreferences:");
            broadcaster.topLevelNavBroadcast("Preferences");
        }

        partial void menuNavigateRegistration(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - menuNavigateRegistration:");
            broadcaster.topLevelNavBroadcast("Registration");
            Task.Delay(1000).ContinueWith(t =>
            {
                sendRegistrationInformationToUI();
            });
        }
        partial void menuNavigateUpdates(NSObject sender)
        {
            FMC_Log.WriteLine($"menu option - menuNavigateUpdates:");
            broadcaster.topLevelNavBroadcast("Updates");
        }

        bool supportDataRequestSent = false;
        bool supportDataReceived = false;
        bool supportRequestCompleted = false;

        partial void menuSupport(NSObject sender)
        {
            supportDataRequestSent = false;
            supportRequestCompleted = false;
            broadcaster.RequestDebugData();
            supportDataRequestSent = true;
            Task.Delay(1500).ContinueWith(t =>
            {
                if (!supportRequestCompleted)
                {
                    supportRequestCompleted = true;
                    menuSupportCompletion("Configuration Settings not available from the UI."); 
                }
            });
        }
        #endregion
    }
}
