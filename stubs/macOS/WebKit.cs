// Stand-in for macOS: the WebKit types that src/FMComparison calls. The web view plays the page:
// each script the program evaluates is said on standard output, a load reports its navigation to
// the navigation delegate, a link the page follows is decided by it and loaded or handed to the
// URL scheme handler, and a message the page posts reaches the script message handler.
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace WebKit
{
    public interface IWKUIDelegate
    {
    }

    public interface IWKNavigationDelegate
    {
    }

    public interface IWKScriptMessageHandler
    {
        void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
    }

    public interface IWKUrlSchemeTask
    {
        NSUrlRequest Request { get; }
        void DidReceiveResponse(NSUrlResponse response);
        void DidReceiveData(NSData data);
        void DidFinish();
        void DidFailWithError(NSError error);
    }

    public interface IWKUrlSchemeHandler
    {
        void StartUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask);
        void StopUrlSchemeTask(WKWebView webView, IWKUrlSchemeTask urlSchemeTask);
    }

    public enum WKUserScriptInjectionTime : long
    {
        AtDocumentStart,
        AtDocumentEnd
    }

    public enum WKNavigationActionPolicy : long
    {
        Cancel,
        Allow
    }

    public delegate void WKJavascriptEvaluationResult(NSObject result, NSError error);

    public class WKUserScript : NSObject
    {
        public NSString Source { get; }

        public WKUserScript(NSString source, WKUserScriptInjectionTime injectionTime, bool isForMainFrameOnly)
        {
            Source = source;
        }
    }

    public class WKUserContentController : NSObject
    {
        readonly Dictionary<string, IWKScriptMessageHandler> handlers = new Dictionary<string, IWKScriptMessageHandler>();
        readonly List<WKUserScript> userScripts = new List<WKUserScript>();

        public void AddScriptMessageHandler(IWKScriptMessageHandler scriptMessageHandler, string name)
        {
            handlers[name] = scriptMessageHandler;
        }

        public void AddUserScript(WKUserScript userScript)
        {
            userScripts.Add(userScript);
        }

        internal IWKScriptMessageHandler HandlerNamed(string name) => handlers.TryGetValue(name, out var handler) ? handler : null;
    }

    public class WKPreferences : NSObject
    {
    }

    public class WKWebViewConfiguration : NSObject
    {
        readonly Dictionary<string, IWKUrlSchemeHandler> schemeHandlers = new Dictionary<string, IWKUrlSchemeHandler>();

        public WKUserContentController UserContentController { get; } = new WKUserContentController();

        public WKPreferences Preferences { get; } = new WKPreferences();

        public void SetUrlSchemeHandler(IWKUrlSchemeHandler urlSchemeHandler, string urlScheme)
        {
            schemeHandlers[urlScheme] = urlSchemeHandler;
        }

        internal IWKUrlSchemeHandler HandlerForScheme(string urlScheme) => urlScheme != null && schemeHandlers.TryGetValue(urlScheme, out var handler) ? handler : null;
    }

    /// <summary>
    /// A request handed to a URL scheme handler; the answer it gets is said on standard output.
    /// </summary>
    internal class WKUrlSchemeTask : NSObject, IWKUrlSchemeTask
    {
        string mimeType;
        int length;

        internal WKUrlSchemeTask(NSUrlRequest request)
        {
            Request = request;
        }

        public NSUrlRequest Request { get; }

        public void DidReceiveResponse(NSUrlResponse response) => mimeType = response.MimeType;

        public void DidReceiveData(NSData data) => length += data.Bytes.Length;

        public void DidFinish() => Console.WriteLine($"scheme: {Request.Url} {mimeType} {length} bytes, finished");

        public void DidFailWithError(NSError error) => Console.WriteLine($"scheme: {Request.Url} failed");
    }

    public class WKNavigation : NSObject
    {
    }

    public class WKNavigationAction : NSObject
    {
        public NSUrlRequest Request { get; internal set; }
    }

    public class WKScriptMessage : NSObject
    {
        public NSObject Body { get; }

        public string Name { get; }

        internal WKScriptMessage(NSObject body, string name)
        {
            Body = body;
            Name = name;
        }
    }

    public class WKWebView : NSView
    {
        public WKWebView(NSCoder coder)
        {
        }

        public WKWebViewConfiguration Configuration { get; } = new WKWebViewConfiguration();

        public IWKUIDelegate UIDelegate { get; set; }

        public IWKNavigationDelegate NavigationDelegate { get; set; }

        public WKNavigation LoadRequest(NSUrlRequest request) => Navigate(request);

        public WKNavigation LoadFileUrl(NSUrl url, NSUrl readAccessUrl) => Navigate(new NSUrlRequest(url));

        public virtual void EvaluateJavaScript(string javascript, WKJavascriptEvaluationResult completionHandler)
        {
            Console.WriteLine("js: " + javascript);
            completionHandler?.Invoke(null, null);
        }

        /// <summary>
        /// The page follows a link to this URL.
        /// </summary>
        internal void FollowLink(string url) => Navigate(new NSUrlRequest(new NSUrl(url)));

        /// <summary>
        /// As in WebKit, the load happens after the caller returns: the navigation delegate decides
        /// the policy; an allowed URL whose scheme has a handler becomes a task for that handler,
        /// and any other allowed load finishes.
        /// </summary>
        WKNavigation Navigate(NSUrlRequest request)
        {
            var navigation = new WKNavigation();
            MainLoop.Post(() =>
            {
                var policy = WKNavigationActionPolicy.Allow;
                Action<WKNavigationActionPolicy> decisionHandler = decision => policy = decision;
                MainLoop.MethodForSelector(NavigationDelegate, "webView:decidePolicyForNavigationAction:decisionHandler:")
                    ?.Invoke(NavigationDelegate, new object[] { this, new WKNavigationAction { Request = request }, decisionHandler });
                if (policy != WKNavigationActionPolicy.Allow)
                {
                    return;
                }
                IWKUrlSchemeHandler schemeHandler = Configuration.HandlerForScheme(request.Url.Scheme);
                if (schemeHandler != null)
                {
                    schemeHandler.StartUrlSchemeTask(this, new WKUrlSchemeTask(request));
                }
                else
                {
                    MainLoop.MethodForSelector(NavigationDelegate, "webView:didFinishNavigation:")?.Invoke(NavigationDelegate, new object[] { this, navigation });
                }
            });
            return navigation;
        }

        /// <summary>
        /// A message the page posts to the "jsHandler" script message handler.
        /// </summary>
        internal void PostScriptMessage(string body)
        {
            Configuration.UserContentController.HandlerNamed("jsHandler")
                ?.DidReceiveScriptMessage(Configuration.UserContentController, new WKScriptMessage(new NSString(body), "jsHandler"));
        }
    }
}
