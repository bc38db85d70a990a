// Stand-in for Android's views and widgets, and the support library's design widgets: plain
// replacements written from My Stuff's calls. Views are built from the app's layout XML by
// Android.StandIn.Device; user input (clicks, text, tabs) runs on the stand-in's main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Util
{
    public interface IAttributeSet { }
}

namespace Android.Animation
{
    public enum LayoutTransitionType { Changing = 4 }

    public class LayoutTransition : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing, so no layout change is animated; Android animates the enabled transition
        /// type.
        /// </summary>
        public void EnableTransitionType(LayoutTransitionType transitionType) { }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        public event EventHandler AnimationEnd;

        internal void End() { AnimationEnd?.Invoke(this, EventArgs.Empty); }
    }

    public class TranslateAnimation : Animation
    {
        /// <summary>
        /// The deltas are dropped and nothing moves; on Android the view is moved by them.
        /// </summary>
        public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { }
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags { Implicit = 1 }

    public enum ImeAction { Done = 6 }

    /// <summary>There is no soft keyboard here.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(OS.IBinder windowToken, int flags) => false;
        public bool ShowSoftInput(View view, ShowFlags flags) => false;
    }
}

namespace Android.Telephony
{
    /// <summary>Formats the number as it is typed for the device's region, with libphonenumber's
    /// as-you-type formatter; a letter stops it, as on Android.</summary>
    public class PhoneNumberFormattingTextWatcher : Java.Lang.Object, ITextWatcher
    {
        // The stand-in device's locale is en-US.
        private const string Region = "US";
        private bool _selfChange;

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after) { }
        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count) { }

        public void AfterTextChanged(IEditable s)
        {
            var text = s.ToString();
            // Formatting resumes as soon as the text has no letter; Android's watcher, once
            // stopped, starts again only after the field is emptied.
            if (_selfChange || text.Any(char.IsLetter)) { return; }
            var formatter = PhoneNumbers.PhoneNumberUtil.GetInstance().GetAsYouTypeFormatter(Region);
            var formatted = "";
            foreach (var c in text.Where(c => char.IsDigit(c) || c == '+')) { formatted = formatter.InputDigit(c); }
            if (formatted == text) { return; }
            _selfChange = true;
            try { s.Replace(0, text.Length, formatted); }
            finally { _selfChange = false; }
        }
    }
}

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence
    {
        IEditable Replace(int start, int end, string text);
    }

    public interface ITextWatcher
    {
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
        void AfterTextChanged(IEditable s);
    }

    public enum InputTypes { ClassText = 1, ClassPhone = 3, TextVariationEmailAddress = 32 }

    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Start and the two counts are dropped; Xamarin's TextChangedEventArgs also exposes them
        /// as Start, BeforeCount and AfterCount.
        /// </summary>
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text; }
        public Java.Lang.ICharSequence Text { get; }
    }

    internal sealed class Editable : Java.Lang.Object, IEditable
    {
        private readonly Widget.TextView _view;

        public Editable(string text, Widget.TextView view = null) { Value = text; _view = view; }

        /// <summary>Replaces the view's text too, its watchers running again.</summary>
        public IEditable Replace(int start, int end, string text)
        {
            var old = (string)Value;
            Value = old.Substring(0, start) + text + old.Substring(end);
            if (_view != null) { _view.Text = (string)Value; }
            return this;
        }
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class KeyEvent : Java.Lang.Object { }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem FindItem(int id);
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int id, string title) { ItemId = id; Title = title; }
        public int ItemId { get; }
        public string Title { get; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        public List<MenuItem> Items { get; } = new List<MenuItem>();
        public int Size() => Items.Count;
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public MenuItem Add(int id, string title) { var item = new MenuItem(id, title); Items.Add(item); return item; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu) { Device.InflateMenu(menuRes, menu); }
    }

    public class View : Java.Lang.Object
    {
        private int _backgroundResource;

        public View(Context context, IAttributeSet attrs = null) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        /// <summary>
        /// Always 0, as nothing is laid out; on Android it is the view's height in pixels after
        /// layout.
        /// </summary>
        public int Height => 0;
        /// <summary>
        /// Always null; Android gives a token once the view is attached to a window.
        /// </summary>
        public OS.IBinder WindowToken => null;
        public Content.Res.Resources Resources => Context.Resources;
        public Drawable Background { get; private set; } = new Drawable();
        public Animation.LayoutTransition LayoutTransition { get; set; }

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public static View Inflate(Context context, int resource, ViewGroup root) => Device.Inflate(context, resource, root);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewById(int id) => Id == id ? this : null;

        public virtual bool PerformClick()
        {
            Device.Dispatch(() => Click?.Invoke(this, EventArgs.Empty));
            return Click != null;
        }

        public bool RequestFocus()
        {
            // Focus moves whenever the context is an activity, and true is returned in every case;
            // Android refuses and returns false for a view that is not focusable.
            if (Context is App.Activity activity && activity.CurrentFocus != this)
            {
                var old = activity.CurrentFocus;
                activity.CurrentFocus = this;
                old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            return true;
        }

        /// <summary>
        /// The animation ends on the next main-thread pass whatever its Duration, and FillAfter is
        /// not applied; Android runs it over Duration milliseconds.
        /// </summary>
        public void StartAnimation(Animations.Animation animation) { Device.Post(animation.End); }
        public void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }
        public void SetBackgroundDrawable(Drawable d) { Background = d; }
        /// <summary>
        /// The resource id is only recorded for Screen, and Background becomes a blank Drawable,
        /// not the resource's drawable as on Android.
        /// </summary>
        public void SetBackgroundResource(int resid) { _backgroundResource = resid; Background = new Drawable(); }

        internal virtual string Describe() => _backgroundResource == 0 ? "" : $" <{Device.ResourceName(_backgroundResource)}>";

        internal virtual void Print(StringBuilder sb, int depth)
        {
            if (Visibility != ViewStates.Visible) { return; }
            var id = Device.ResourceName(Id);
            sb.Append(' ', depth * 2).Append(GetType().Name).Append(id == null ? "" : " #" + id).AppendLine(Describe());
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        /// <summary>
        /// There is no check for a child that already has a parent; Android throws
        /// IllegalStateException for one.
        /// </summary>
        public void AddView(View child) { _children.Add(child); }
        public void RemoveView(View view) { _children.Remove(view); }
        public void RemoveAllViews() { _children.Clear(); }

        internal override View FindViewById(int id) =>
            base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        internal override void Print(StringBuilder sb, int depth)
        {
            base.Print(sb, depth);
            if (Visibility != ViewStates.Visible) { return; }
            foreach (var child in _children) { child.Print(sb, depth + 1); }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private string _text;

        /// <summary>
        /// Context and duration are ignored, and Show only records and prints the text, where
        /// Android displays it on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show()
        {
            Device.Toasts.Add(_text);
            Device.Print("toast: " + _text);
        }
    }

    public class TextView : View
    {
        private readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();
        private string _text = "";

        public TextView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Hint { get; set; }
        public Typeface Typeface { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public InputTypes InputType { get; set; }

        /// <summary>Every watcher's BeforeTextChanged with the old text in place, the change,
        /// OnTextChanged and TextChanged, then AfterTextChanged; the same text too.</summary>
        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                var now = value ?? "";
                Device.Dispatch(() =>
                {
                    var watchers = _watchers.ToArray();
                    foreach (var w in watchers) { w.BeforeTextChanged(new Editable(old), 0, old.Length, now.Length); }
                    _text = now;
                    foreach (var w in watchers) { w.OnTextChanged(new Editable(now), 0, old.Length, now.Length); }
                    TextChanged?.Invoke(this, new TextChangedEventArgs(new Editable(now), 0, old.Length, now.Length));
                    var editable = new Editable(now, this);
                    foreach (var w in watchers) { w.AfterTextChanged(editable); }
                });
            }
        }

        public void AddTextChangedListener(ITextWatcher watcher) { _watchers.Add(watcher); }
        /// <summary>
        /// The color is ignored; Android applies it to the text.
        /// </summary>
        public void SetTextColor(Color color) { }
        /// <summary>
        /// The listener is dropped and never called; Android calls it when the keyboard's action
        /// key is pressed.
        /// </summary>
        public void SetOnEditorActionListener(IOnEditorActionListener listener) { }

        internal override string Describe() => base.Describe() + (_text != "" ? $" \"{_text.Replace("\n", "\\n")}\"" : Hint != null ? $" ({Hint})" : "");

        public interface IOnEditorActionListener
        {
            bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class CheckBox : Button
    {
        public CheckBox(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public bool Checked { get; set; }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        internal override string Describe() => (Checked ? " [x]" : " [ ]") + base.Describe();
    }

    public class ImageView : View
    {
        private int _image;

        public ImageView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public void SetImageResource(int resId) { _image = resId; }

        internal override string Describe() => base.Describe() + (_image == 0 ? "" : $" <{Device.ResourceName(_image)}>");
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public Drawable IndeterminateDrawable { get; } = new Drawable();
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        /// <summary>
        /// Does nothing, as nothing is laid out; Android scrolls to the position.
        /// </summary>
        public void ScrollTo(int x, int y) { }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;

        public abstract int Count { get; }
        public virtual Java.Lang.Object GetItem(int position) => null;
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() { Changed?.Invoke(); }
        internal abstract object ItemAt(int position);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        internal override object ItemAt(int position) => this[position];
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly IList<T> _objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { _objects = objects; }

        public override int Count => _objects.Count;
        public override T this[int position] => _objects[position];
        public new T GetItem(int position) => _objects[position];
        public override long GetItemId(int position) => position;
        public void SetDropDownViewResource(int resource) { }

        /// <summary>
        /// A new TextView is made on each call, ignoring convertView and textViewResourceId;
        /// Android's ArrayAdapter inflates that resource and reuses convertView.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) =>
            new TextView(parent.Context) { Text = _objects[position]?.ToString() };
    }

    public abstract class AdapterView : ViewGroup
    {
        public const long InvalidRowId = long.MinValue;
        public const int InvalidPosition = -1;

        private BaseAdapter _adapter;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IOnItemClickListener OnItemClickListener { get; set; }
        public IOnItemLongClickListener OnItemLongClickListener { get; set; }

        public BaseAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null) { _adapter.Changed -= Refresh; }
                _adapter = value;
                _adapter.Changed += Refresh;
                AdapterChanged();
                Refresh();
            }
        }

        internal long ItemId(int position) => _adapter.GetItemId(position);

        private protected virtual void AdapterChanged() { }
        private protected virtual void Refresh() { }

        public bool PerformItemClick(View view, int position, long id)
        {
            Device.Dispatch(() => OnItemClickListener?.OnItemClick(this, view, position, id));
            return OnItemClickListener != null;
        }

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemLongClickListener
        {
            bool OnItemLongClick(AdapterView parent, View view, int position, long id);
        }
    }

    /// <summary>Shows a row view for every item; rows are reused in place when the data changes.</summary>
    public class ListView : AdapterView
    {
        public ListView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        private protected override void AdapterChanged() { RemoveAllViews(); }

        private protected override void Refresh()
        {
            // A row is built for every item at once; Android's ListView creates rows only for the
            // visible positions.
            var rows = Enumerable.Range(0, Adapter.Count).Select(i => Adapter.GetView(i, GetChildAt(i), this)).ToList();
            RemoveAllViews();
            rows.ForEach(AddView);
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public int SelectedItemPosition { get; private set; } = InvalidPosition;

        public void SetSelection(int position) { SelectedItemPosition = position; }

        private protected override void AdapterChanged() { SelectedItemPosition = Adapter.Count > 0 ? 0 : InvalidPosition; }

        internal override string Describe() =>
            base.Describe() + (SelectedItemPosition < 0 ? "" : $" [{Adapter.ItemAt(SelectedItemPosition)}]");
    }
}

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context, IAttributeSet attrs = null) : base(context, attrs) { }
    }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public bool HintAnimationEnabled { get; set; }
        public string Hint { get; set; }
        public bool ErrorEnabled { get; set; }
        public string Error { get; set; }

        internal override string Describe() => base.Describe() + (ErrorEnabled ? $" error: {Error}" : "");
    }

    public class BottomNavigationView : FrameLayout
    {
        private readonly Views.Menu _menu = new Views.Menu();
        private IOnNavigationItemSelectedListener _listener;
        private int _selected;

        public BottomNavigationView(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        /// <summary>Setting it asks the listener first and selects only on true.</summary>
        public int SelectedItemId
        {
            get => _selected;
            set
            {
                var item = _menu.FindItem(value);
                Device.Dispatch(() =>
                {
                    if (item != null && (_listener == null || _listener.OnNavigationItemSelected(item))) { _selected = value; }
                });
            }
        }

        public void InflateMenu(int resId)
        {
            Device.InflateMenu(resId, _menu);
            _selected = _menu.Items.FirstOrDefault()?.ItemId ?? 0;
        }

        public void SetOnNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) { _listener = listener; }

        internal override string Describe() =>
            base.Describe() + ": " + string.Join(" ", _menu.Items.Select(i => i.ItemId == _selected ? $"[{i.Title}]" : i.Title));

        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }
    }

    public class TabLayout : FrameLayout
    {
        private readonly List<Tab> _tabs = new List<Tab>();
        private readonly List<IOnTabSelectedListener> _listeners = new List<IOnTabSelectedListener>();
        private Tab _selected;

        public TabLayout(Context context, IAttributeSet attrs = null) : base(context, attrs) { }

        public int SelectedTabPosition => _tabs.IndexOf(_selected);

        public Tab NewTab() => new Tab(this);
        /// <summary>
        /// An index out of range throws here; Android's TabLayout.getTabAt returns null for one.
        /// </summary>
        public Tab GetTabAt(int index) => _tabs[index];
        /// <summary>
        /// This and the next colour setter are ignored; Android applies them to the indicator and
        /// the tab text.
        /// </summary>
        public void SetSelectedTabIndicatorColor(int color) { }
        public void SetTabTextColors(int normalColor, int selectedColor) { }
        public void AddOnTabSelectedListener(IOnTabSelectedListener listener) { _listeners.Add(listener); }

        public void AddTab(Tab tab)
        {
            _tabs.Add(tab);
            if (_selected == null) { tab.Select(); }
        }

        internal override string Describe() =>
            base.Describe() + ": " + string.Join(" ", _tabs.Select(t => t == _selected ? $"[{t.Text}]" : t.Text));

        private void SelectTab(Tab tab)
        {
            Device.Dispatch(() =>
            {
                var old = _selected;
                if (old == tab) { _listeners.ForEach(l => l.OnTabReselected(tab)); return; }
                if (old != null) { _listeners.ForEach(l => l.OnTabUnselected(old)); }
                _selected = tab;
                _listeners.ForEach(l => l.OnTabSelected(tab));
            });
        }

        public class Tab : Java.Lang.Object
        {
            private readonly TabLayout _parent;

            internal Tab(TabLayout parent) { _parent = parent; }

            public Java.Lang.Object Tag { get; private set; }
            public string Text { get; private set; }

            public Tab SetTag(Java.Lang.Object tag) { Tag = tag; return this; }
            public Tab SetText(string text) { Text = text; return this; }
            public void Select() { _parent.SelectTab(this); }
        }

        public interface IOnTabSelectedListener
        {
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
            void OnTabReselected(Tab tab);
        }
    }
}
