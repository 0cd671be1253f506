/*
 * Application delegate that sets up the two log channels when it is constructed. Before launch
 * finishes, it loads the saved preferences and writes them to both logs, and it closes the logs
 * when the app terminates. It also handles the developer-window menu action: every open document
 * is closed, then after a short delay a fresh document is created and its view controller is
 * switched into developer mode. The document controller is kept as a field so that action can
 * reach the open documents.
 */
using System;
using AppKit;
using Foundation;

using System.Threading.Tasks;
using FMComparison_Core;

namespace FMComparison
{
	#region - - - - - App Constructor:

	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		
		/// <summary>
		/// This is created together with the delegate, before launch finishes. AppKit treats the
		/// first NSDocumentController instantiated as the shared one, so this subclass handles
		/// document creation for the app.
		/// </summary>
		FMCMAC_DocumentController DocumentController = new FMCMAC_DocumentController ();

		public AppDelegate ()
		{
			// Both logs are prepared first because every later step in this class writes to them.
			FMC_Log.Instance.Prepare();
			FMC_LogPreferences.Instance.Prepare();

			FMC_Log.WriteLine("AppDelegate:Init()");
		}

		// -----------------------------------------------------------------

		[Export("applicationWillFinishLaunching:")]
		public override void WillFinishLaunching (Foundation.NSNotification notification)
		{
			FMC_Log.WriteLine("AppDelegate:WillFinishLaunching");

			// Preferences must be loaded before the lines below read the Settings values.
			Settings.SetupByPreferences ();

			FMC_Log.WriteLine("RESTORING PREFERENCES");
			FMC_Log.WriteLine("-- Category Preset - " + Settings.CategoryPreset);
			FMC_Log.WriteLine("-- Linking Preset - " + Settings.LinkingPreset);
			FMC_Log.WriteLine("-- Changes Preset - " + Settings.ChangesPreset);
			FMC_Log.WriteLine("-- Category Details - " + Settings.CategoryDetails);
			FMC_Log.WriteLine("-- Linking Details - " + Settings.LinkingDetails);
			FMC_Log.WriteLine("-- Changes Details - " + Settings.ChangesDetails);

			FMC_LogPreferences.WriteLine("••• RESTORING PREFERENCES •••");
			FMC_LogPreferences.WriteLine("-- Category Preset - " + Settings.CategoryPreset);
			FMC_LogPreferences.WriteLine("-- Linking Preset - " + Settings.LinkingPreset);
			FMC_LogPreferences.WriteLine("-- Changes Preset - " + Settings.ChangesPreset);
			FMC_LogPreferences.WriteLine("-- Category Details - " + Settings.CategoryDetails);
			FMC_LogPreferences.WriteLine("-- Linking Details - " + Settings.LinkingDetails);
			FMC_LogPreferences.WriteLine("-- Changes Details - " + Settings.ChangesDetails);

			FMC_Log.WriteLine("AppDelegate:WillFinishLaunching - DONE");

		}

		// -----------------------------------------------------------------

		public override void DidFinishLaunching (Foundation.NSNotification notification)
		{	}

		// -----------------------------------------------------------------

		public override void WillTerminate (Foundation.NSNotification notification)
		{
			// Pairs with the Prepare calls in the constructor; nothing should be logged after this
			// point.
			FMC_Log.Instance.Close();
			FMC_LogPreferences.Instance.Close();
		}

		#endregion - - - - - App Constructor


		#region - - - - - Menu Bar: Presentation - - - - -

		// -----------------------------------------------------------------
		//  • NewWindowDeveloper()
		//  > Triggered by: New Window Developer (alt-cmd-N)
		// -----------------------------------------------------------------

		[Action("NewWindowDeveloper:")]
		void NewWindowDeveloper(Foundation.NSObject sender)
		{
			InvokeOnMainThread(() =>
			                   {
				var dc = DocumentController;
				var docs = dc.Documents;
				var docCount = docs.Length;
				for (var i = 0; i < docCount; i++)
					docs[i].Close();

				// The continuation runs on a thread-pool thread, so it returns to the main thread
				// before calling AppKit. The new document is created only after 750 ms have passed
				// since the closes were issued.
				Task.Delay(750).ContinueWith(t =>
				                             {
					InvokeOnMainThread(() =>
					                   {
						dc.NewDocument(this);
						// Documents is read again after NewDocument; because all earlier documents
						// were closed, index 0 is taken to be the new one.
						docs = dc.Documents;
						docCount = docs.Length;
						if (docCount != 0)
						{
							var doc = (Document)docs[0];
							if (doc != null)
							{
								var windowController = doc.WindowController;
								var vc = (ViewController)doc.WindowController.Window.ContentViewController;
								// Developer mode is set on the content view controller of the
								// document's window before the alert is shown.
								vc.kDEV_MODE = true;
								vc.DisplayAlertForDevURL();
							}
						}
					});
				});
			});
		}
		#endregion - - - - - Menu Bar: Presentation



		#region - - - Model & Designer outlets - - - -

		private void ReleaseDesignerOutlets ()
		{
		}
		#endregion - - - Model & Designer outlets - - - -
	}
}
