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
			// The machine identifier is set once, before anything that registers reads it.
			FMC_FingerPrint.SetSerialNumber (FMC_FingerPrint.GetHash (System.Environment.MachineName));

			// Init must run before Main so the Cocoa bindings are ready when the app loop starts.
			NSApplication.Init ();
			NSApplication.Main (args);
		}
	}
}
