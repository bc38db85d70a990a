// Stand-in for Android.App, Android.Content and the support libraries' activity and permission
// helpers: plain replacements written from My Stuff's calls, run by Android.StandIn.Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer) { }

        public static Context Context => Device.App;

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        private readonly Menu _menu = new Menu();

        internal Activity Caller { get; private set; }
        internal int RequestCode { get; private set; }
        internal Result ResultCode { get; private set; }
        internal Intent ResultData { get; private set; }
        internal Menu Menu => _menu;
        internal View Content { get; private set; }
        internal bool NoHistory => GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;
        internal virtual string ShownTitle => Title;

        public string Title { get; set; }
        public View CurrentFocus { get; internal set; }
        public MenuInflater MenuInflater { get; } = new MenuInflater();

        internal void Attach(Activity caller, int requestCode)
        {
            Caller = caller;
            RequestCode = requestCode;
            Title = Device.ResolveString(GetType().GetCustomAttribute<ActivityAttribute>()?.Label);
        }

        internal void Create()
        {
            OnCreate(null);
            OnStart();
            BuildMenu();
        }

        internal void Result(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
            OnStart();
        }

        private void BuildMenu()
        {
            _menu.Items.Clear();
            if (OnCreateOptionsMenu(_menu)) { OnPrepareOptionsMenu(_menu); }
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() { Finish(); }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public void InvalidateOptionsMenu() { Device.Post(BuildMenu); }
        /// <summary>
        /// SetTheme does nothing in this stub, whereas Android applies the theme to the activity.
        /// </summary>
        public void SetTheme(int resid) { }
        public void SetContentView(int layoutResID) { Content = View.Inflate(this, layoutResID, null); }
        public T FindViewById<T>(int id) where T : View => (T)Content?.FindViewById(id);
        public void SetResult(Result resultCode) { ResultCode = resultCode; }
        public void Finish() { Device.Finish(this); }
        public void FinishAndRemoveTask() { Device.EndApp(); }
        public void StartActivityForResult(Intent intent, int requestCode) { Device.StartActivity(this, intent, requestCode); }
        /// <summary>
        /// Transitions are ignored here, whereas Android plays the given enter and exit animations.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public Permission CheckSelfPermission(string permission) => Device.Check(permission);
        public void RequestPermissions(string[] permissions, int requestCode) { Device.RequestPermissions(this, permissions, requestCode); }
    }

    public class AlertDialog : Java.Lang.Object
    {
        public const int ThemeHoloLight = 3;

        private readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();
        private string _title, _message;

        public bool IsShowing { get; private set; }

        public Button GetButton(int whichButton) => _buttons.TryGetValue(whichButton, out var b) ? b : null;

        public void Dismiss() { IsShowing = false; }

        internal void Print(StringBuilder sb)
        {
            sb.AppendLine($"-- dialog: {_title} --");
            sb.AppendLine(_message);
            sb.AppendLine(string.Join(" ", _buttons.OrderBy(b => b.Key == -2 ? 1 : b.Key == -1 ? 2 : 0).Select(b => $"[{b.Value.Text}]")));
        }

        public class Builder
        {
            private readonly Context _context;
            private readonly AlertDialog _dialog = new AlertDialog();
            private readonly List<(int which, string text, EventHandler<DialogClickEventArgs> handler)> _buttons = new List<(int, string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context) { _context = context; }
            /// <summary>
            /// The theme id is dropped here, whereas Android builds the dialog with that theme.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }

            /// <summary>
            /// SetCancelable and SetIcon only return the builder here, whereas Android records them
            /// and uses them when it shows the dialog.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetTitle(string title) { _dialog._title = title; return this; }
            public Builder SetMessage(string message) { _dialog._message = message; return this; }
            public Builder SetIcon(int iconId) => this;
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(-1, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(-2, text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(-3, text, handler);

            private Builder Add(int which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons.Add((which, text, handler));
                return this;
            }

            /// <summary>
            /// Each call to Show here reuses the same AlertDialog and adds its buttons to it again,
            /// whereas Android's Builder creates a new dialog on every show.
            /// </summary>
            public AlertDialog Show()
            {
                foreach (var (which, text, handler) in _buttons)
                {
                    var button = new Button(_context) { Text = text };
                    button.Click += (s, e) =>
                    {
                        handler?.Invoke(_dialog, new DialogClickEventArgs(which));
                        _dialog.Dismiss();
                    };
                    _dialog._buttons[which] = button;
                }
                _dialog.IsShowing = true;
                Device.LatestDialog = _dialog;
                return _dialog;
            }
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public Context ApplicationContext => Device.App;
        public Resources Resources { get; } = new Resources();
        public AssetManager Assets { get; } = new AssetManager();
        public PackageManager PackageManager { get; } = new PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public string PackageName => Device.Package;
        public Java.IO.File FilesDir => new Java.IO.File(Device.FilesDir);

        /// <summary>
        /// Only the input method name yields a service here, and every other name gives null,
        /// whereas Android returns service objects for many names.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == InputMethodService ? new Views.InputMethods.InputMethodManager() : null;

        public void StartActivity(Intent intent) { Device.StartActivity(this, intent, -1); }
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Dictionary<string, Java.Lang.Object> _extras = new Dictionary<string, Java.Lang.Object>();

        public Intent(Context packageContext, System.Type type) { Component = type; }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }

        public System.Type Component { get; }
        public string Action { get; }
        public Net.Uri Data { get; private set; }
        public string Type { get; private set; }

        public Intent SetData(Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { _extras[name] = value; return this; }
        /// <summary>
        /// Any stored extra is turned into its text here, whereas Android returns null when the
        /// extra is not a string.
        /// </summary>
        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v?.ToString() : null;
        public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var v) ? v : null;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString() =>
            string.Join(" ", new[] { Action, Data?.ToString(), Type }.Where(s => s != null)
                .Concat(_extras.Select(e => $"{e.Key}=({e.Value})")));
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Projection and sort order are ignored in this stub, so every column comes back in stored
        /// order, whereas Android returns only the projected columns, sorted.
        /// </summary>
        public Database.ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            Device.Contacts.Query(uri, selection, selectionArgs);

        /// <summary>
        /// The where clause and its arguments are ignored here, so only the lookup URI picks the
        /// contact, whereas Android's delete also applies the selection.
        /// </summary>
        public int Delete(Net.Uri url, string where, string[] selectionArgs) => Device.Contacts.Delete(url);

        public ContentProviderResult[] ApplyBatch(string authority, IList<ContentProviderOperation> operations) =>
            Device.Contacts.ApplyBatch(operations);
    }

    public class ContentProviderResult : Java.Lang.Object
    {
        public ContentProviderResult(Net.Uri uri) { Uri = uri; }
        public Net.Uri Uri { get; }
    }

    public class ContentProviderOperation : Java.Lang.Object
    {
        internal Net.Uri Uri { get; private set; }
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
        internal Dictionary<string, int> BackReferences { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Only inserts can be built here, whereas Android's ContentProviderOperation also builds
        /// updates, deletes and asserts.
        /// </summary>
        public static Builder NewInsert(Net.Uri uri) => new Builder(new ContentProviderOperation { Uri = uri });

        public class Builder
        {
            private readonly ContentProviderOperation _op;

            internal Builder(ContentProviderOperation op) { _op = op; }

            public Builder WithValue(string key, Java.Lang.Object value) { _op.Values[key] = value?.Value; return this; }
            public Builder WithValueBackReference(string key, int previousResult) { _op.BackReferences[key] = previousResult; return this; }
            public ContentProviderOperation Build() => _op;
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object { }

    public class AssetManager : Java.Lang.Object
    {
        internal string PathOf(string asset) => Path.Combine(Device.AppDir, "Assets", asset);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public enum ScreenOrientation { Portrait = 1 }

    [Flags]
    public enum ConfigChanges { Orientation = 128 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The package name and flags are ignored here, whereas Android throws
        /// NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = Device.VersionName };
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Device.Check(permission);
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        private ActionBar _bar;

        public ActionBar SupportActionBar => _bar ??= new ActionBar(this);

        internal override string ShownTitle => SupportActionBar.Showing ? SupportActionBar.Title : null;
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Android.App.Activity _activity;
        private string _title;

        internal ActionBar(Android.App.Activity activity) { _activity = activity; }

        internal bool Showing { get; private set; } = true;

        public string Title { get => _title ?? _activity.Title; set => _title = value; }

        /// <summary>
        /// The background, home button and up settings do nothing in this stub, whereas Android
        /// changes the action bar's look and its home affordance.
        /// </summary>
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
        public void Hide() { Showing = false; }
        public void SetHomeButtonEnabled(bool enabled) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
    }
}
