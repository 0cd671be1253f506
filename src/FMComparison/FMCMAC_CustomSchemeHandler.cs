/*
 * Answers WebKit requests whose scheme is "custom-scheme" with an empty text/html response that
 * finishes immediately, logging the full URL of each request. Requests with any other scheme are
 * only logged.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

using CoreGraphics;
using WebKit;
using FMComparison_Core;

namespace FMComparison
{
	// ========================================================================
	// ** START ** REGISTER CUSTOM SCHEME **
	// ========================================================================

	// The custom URL scheme used to pass messages from the Web Content process back to the native macOS process.

	public class FMCMAC_CustomSchemeHandler : NSObject, IWKUrlSchemeHandler
	{
		#region - - - - - IWKUrlSchemeHandler - - - - -
		[Export("webView:startURLSchemeTask:")]
		public void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
		{
			FMC_Log.WriteLine("StartUrlSchemeTask");

			var url = urlSchemeTask.Request.Url;
			if (url.Scheme == "custom-scheme")
			{
				FMC_Log.WriteLine(string.Format("-- Call to custom-scheme intercepted - {0}", url));

				// A scheme task must receive the response, then the data, then the finish call, in
				// that order. The length of 0 matches the empty NSData sent next, and the text
				// encoding is left null.
				var response = new NSUrlResponse(urlSchemeTask.Request.Url, "text/html", 0, null);
				urlSchemeTask.DidReceiveResponse(response);
				urlSchemeTask.DidReceiveData(new NSData());
				urlSchemeTask.DidFinish();

				FMC_Log.WriteLine("-- Call to custom-scheme intercepted - Finished");
			}
			else 
			{
				// This branch sends no response and does not finish the task.
				FMC_Log.WriteLine("-- standard scheme - not intercepted");
			}

		}

		[Export("webView:stopURLSchemeTask:")]
		public void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask)
		{
			// When WebKit stops a task, the handler fails it with an empty NSError.
			urlSchemeTask.DidFailWithError(new NSError());
		}
		#endregion - - - - - IWKUrlSchemeHandler - - - - -

	}

	// ========================================================================
	// ** END ** REGISTER CUSTOM SCHEME **
	// ========================================================================

}
