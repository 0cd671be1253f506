using Foundation;

namespace FMComparison
{
    partial class ViewController
    {
        [Outlet]
        FMCMAC_KeyboardInterceptingView webView { get; set; }

        [Action("decreaseDisplaySize:")]
        partial void decreaseDisplaySize(NSObject sender);

        [Action("increaseDisplaySize:")]
        partial void increaseDisplaySize(NSObject sender);

        [Action("menuDeveloperMode:")]
        partial void menuDeveloperMode(NSObject sender);

        [Action("menuHelp:")]
        partial void menuHelp(NSObject sender);

        [Action("menuKeyboardShortcuts:")]
        partial void menuKeyboardShortcuts(NSObject sender);

        [Action("menuNavigateAbout:")]
        partial void menuNavigateAbout(NSObject sender);

        [Action("menuNavigateDiff:")]
        partial void menuNavigateDiff(NSObject sender);

        [Action("menuNavigateHome:")]
        partial void menuNavigateHome(NSObject sender);

        [Action("menuNavigatePreferences:")]
        partial void menuNavigatePreferences(NSObject sender);

        [Action("menuNavigateRegistration:")]
        partial void menuNavigateRegistration(NSObject sender);

        [Action("menuNavigateUpdates:")]
        partial void menuNavigateUpdates(NSObject sender);

        [Action("menuSupport:")]
        partial void menuSupport(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (webView != null)
            {
                webView.Dispose();
                webView = null;
            }
        }
    }
}
