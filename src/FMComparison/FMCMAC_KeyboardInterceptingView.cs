/*
 * WKWebView subclass created from a storyboard or nib through initWithCoder. It carries a public
 * back-reference to its ViewController, which stays null until assigned from outside, and the
 * finalizer clears that reference.
 */
using Foundation;
using AppKit;
using WebKit;

using ObjCRuntime;
using FMComparison_Core;


namespace FMComparison
{
	[Register("FMCMAC_KeyboardInterceptingView")]
	public class FMCMAC_KeyboardInterceptingView: WKWebView
	{
		// -----------------------------------------------------------------
		// • constructor:
		// -----------------------------------------------------------------

		[Export("initWithCoder:")]
		public FMCMAC_KeyboardInterceptingView(NSCoder coder) : base (coder)
		{ }

		// -----------------------------------------------------------------
		// • viewController
		//  Reference pointer to access view controller:
		// -----------------------------------------------------------------

		public ViewController viewController;

		~FMCMAC_KeyboardInterceptingView()
		{
			viewController = null;
		}

	}
}
