using AppKit;
using Foundation;
using WebKit;
using ObjCRuntime;
using FMComparison_Core;

namespace FMComparison
{
	static class MainClass
	{
		
		static void Main (string[] args)
		{
			// Init must run before Main so the Cocoa bindings are ready when the app loop starts.
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
}
