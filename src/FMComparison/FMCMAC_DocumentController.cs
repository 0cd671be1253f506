/*
 * Document controller subclass that logs untitled-document creation and offers a variant that
 * returns the app's Document type. It refuses window restoration and always reports that no
 * documents are edited. Each controller instance also owns one FMC_Processor.
 */
using AppKit;
using Foundation;
using FMComparison_Core;

using ObjCRuntime;
using WebKit;


namespace FMComparison
{
	public class FMCMAC_DocumentController : NSDocumentController
	{
		public FMCMAC_DocumentController()
		{ }

		/// <summary>
		/// This field is public and created together with the controller, so the processor lives as
		/// long as the controller does.
		/// </summary>
		public FMC_Processor processor = new FMC_Processor();

		#region - - - - - >>> Document Control <<< - - - - -

		public override NSObject MakeUntitledDocument (string typeName, out NSError error)
		{
			FMC_Log.WriteLine("FMCMAC_DocumentController.MakeUntitledDocument: " + typeName);
				
			return base.MakeUntitledDocument (typeName, out error);
		}

		public Document MakeUntitledDocument_DEVELOPER (string typeName, out NSError error)
		{
			FMC_Log.WriteLine("FMCMAC_DocumentController.MakeUntitledDocument_DEVELOPER: " + typeName);
			// Calls the base implementation directly, so the logging override above is skipped.
			// The result is cast to Document.
			return (Document)base.MakeUntitledDocument (typeName, out error);
		}

		#endregion - - - - - >>> Document Control <<< - - - - -


		#region - - - - - >>> Lifecycle Control <<< - - - - -

		[Export("restoreWindowWithIdentifier:state:completionHandler:")]
		public virtual bool RestoreWindowWithIdentifier(string identifier, NSCoder state, NSWindowCompletionHandler onCompletion) 
		{
			// The completion handler receives a null window and an error in the Cocoa domain, and
			// the method returns false, so no window is brought back from saved state.
			onCompletion (null, new NSError (NSError.CocoaErrorDomain, 3072));
			return false;
		}

		// ========================================================================
		// ** START ** AVOID PERMISSIONS ALERTS
		// Avoids catalog refreshes when clicking on menu item above Dock item
		// ========================================================================

		public override bool HasEditedDocuments { get { return false; } }
		// ========================================================================
		// ** END ** AVOID PERMISSIONS ALERTS
		// ========================================================================


	}
	#endregion - - - - - >>> Lifecycle Control <<<

}
