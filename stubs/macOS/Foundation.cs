// Stand-in for macOS: the Foundation types that src/FMComparison calls, and the one main loop that
// the stand-in runs in place of the AppKit run loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public string Name { get; }

        public RegisterAttribute(string name)
        {
            Name = name;
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class ExportAttribute : Attribute
    {
        public string Selector { get; }

        public ExportAttribute(string selector)
        {
            Selector = selector;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OutletAttribute : Attribute
    {
    }

    /// <summary>
    /// The main thread's work: actions posted from any thread, and the lines read from standard
    /// input. Until the run loop starts, posting from the main thread itself runs nothing.
    /// </summary>
    internal static class MainLoop
    {
        internal static Thread MainThread;
        internal static bool Running;
        internal static readonly BlockingCollection<Action> Actions = new BlockingCollection<Action>();
        internal static readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        internal const string EndOfInput = null;

        internal static bool OnMainThread => MainThread == null || Thread.CurrentThread == MainThread;

        internal static void Post(Action action) => Actions.Add(action);

        /// <summary>
        /// The next line of standard input, or null at its end (a modal panel's answer). Before the
        /// run loop reads standard input, the line is read here directly.
        /// </summary>
        internal static string NextLine()
        {
            if (!Running)
            {
                return Console.In.ReadLine();
            }
            string line = Lines.Take();
            if (line == EndOfInput)
            {
                Lines.Add(EndOfInput);
            }
            return line;
        }

        internal static void StartReadingInput()
        {
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    Lines.Add(line);
                }
                Lines.Add(EndOfInput);
            });
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Runs posted actions first, then the next input line, until handleLine says to stop.
        /// </summary>
        internal static void Run(Func<string, bool> handleLine)
        {
            Running = true;
            while (true)
            {
                if (Actions.TryTake(out Action action))
                {
                    Guarded(action);
                }
                else if (Lines.TryTake(out string line, 10))
                {
                    bool keepGoing = true;
                    Guarded(() => keepGoing = handleLine(line));
                    if (!keepGoing)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// An exception thrown by the program's code on the main thread is reported on standard
        /// error, and the loop goes on.
        /// </summary>
        static void Guarded(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e));
            }
        }

        /// <summary>
        /// The class that a storyboard or property list names through [Register].
        /// </summary>
        internal static Type RegisteredType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly => { try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(type => type.GetCustomAttribute<RegisterAttribute>(false)?.Name == name)
                ?? throw new InvalidOperationException("No class is registered as " + name);
        }

        internal static object Create(Type type, params object[] args)
        {
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        /// <summary>
        /// The method that answers a selector, found by its [Export] or [Action] name.
        /// </summary>
        internal static MethodInfo MethodForSelector(object target, string selector)
        {
            for (Type type = target?.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.GetCustomAttributes<ExportAttribute>(true).Any(a => a.Selector == selector));
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }
    }

    public class NSObject : IDisposable
    {
        readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject>();

        public NSObject()
        {
        }

        /// <summary>
        /// The handle is ignored and no native object stands behind the instance, unlike
        /// Xamarin.Mac, where this constructor binds the managed object to the native object at
        /// that handle.
        /// </summary>
        protected NSObject(IntPtr handle)
        {
        }

        public virtual string Description => ToString();

        public virtual string DebugDescription => Description;

        /// <summary>
        /// Runs the action on the main thread and waits for it, as AppKit does.
        /// </summary>
        public void InvokeOnMainThread(Action action)
        {
            // Before the run loop starts, the action runs at once on whatever thread calls it,
            // unlike AppKit, which always runs it on the main thread and makes any other caller
            // wait.
            if (MainLoop.OnMainThread || !MainLoop.Running)
            {
                action();
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception failure = null;
                MainLoop.Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { failure = e; }
                    finally { done.Set(); }
                });
                done.Wait();
                if (failure != null)
                {
                    throw failure;
                }
            }
        }

        /// <summary>
        /// The value is only kept in a private dictionary under the key's text, and no property is
        /// set, unlike Foundation's key-value coding, which sets the matching property and throws
        /// for a key the class does not define.
        /// </summary>
        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            values[key.ToString()] = value;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;

        public override bool Equals(object obj) => obj is NSString other && other.value == value;

        public override int GetHashCode() => value?.GetHashCode() ?? 0;
    }

    public class NSNumber : NSObject
    {
        public bool BoolValue { get; private set; }

        public static NSNumber FromBoolean(bool value) => new NSNumber { BoolValue = value };

        public override string ToString() => BoolValue ? "1" : "0";
    }

    public class NSData : NSObject
    {
        /// <summary>
        /// Every NSData here is empty, so a scheme task that receives one counts 0 bytes, unlike
        /// Foundation's NSData, which carries the bytes it was made with.
        /// </summary>
        internal byte[] Bytes { get; } = new byte[0];
    }

    public class NSCoder : NSObject
    {
    }

    public class NSNotification : NSObject
    {
    }

    public class NSDictionary : NSObject
    {
        readonly Dictionary<NSObject, NSObject> entries = new Dictionary<NSObject, NSObject>();

        public NSObject this[NSObject key] => entries.TryGetValue(key, out NSObject value) ? value : null;

        internal void Add(NSObject key, NSObject value) => entries[key] = value;

        public override string Description => "{" + string.Join("; ", entries.Select(e => e.Key + " = " + e.Value)) + "}";
    }

    public class NSError : NSObject
    {
        public static readonly NSString CocoaErrorDomain = new NSString("NSCocoaErrorDomain");

        public NSString Domain { get; }
        public nint Code { get; }

        public NSError()
        {
        }

        public NSError(NSString domain, nint code)
        {
            Domain = domain;
            Code = code;
        }
    }

    public class NSUrl : NSObject
    {
        readonly string text;

        public NSUrl(string urlString)
        {
            text = urlString;
        }

        internal static NSUrl FromFilename(string path) => new NSUrl(new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri);

        public static NSUrl CreateFileUrl(string[] pathComponents) => FromFilename(System.IO.Path.Combine(pathComponents));

        public NSUrl FilePathUrl => this;

        public string AbsoluteString => text;

        public string Scheme => Uri.TryCreate(text, UriKind.Absolute, out Uri uri) ? uri.Scheme : null;

        public string Path => Uri.TryCreate(text, UriKind.Absolute, out Uri uri) ? (uri.IsFile ? uri.LocalPath : uri.AbsolutePath) : text;

        public string LastPathComponent => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        public NSUrl RemoveLastPathComponent() => FromFilename(System.IO.Path.GetDirectoryName(Path.TrimEnd('/')));

        public override string ToString() => text;
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrl Url { get; }

        public NSUrlRequest(NSUrl url)
        {
            Url = url;
        }
    }

    public class NSUrlResponse : NSObject
    {
        public NSUrl Url { get; }
        public string MimeType { get; }

        /// <summary>
        /// The expected length and the text encoding name are dropped here, unlike Foundation,
        /// where the response keeps both.
        /// </summary>
        public NSUrlResponse(NSUrl url, string mimeType, nint expectedContentLength, string textEncodingName)
        {
            Url = url;
            MimeType = mimeType;
        }
    }

    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        /// <summary>
        /// The program's output folder, where its Info.plist and storyboard are copied.
        /// </summary>
        public string ResourcePath => AppContext.BaseDirectory;
    }

    /// <summary>
    /// The global domain holds only the system's appearance: AppleInterfaceStyle is "Dark" in
    /// dark mode and unset in light mode, which is how the program starts.
    /// </summary>
    public class NSUserDefaults : NSObject
    {
        public const string GlobalDomain = "NSGlobalDomain";
        string interfaceStyle;

        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        internal void SetAppearance(string appearance)
        {
            interfaceStyle = appearance == "Dark" ? "Dark" : null;
        }

        /// <summary>
        /// Any key other than AppleInterfaceStyle gives null here, unlike Foundation's
        /// NSUserDefaults, which returns the string stored under that key.
        /// </summary>
        public string StringForKey(string defaultName) => defaultName == "AppleInterfaceStyle" ? interfaceStyle : null;

        public NSDictionary PersistentDomainForName(string domainName)
        {
            var domain = new NSDictionary();
            if (domainName == GlobalDomain && interfaceStyle != null)
            {
                domain.Add(new NSString("AppleInterfaceStyle"), new NSString(interfaceStyle));
            }
            return domain;
        }
    }

    /// <summary>
    /// The system posts here when the appearance changes; the observers of that name are called
    /// with their selector.
    /// </summary>
    public class NSDistributedNotificationCenter : NSObject
    {
        static readonly NSDistributedNotificationCenter defaultCenter = new NSDistributedNotificationCenter();
        readonly List<(NSObject observer, ObjCRuntime.Selector selector, NSString name)> observers = new List<(NSObject, ObjCRuntime.Selector, NSString)>();

        public static NSDistributedNotificationCenter GetDefaultCenter() => defaultCenter;

        /// <summary>
        /// The object argument is ignored, so an observer is called for every post of its name,
        /// whoever sends it, unlike Foundation, which delivers only notifications from that sender
        /// when one is given.
        /// </summary>
        public void AddObserver(NSObject observer, ObjCRuntime.Selector aSelector, NSString aName, NSObject anObject)
        {
            observers.Add((observer, aSelector, aName));
        }

        public void RemoveObserver(NSObject observer)
        {
            observers.RemoveAll(o => o.observer == observer);
        }

        internal void Post(NSString name)
        {
            var notification = new NSNotification();
            foreach (var (observer, selector, observedName) in observers.Where(o => o.name == null || o.name.Equals(name)).ToList())
            {
                MainLoop.MethodForSelector(observer, selector.Name)?.Invoke(observer, new object[] { notification });
            }
        }
    }

    public class NSAppleEventDescriptor : NSObject
    {
        public string StringValue { get; internal set; }
    }

    /// <summary>
    /// There is no AppleScript on this machine: running a script always fails with an error.
    /// </summary>
    public class NSAppleScript : NSObject
    {
        public NSAppleScript(string source)
        {
        }

        public NSAppleEventDescriptor ExecuteAndReturnError(out NSDictionary errorInfo)
        {
            errorInfo = new NSDictionary();
            errorInfo.Add(new NSString("NSAppleScriptErrorMessage"), new NSString("AppleScript is not available on this machine."));
            return null;
        }
    }
}
