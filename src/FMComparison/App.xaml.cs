using System.Windows;
using System.Collections.Generic; // Dictionary
using Newtonsoft.Json;
using CefSharp.WinForms;
using FMComparison_Core;

namespace FMComparison {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {

        public FMC_Processor processor = new FMC_Processor();

        public App() : base() {

            // The logs are prepared first because every later step, including the preference
            // repair, writes to them.
            FMC_Log.Instance.Prepare();
            FMC_LogPreferences.Instance.Prepare();
            FMC_Log.WriteLine("App:Initialize()");
            this.InitializeComponent();            
            var cefSettings = new CefSharp.WinForms.CefSettings();
            // In debug builds only, CefSharp opens a remote DevTools endpoint on this local port
            // for the embedded browser.
#if DEBUG
            cefSettings.RemoteDebuggingPort = 8088;       
#endif
            // Cef.Initialize must run once per process and before any ChromiumWebBrowser is
            // created, which is why it runs in the constructor before the main window loads.
            CefSharp.Cef.Initialize(cefSettings);

            // Preferences are loaded here so that the window and the page can read the Settings
            // values as soon as they start.
            Settings.SetupByPreferences();


            FMC_Log.WriteLine("RESTORING PREFERENCES");
            FMC_Log.WriteLine("-- Category Preset - " + Settings.CategoryPreset);
            FMC_Log.WriteLine("-- Linking Preset - " + Settings.LinkingPreset);
            FMC_Log.WriteLine("-- Changes Preset - " + Settings.ChangesPreset);
            FMC_Log.WriteLine("-- Category Details - " + Settings.CategoryDetails);
            FMC_Log.WriteLine("-- Linking Details - " + Settings.LinkingDetails);
            FMC_Log.WriteLine("-- Changes Details - " + Settings.ChangesDetails);

            FMC_LogPreferences.WriteLine("*** RESTORING PREFERENCES ***");
            FMC_LogPreferences.WriteLine("-- Category Preset - " + Settings.CategoryPreset);
            FMC_LogPreferences.WriteLine("-- Linking Preset - " + Settings.LinkingPreset);
            FMC_LogPreferences.WriteLine("-- Changes Preset - " + Settings.ChangesPreset);
            FMC_LogPreferences.WriteLine("-- Category Details - " + Settings.CategoryDetails);
            FMC_LogPreferences.WriteLine("-- Linking Details - " + Settings.LinkingDetails);
            FMC_LogPreferences.WriteLine("-- Changes Details - " + Settings.ChangesDetails);

        }

        private void App_Startup( object sender, StartupEventArgs e ) {
        }
    }

}
