/*
 * NSDocument subclass that builds its window from the Main storyboard and keeps the window
 * controller in a public field, so other code can reach the window's ViewController. It neither
 * reads nor writes data: both paths log and report failure. It never reports edits and does not
 * autosave in place.
 */
using System;
using AppKit;
using Foundation;
using FMComparison_Core;

namespace FMComparison
{
	[Register("Document")]
	public class Document : NSDocument
	{
		
		public NSWindowController WindowController;
		

		// -----------------------------------------------------------------

		public Document (IntPtr handle) : base (handle)
		{	}

		// -----------------------------------------------------------------

		public override void WindowControllerDidLoadNib(NSWindowController windowController)
		{
			base.WindowControllerDidLoadNib (windowController);
		}

		// -----------------------------------------------------------------

		[Export ("autosavesInPlace")]
		public static bool AutosaveInPlace ()
		{
			return false;
		}

		// -----------------------------------------------------------------

		public override void MakeWindowControllers()
		{
			// The identifier must match the storyboard entry; if that entry is not an
			// NSWindowController, the as cast yields null.
			WindowController = NSStoryboard.FromName ("Main", null).InstantiateControllerWithIdentifier ("Document Window Controller") as NSWindowController;
			AddWindowController(WindowController);
		}

		public override Foundation.NSData GetAsData(string typeName, out NSError outError)
		{
			FMC_Log.WriteLine("Document.cs-GetAsData - THROWS!!!!!");
			// Failure is reported by returning null along with a new empty NSError, not by
			// throwing an exception.
			outError = new NSError();
			return null;
		}

		public override bool ReadFromData(NSData data, string typeName, out NSError outError)
		{
			FMC_Log.WriteLine("Document.cs-ReadFromData - THROWS!!!!!");
			outError = new NSError();
			return false;
		}

		public override bool IsDocumentEdited
		{
			get
			{
				return false;
			}
		}


		#region - - - Model & Designer outlets - - - -

		private void ReleaseDesignerOutlets ()
		{
		}
		#endregion - - - Model & Designer outlets - - - -
	}
}
