// Stand-in for macOS: the AppKit types that src/FMComparison calls. NSApplication does what AppKit
// does for this document-based app, in a terminal: it reads Info.plist and the main storyboard,
// opens one untitled document window, and runs the main loop on standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using WebKit;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder()
        {
        }

        protected NSResponder(IntPtr handle) : base(handle)
        {
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void WillFinishLaunching(NSNotification notification)
        {
        }

        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }
    }

    public class NSApplication : NSResponder
    {
        public static NSApplication SharedApplication { get; private set; }

        public NSApplicationDelegate Delegate { get; set; }

        /// <summary>
        /// The window that standard input talks to: the last one shown and not yet closed.
        /// </summary>
        public NSWindow KeyWindow => NSWindow.Visible.LastOrDefault();

        /// <summary>
        /// The answer awaited by an alert sheet; the next input line goes to it.
        /// </summary>
        internal static Action<string> PendingSheet;

        internal static Dictionary<string, object> InfoPlist;

        public static void Init()
        {
            MainLoop.MainThread = Thread.CurrentThread;
            SharedApplication = new NSApplication();
        }

        public static void Main(string[] args)
        {
            NSApplication app = SharedApplication;
            InfoPlist = PropertyList.Read(Path.Combine(NSBundle.MainBundle.ResourcePath, "Info.plist"));
            var storyboard = NSStoryboard.FromName((string)InfoPlist["NSMainStoryboardFile"], null);
            app.Delegate = storyboard.InstantiateApplicationDelegate();

            // Only WillFinishLaunching, DidFinishLaunching and, at exit, WillTerminate reach the
            // delegate here; the untitled document always opens, whereas AppKit first asks the
            // delegate's applicationShouldOpenUntitledFile:.
            app.Delegate.WillFinishLaunching(new NSNotification());
            NSDocumentController.SharedDocumentController.OpenUntitledDocumentAndDisplay();
            app.Delegate.DidFinishLaunching(new NSNotification());

            MainLoop.StartReadingInput();
            MainLoop.Run(app.HandleInputLine);
        }

        /// <summary>
        /// One line of standard input: the answer to an alert that is up, a message that the page
        /// posts (a JSON object), a link the page follows ("link: URL"), a change of the system's
        /// appearance ("appearance: Dark" or "appearance: Light"), or a menu command (a selector)
        /// sent along the responder chain.
        /// </summary>
        bool HandleInputLine(string line)
        {
            if (PendingSheet != null)
            {
                Action<string> answer = PendingSheet;
                PendingSheet = null;
                answer(line);
                if (line != MainLoop.EndOfInput)
                {
                    return true;
                }
            }
            if (line == MainLoop.EndOfInput)
            {
                Terminate(this);
                return false;
            }
            line = line.Trim();
            if (line.StartsWith("{"))
            {
                KeyWindow?.ContentView?.FirstSubview<WKWebView>()?.PostScriptMessage(line);
            }
            else if (line.StartsWith("link:"))
            {
                KeyWindow?.ContentView?.FirstSubview<WKWebView>()?.FollowLink(line.Substring("link:".Length).Trim());
            }
            else if (line.StartsWith("appearance:"))
            {
                NSUserDefaults.StandardUserDefaults.SetAppearance(line.Substring("appearance:".Length).Trim());
                NSDistributedNotificationCenter.GetDefaultCenter().Post(new NSString("AppleInterfaceThemeChangedNotification"));
            }
            else if (line != "")
            {
                SendAction(line);
            }
            return true;
        }

        void SendAction(string selector)
        {
            // A shorter chain than AppKit's: the key window itself, its window controller and its
            // document are never asked, so an action they implement gets "no responder" here.
            var responders = new object[] { KeyWindow?.ContentViewController, Delegate, this, NSDocumentController.SharedDocumentController };
            foreach (object responder in responders)
            {
                MethodInfo method = MainLoop.MethodForSelector(responder, selector);
                if (method != null)
                {
                    method.Invoke(responder, new object[] { this });
                    return;
                }
            }
            Console.Error.WriteLine("no responder for " + selector);
        }

        [Export("terminate:")]
        public void Terminate(NSObject sender)
        {
            // Quits at once with exit code 0; AppKit would first ask the delegate's
            // applicationShouldTerminate: and review edited documents, and could cancel the quit.
            Delegate?.WillTerminate(new NSNotification());
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Reads an XML property list into dictionaries, lists and strings.
    /// </summary>
    internal static class PropertyList
    {
        internal static Dictionary<string, object> Read(string path)
        {
            return (Dictionary<string, object>)Value(XDocument.Load(path).Root.Elements().First());
        }

        static object Value(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "dict":
                    var dict = new Dictionary<string, object>();
                    var children = element.Elements().ToList();
                    for (int i = 0; i + 1 < children.Count; i += 2)
                    {
                        dict[children[i].Value] = Value(children[i + 1]);
                    }
                    return dict;
                case "array":
                    return element.Elements().Select(Value).ToList();
                case "true":
                    return true;
                case "false":
                    return false;
                default:
                    return element.Value;
            }
        }
    }

    public class NSDocumentController : NSObject
    {
        static NSDocumentController shared;
        readonly List<NSDocument> documents = new List<NSDocument>();

        /// <summary>
        /// The first document controller made becomes the shared one, as in AppKit.
        /// </summary>
        public NSDocumentController()
        {
            if (shared == null)
            {
                shared = this;
            }
        }

        public static NSDocumentController SharedDocumentController => shared ?? new NSDocumentController();

        public NSDocument[] Documents => documents.ToArray();

        public virtual bool HasEditedDocuments => documents.Any(document => document.IsDocumentEdited);

        /// <summary>
        /// Makes an instance of the document class that Info.plist names for this type.
        /// </summary>
        public virtual NSObject MakeUntitledDocument(string typeName, out NSError error)
        {
            var types = (List<object>)NSApplication.InfoPlist["CFBundleDocumentTypes"];
            // A type name missing from Info.plist throws InvalidOperationException here, whereas
            // AppKit returns nil and sets the error.
            var type = types.Cast<Dictionary<string, object>>().First(t => (string)t["CFBundleTypeName"] == typeName);
            error = null;
            return (NSDocument)MainLoop.Create(MainLoop.RegisteredType((string)type["NSDocumentClass"]), IntPtr.Zero);
        }

        [Export("newDocument:")]
        public void NewDocument(NSObject sender)
        {
            OpenUntitledDocumentAndDisplay();
        }

        internal NSDocument OpenUntitledDocumentAndDisplay()
        {
            var defaultType = ((List<object>)NSApplication.InfoPlist["CFBundleDocumentTypes"]).Cast<Dictionary<string, object>>().First();
            var document = (NSDocument)MakeUntitledDocument((string)defaultType["CFBundleTypeName"], out NSError error);
            documents.Add(document);
            document.MakeWindowControllers();
            document.ShowWindows();
            return document;
        }

        internal void RemoveDocument(NSDocument document)
        {
            documents.Remove(document);
        }
    }

    public class NSDocument : NSObject
    {
        readonly List<NSWindowController> windowControllers = new List<NSWindowController>();
        string displayName;

        protected NSDocument(IntPtr handle) : base(handle)
        {
        }

        public string DisplayName
        {
            // Every untitled document is called "Untitled"; AppKit numbers the later ones
            // ("Untitled 2" and so on).
            get { return displayName ?? "Untitled"; }
            set { displayName = value; }
        }

        /// <summary>
        /// Always false in this stub, so HasEditedDocuments is false unless a subclass overrides
        /// it; AppKit reports true after updateChangeCount until the document is saved.
        /// </summary>
        public virtual bool IsDocumentEdited => false;

        public virtual void MakeWindowControllers()
        {
        }

        public virtual void WindowControllerDidLoadNib(NSWindowController windowController)
        {
        }

        public virtual NSData GetAsData(string typeName, out NSError outError)
        {
            outError = null;
            return null;
        }

        public virtual bool ReadFromData(NSData data, string typeName, out NSError outError)
        {
            outError = null;
            return false;
        }

        public void AddWindowController(NSWindowController windowController)
        {
            windowControllers.Add(windowController);
            windowController.Document = this;
            WindowControllerDidLoadNib(windowController);
        }

        public void ShowWindows()
        {
            windowControllers.ForEach(controller => controller.ShowWindow(this));
        }

        public void Close()
        {
            windowControllers.ForEach(controller => controller.Window?.Close());
            NSDocumentController.SharedDocumentController.RemoveDocument(this);
        }
    }

    public delegate void NSWindowCompletionHandler(NSWindow window, NSError error);

    public class NSWindowController : NSResponder
    {
        public NSWindow Window { get; internal set; }

        public NSDocument Document { get; internal set; }

        public void ShowWindow(NSObject sender)
        {
            Window?.Show();
        }

        public virtual void SynchronizeWindowTitleWithDocumentName()
        {
            if (Window != null && Document != null)
            {
                Window.Title = Document.DisplayName;
            }
        }
    }

    public class NSWindow : NSResponder
    {
        internal static readonly List<NSWindow> Visible = new List<NSWindow>();
        NSViewController contentViewController;
        bool viewLoaded;

        public string Title { get; set; }

        public NSWindowController WindowController { get; internal set; }

        public NSView ContentView { get; set; }

        public NSViewController ContentViewController
        {
            get { return contentViewController; }
            // A null value throws NullReferenceException here, whereas AppKit accepts nil as the
            // content view controller.
            set
            {
                contentViewController = value;
                ContentView = value.View;
                value.View.window = this;
            }
        }

        /// <summary>
        /// Showing the window brings its content view controller through its appearance: the view
        /// loads the first time, then will and did appear.
        /// </summary>
        internal void Show()
        {
            if (Visible.Contains(this))
            {
                return;
            }
            Visible.Add(this);
            if (contentViewController != null)
            {
                if (!viewLoaded)
                {
                    viewLoaded = true;
                    contentViewController.ViewDidLoad();
                }
                contentViewController.ViewWillAppear();
                contentViewController.ViewDidAppear();
            }
        }

        public void Close()
        {
            // Only takes the window off the Visible list; no windowWillClose: or
            // NSWindowWillCloseNotification is sent, as AppKit would send.
            Visible.Remove(this);
        }
    }

    public class NSViewController : NSResponder
    {
        public NSViewController()
        {
        }

        protected NSViewController(IntPtr handle) : base(handle)
        {
        }

        public NSView View { get; set; }

        public virtual NSObject RepresentedObject { get; set; }

        public virtual void ViewDidLoad()
        {
        }

        public virtual void ViewWillAppear()
        {
        }

        public virtual void ViewDidAppear()
        {
        }
    }

    public class NSView : NSResponder
    {
        internal NSWindow window;
        readonly List<NSView> subviews = new List<NSView>();

        public NSView()
        {
        }

        public NSView(CGRect frame)
        {
            Frame = frame;
        }

        public CGRect Frame { get; set; }

        public NSView Superview { get; private set; }

        public NSWindow Window => window ?? Superview?.Window;

        public void AddSubview(NSView view)
        {
            subviews.Add(view);
            view.Superview = this;
        }

        internal T FirstSubview<T>() where T : NSView
        {
            foreach (NSView view in subviews)
            {
                T found = view as T ?? view.FirstSubview<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class NSTextField : NSView
    {
        public NSTextField(CGRect frame) : base(frame)
        {
        }

        public string StringValue { get; set; } = "";
    }

    public enum NSButtonType : ulong
    {
        MomentaryLightButton,
        PushOnPushOff,
        Toggle,
        Switch,
        Radio
    }

    public enum NSCellStateValue : long
    {
        Mixed = -1,
        Off = 0,
        On = 1
    }

    public class NSButton : NSView
    {
        public NSButton(CGRect frame) : base(frame)
        {
        }

        public string Title { get; set; }

        public NSCellStateValue State { get; set; }

        public NSButtonType ButtonType { get; private set; }

        public void SetButtonType(NSButtonType type)
        {
            ButtonType = type;
        }
    }

    /// <summary>
    /// Builds controllers from an Interface Builder storyboard: the application delegate of the
    /// application scene, and window controllers by their storyboard identifier, with their
    /// window, content view controller, views and outlets.
    /// </summary>
    public class NSStoryboard : NSObject
    {
        readonly XDocument document;

        NSStoryboard(XDocument document)
        {
            this.document = document;
        }

        public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil)
        {
            // The bundle argument is ignored and the storyboard is always read from the main
            // bundle's resource folder; AppKit searches the given bundle when one is passed.
            return new NSStoryboard(XDocument.Load(Path.Combine(NSBundle.MainBundle.ResourcePath, name + ".storyboard")));
        }

        XElement ElementWithId(string id) => document.Descendants().First(e => (string)e.Attribute("id") == id);

        internal NSApplicationDelegate InstantiateApplicationDelegate()
        {
            XElement outlet = document.Descendants("application").Descendants("outlet").First(o => (string)o.Attribute("property") == "delegate");
            XElement delegateObject = ElementWithId((string)outlet.Attribute("destination"));
            return (NSApplicationDelegate)MainLoop.Create(MainLoop.RegisteredType((string)delegateObject.Attribute("customClass")));
        }

        public NSObject InstantiateControllerWithIdentifier(string identifier)
        {
            XElement controllerElement = document.Descendants("windowController").First(e => (string)e.Attribute("storyboardIdentifier") == identifier);
            XElement windowElement = controllerElement.Element("window");
            var controller = new NSWindowController();
            controller.Window = new NSWindow { Title = (string)windowElement?.Attribute("title"), WindowController = controller };

            XElement content = controllerElement.Descendants("segue").FirstOrDefault(s => (string)s.Attribute("kind") == "relationship");
            if (content != null)
            {
                controller.Window.ContentViewController = InstantiateViewController(ElementWithId((string)content.Attribute("destination")));
            }
            return controller;
        }

        NSViewController InstantiateViewController(XElement element)
        {
            var controller = (NSViewController)MainLoop.Create(MainLoop.RegisteredType((string)element.Attribute("customClass")), IntPtr.Zero);
            var objects = new Dictionary<string, NSObject>();
            controller.View = InstantiateView(element.Element("view"), objects);

            foreach (XElement outlet in element.Element("connections")?.Elements("outlet") ?? Enumerable.Empty<XElement>())
            {
                PropertyInfo property = controller.GetType().GetProperty((string)outlet.Attribute("property"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                property.SetValue(controller, objects[(string)outlet.Attribute("destination")]);
            }
            return controller;
        }

        NSView InstantiateView(XElement element, Dictionary<string, NSObject> objects)
        {
            string customClass = (string)element.Attribute("customClass");
            NSView view;
            if (customClass != null)
            {
                view = (NSView)MainLoop.Create(MainLoop.RegisteredType(customClass), new NSCoder());
            }
            else if (element.Name.LocalName == "wkWebView")
            {
                view = new WKWebView(new NSCoder());
            }
            else
            {
                view = new NSView();
            }
            objects[(string)element.Attribute("id")] = view;

            foreach (XElement child in element.Element("subviews")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                view.AddSubview(InstantiateView(child, objects));
            }
            return view;
        }
    }

    public enum NSModalResponse : long
    {
        Cancel = 0,
        OK = 1
    }

    /// <summary>
    /// Says what it asks on standard output and takes the next input line: a path, or an empty
    /// line to cancel.
    /// </summary>
    public class NSSavePanel : NSObject
    {
        public static NSSavePanel SavePanel => new NSSavePanel();

        public bool CanCreateDirectories { get; set; }

        public string NameFieldStringValue { get; set; }

        public NSUrl DirectoryUrl { get; set; }

        public NSUrl Url { get; protected set; }

        public virtual nint RunModal()
        {
            Console.WriteLine($"panel: save {NameFieldStringValue} in {DirectoryUrl?.Path}");
            return Answer();
        }

        protected nint Answer()
        {
            string answer = MainLoop.NextLine();
            if (string.IsNullOrWhiteSpace(answer))
            {
                return (nint)(long)NSModalResponse.Cancel;
            }
            // Any typed path is accepted, even where AppKit's panel would not allow the choice: it
            // is not checked against AllowedFileTypes, CanChooseFiles or CanChooseDirectories.
            Url = NSUrl.FromFilename(answer.Trim());
            return (nint)(long)NSModalResponse.OK;
        }
    }

    public class NSOpenPanel : NSSavePanel
    {
        public static NSOpenPanel OpenPanel => new NSOpenPanel();

        public bool CanChooseFiles { get; set; } = true;

        public bool CanChooseDirectories { get; set; }

        public string[] AllowedFileTypes { get; set; }

        public NSUrl[] Urls => Url == null ? new NSUrl[0] : new[] { Url };

        public override nint RunModal()
        {
            Console.WriteLine(CanChooseFiles
                ? $"panel: open a file ({string.Join(", ", AllowedFileTypes ?? new[] { "any" })})"
                : "panel: choose a folder");
            return Answer();
        }
    }

    public enum NSAlertStyle : ulong
    {
        Warning,
        Informational,
        Critical
    }

    public enum NSAlertButtonReturn : long
    {
        First = 1000,
        Second = 1001,
        Third = 1002
    }

    /// <summary>
    /// A sheet says its message (and what its text field holds) on standard output; the next
    /// input line is typed into the text field and OK is pressed. The end of input cancels it.
    /// </summary>
    public class NSAlert : NSObject
    {
        readonly List<string> buttons = new List<string>();

        public string MessageText { get; set; }

        public string InformativeText { get; set; }

        public NSAlertStyle AlertStyle { get; set; }

        public NSView AccessoryView { get; set; }

        public void AddButton(string title)
        {
            buttons.Add(title);
        }

        public void BeginSheetForResponse(NSWindow sheetWindow, Action<nint> handler)
        {
            // The sheet window argument is ignored, and the buttons added are never shown. The
            // answer is First for any line and Second at end of input, whatever buttons were
            // added; AppKit returns the button actually pressed.
            NSTextField field = AccessoryView as NSTextField ?? AccessoryView?.FirstSubview<NSTextField>();
            Console.WriteLine($"alert: {MessageText}" + (field != null ? $" [{field.StringValue}]" : ""));
            NSApplication.PendingSheet = answer =>
            {
                if (answer == MainLoop.EndOfInput)
                {
                    handler((nint)(long)NSAlertButtonReturn.Second);
                    return;
                }
                if (field != null)
                {
                    field.StringValue = answer.Trim();
                }
                handler((nint)(long)NSAlertButtonReturn.First);
            };
        }
    }

    /// <summary>
    /// Opening a URL is said on standard output; the system's handlers are not run.
    /// </summary>
    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public bool OpenUrl(NSUrl url)
        {
            // Always returns true, even where AppKit would return false because no application can
            // open the URL.
            Console.WriteLine("open: " + url.AbsoluteString);
            return true;
        }
    }
}
