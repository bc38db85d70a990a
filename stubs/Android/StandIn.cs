// Stand-in for the Android device and host: it installs and launches the app, runs its main
// thread, inflates its resources and keeps the phone's contacts. Device holds the calls that only
// a host, the start and the tests make; no Android app calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    public static class Device
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly Dictionary<(string, string), int> Ids = new Dictionary<(string, string), int>();
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>();
        private static readonly DateTime Boot = DateTime.UtcNow;
        private static Assembly AppAssembly;
        private static MainThread _main = new MainThread();
        private static int _depth;

        /// <summary>The device's storage, a folder. Setting ANDROID_STANDIN_DEVICE moves it.</summary>
        public static string Folder { get; set; } = Environment.GetEnvironmentVariable("ANDROID_STANDIN_DEVICE")
            ?? Path.Combine(Path.GetTempPath(), "android-standin-device");
        public static string ExternalStorage => Path.Combine(Folder, "sdcard");
        public static string FilesDir => Path.Combine(Folder, "data", "data", Package, "files");

        /// <summary>The permissions granted to the app.</summary>
        public static HashSet<string> Granted { get; } = new HashSet<string>();
        /// <summary>The device user's answer to a permission request.</summary>
        public static bool UserGrants { get; set; } = true;
        public static TextWriter Output { get; set; }
        public static List<string> Toasts { get; } = new List<string>();
        public static List<Intent> StartedIntents { get; } = new List<Intent>();
        public static AlertDialog LatestDialog { get; internal set; }
        public static Activity TopActivity => Stack.LastOrDefault();
        public static bool Ended { get; private set; }
        public static Exception Crash { get; private set; }

        internal static string AppDir { get; private set; }
        internal static string Package { get; private set; }
        internal static string VersionName { get; private set; }
        internal static List<string> Declared { get; } = new List<string>();
        internal static Application App { get; private set; }
        internal static ContactsProvider Contacts { get; } = new ContactsProvider();
        /// <summary>
        /// Counts from this type's initialization, not from device boot as Android's
        /// SystemClock.UptimeMillis does.
        /// </summary>
        internal static long UptimeMillis => (long)(DateTime.UtcNow - Boot).TotalMilliseconds;

        /// <summary>Installs the app whose resources ship beside its assembly, as adb install -g does
        /// when grant is true; an earlier install's data stays.</summary>
        public static void Install(Assembly app, bool grant)
        {
            AppDir = Path.GetDirectoryName(app.Location);
            var manifest = XDocument.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml")).Root;
            Package = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(AndroidNs + "versionName");
            Declared.Clear();
            Declared.AddRange(manifest.Elements("uses-permission").Select(p => (string)p.Attribute(AndroidNs + "name")));
            Granted.Clear();
            // With grant false nothing is granted, not even normal-level permissions such as
            // INTERNET, which Android grants at install in every case; Check then reports them
            // denied.
            if (grant) { Granted.UnionWith(Declared); }
            LoadResourceIds(app);
            Directory.CreateDirectory(ExternalStorage);
            Directory.CreateDirectory(FilesDir);
            AppAssembly = app;
        }

        /// <summary>Starts the app in a new process: its Application class, then its launcher activity.</summary>
        public static void Launch()
        {
            EndApp();
            Ended = false;
            Crash = null;
            LatestDialog = null;
            Toasts.Clear();
            StartedIntents.Clear();
            _main = new MainThread();
            SynchronizationContext.SetSynchronizationContext(_main);
            AndroidEnvironment.Reset();
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new ProcessKiller();
            // The app's assembly stays loaded across launches, so its static fields keep their
            // values, whereas a new Android process starts them afresh.
            var types = AppAssembly.GetTypes();
            var appType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
            App = (Application)Activator.CreateInstance(appType, true);
            Dispatch(() => App.OnCreate());
            var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Dispatch(() => Start(new Intent(App, launcher), null, -1));
        }

        /// <summary>Runs the main thread until no background operation, posted callback or animation is pending.</summary>
        public static void RunUntilIdle()
        {
            SynchronizationContext.SetSynchronizationContext(_main);
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (_main.Next(deadline) is Action callback)
            {
                if (!Ended) { Dispatch(callback); }
            }
        }

        /// <summary>Runs the host's own code on the main thread, as instrumentation does; exceptions reach the caller.</summary>
        public static void RunOnMainThread(Action action)
        {
            SynchronizationContext.SetSynchronizationContext(_main);
            _depth++;
            try { action(); }
            finally { _depth--; }
        }

        public static void PressBack()
        {
            // While a dialog shows, back does nothing here; on Android it cancels the dialog when
            // the dialog is cancelable, as dialogs are by default.
            if (LatestDialog?.IsShowing == true) { return; }
            Dispatch(() => TopActivity?.OnBackPressed());
        }

        /// <summary>Taps an options menu item (or the Up button, Android.Resource.Id.Home); false if it is not shown.</summary>
        public static bool SelectMenuItem(int id)
        {
            var activity = TopActivity;
            var item = id == Android.Resource.Id.Home ? new MenuItem(id, "Up") : activity.Menu.FindItem(id) as MenuItem;
            if (item == null || !item.IsVisible || !item.IsEnabled) { return false; }
            Dispatch(() => activity.OnOptionsItemSelected(item));
            return true;
        }

        public static void LongPressItem(AdapterView list, int position)
        {
            Dispatch(() => list.OnItemLongClickListener?.OnItemLongClick(list, list.GetChildAt(position), position, list.ItemId(position)));
        }

        /// <summary>The top activity's visible views as text, and the dialog that shows.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            var activity = TopActivity;
            if (activity == null) { return Ended ? "(the app has ended)\n" : "(no activity)\n"; }
            sb.AppendLine($"== {activity.GetType().Name}{(activity.ShownTitle == null ? "" : ": " + activity.ShownTitle)} ==");
            var items = activity.Menu.Items.Where(i => i.IsVisible).Select(i => i.IsEnabled ? i.Title : i.Title + " (disabled)");
            if (items.Any()) { sb.AppendLine("menu: " + string.Join(" | ", items)); }
            activity.Content?.Print(sb, 0);
            if (LatestDialog?.IsShowing == true) { LatestDialog.Print(sb); }
            return sb.ToString();
        }

        internal static void Print(string line) { Output?.WriteLine(line); }

        internal static void Post(Action action) { _main.Post(_ => action(), null); }

        /// <summary>Runs a callback on the main thread; an exception that leaves the app's callback
        /// goes to the raiser, then Java's default handler, as on Android.</summary>
        internal static void Dispatch(Action action)
        {
            if (_depth > 0) { action(); return; }
            SynchronizationContext.SetSynchronizationContext(_main);
            _depth++;
            try { action(); }
            catch (Exception e) { Uncaught(e); }
            finally { _depth--; }
        }

        private static void Uncaught(Exception e)
        {
            if (AndroidEnvironment.Raise(e)) { return; }
            try
            {
                Java.Lang.Thread.DefaultUncaughtExceptionHandler.UncaughtException(Java.Lang.Thread.CurrentThread(), Java.Lang.Throwable.FromException(e));
            }
            catch (Exception) { }
            if (!Ended) { EndApp(e); }
        }

        internal static void EndApp(Exception crash = null)
        {
            if (crash != null) { Crash = crash; Print("app crashed: " + crash.Message); }
            Stack.Clear();
            Ended = true;
        }

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            // An intent without a component is only recorded, never resolved; Android would start
            // a matching app's activity, or throw ActivityNotFoundException when none matches.
            if (intent.Component == null)
            {
                StartedIntents.Add(intent);
                Print("intent: " + intent);
                return;
            }
            Post(() => Start(intent, from as Activity, requestCode));
        }

        private static void Start(Intent intent, Activity caller, int requestCode)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Attach(caller, requestCode);
            var top = TopActivity;
            if (top != null && top.NoHistory) { Stack.Remove(top); }
            Stack.Add(activity);
            activity.Create();
        }

        internal static void Finish(Activity activity)
        {
            Post(() =>
            {
                if (!Stack.Remove(activity)) { return; }
                if (Stack.Count == 0) { Ended = true; return; }
                var caller = activity.Caller;
                // The result reaches the caller only if the caller is then the top activity, and
                // is otherwise dropped; Android still delivers onActivityResult when the caller
                // resumes.
                if (caller != null && activity.RequestCode >= 0 && TopActivity == caller)
                {
                    caller.Result(activity.RequestCode, activity.ResultCode, activity.ResultData);
                }
            });
        }

        internal static Android.Content.PM.Permission Check(string permission) =>
            Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Post(() =>
            {
                foreach (var p in permissions.Where(p => UserGrants && Declared.Contains(p))) { Granted.Add(p); }
                if (Stack.Contains(activity))
                {
                    activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(Check).ToArray());
                }
            });
        }

        private static void LoadResourceIds(Assembly app)
        {
            Ids.Clear();
            Names.Clear();
            var designer = app.GetCustomAttribute<ResourceDesignerAttribute>();
            foreach (var kind in app.GetType(designer.FullName).GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    Ids[(kind.Name, field.Name)] = (int)field.GetValue(null);
                    Names[(int)field.GetValue(null)] = field.Name;
                }
            }
        }

        internal static string ResourceName(int id) => Names.TryGetValue(id, out var name) ? name : null;

        /// <summary>Resolves "@string/name" through values/strings.xml; other text is returned as it is.</summary>
        internal static string ResolveString(string text)
        {
            // Only @string/ references are resolved, and any other @ reference comes back as
            // literal text; Android's resources resolve the other kinds too.
            if (text == null || !text.StartsWith("@string/")) { return text; }
            var strings = XDocument.Load(Path.Combine(AppDir, "Resources", "values", "strings.xml")).Root;
            return (string)strings.Elements("string").First(s => (string)s.Attribute("name") == text.Substring(8));
        }

        private static XElement LoadXml(string folder, int id) =>
            XDocument.Load(Path.Combine(AppDir, "Resources", folder, ResourceName(id) + (folder == "layout" ? ".axml" : ".xml"))).Root;

        internal static View Inflate(Context context, int layout, ViewGroup root)
        {
            var view = Build(context, LoadXml("layout", layout));
            if (root == null) { return view; }
            root.AddView(view);
            return root;
        }

        private static View Build(Context context, XElement element)
        {
            // Only id, visibility, text, hint and animateLayoutChanges are applied, so other
            // attributes, inputType among them, stay at the view's defaults; Android's inflater
            // applies them.
            var view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), context, new AttributeSet(element));
            string Attr(string name) => (string)element.Attribute(AndroidNs + name);
            if (Attr("id") is string id) { view.Id = Ids[("Id", id.Substring(id.IndexOf('/') + 1))]; }
            view.Visibility = Attr("visibility") switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => view.Visibility };
            if (view is TextView text)
            {
                if (Attr("text") != null) { text.Text = ResolveString(Attr("text")); }
                if (Attr("hint") != null) { text.Hint = ResolveString(Attr("hint")); }
            }
            if (view is ViewGroup group)
            {
                if (Attr("animateLayoutChanges") == "true") { group.LayoutTransition = new Android.Animation.LayoutTransition(); }
                foreach (var child in element.Elements()) { group.AddView(Build(context, child)); }
            }
            return view;
        }

        /// <summary>Framework short names, the support library's full names, the app's own controls by full name.</summary>
        private static Type ViewType(string name)
        {
            var stubs = typeof(Device).Assembly;
            if (name.Contains('.'))
            {
                return AppAssembly.GetType(name)
                    ?? stubs.GetType(string.Join(".", name.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1))), true);
            }
            return stubs.GetType("Android.Widget." + name) ?? stubs.GetType("Android.Views." + name, true);
        }

        internal static void InflateMenu(int menu, IMenu into)
        {
            foreach (var item in LoadXml("menu", menu).Elements("item"))
            {
                var id = (string)item.Attribute(AndroidNs + "id");
                // Titles are taken as written, so an @string/ title shows its raw reference, and
                // android:enabled is not read; Android's MenuInflater resolves the string and
                // honours enabled.
                var added = ((Menu)into).Add(Ids[("Id", id.Substring(id.IndexOf('/') + 1))], (string)item.Attribute(AndroidNs + "title"));
                added.SetVisible((string)item.Attribute(AndroidNs + "visible") != "false");
            }
        }

        /// <summary>The runtime's own default handler: the app ends.</summary>
        private sealed class ProcessKiller : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
        {
            public void UncaughtException(Java.Lang.Thread t, Java.Lang.Throwable e) { EndApp(Java.Lang.Throwable.ToException(e)); }
        }
    }

    /// <summary>The main thread's queue: posted callbacks and the count of running background operations.</summary>
    internal sealed class MainThread : SynchronizationContext
    {
        private readonly Queue<Action> _queue = new Queue<Action>();
        private int _pending;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue) { _queue.Enqueue(() => d(state)); Monitor.PulseAll(_queue); }
        }

        public override void Send(SendOrPostCallback d, object state) { d(state); }
        public override void OperationStarted() { lock (_queue) { _pending++; } }
        public override void OperationCompleted() { lock (_queue) { _pending--; Monitor.PulseAll(_queue); } }
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>The next callback, waiting while background work runs; null once idle.</summary>
        internal Action Next(DateTime deadline)
        {
            lock (_queue)
            {
                while (_queue.Count == 0 && _pending > 0)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_queue, left)) { throw new TimeoutException("The app's main thread did not become idle."); }
                }
                return _queue.Count == 0 ? null : _queue.Dequeue();
            }
        }
    }

    internal sealed class AttributeSet : Android.Util.IAttributeSet
    {
        public AttributeSet(XElement element) { Element = element; }
        public XElement Element { get; }
    }
}
