/*
 * Wraps a text box and a clear button, inflated from a layout, in a FrameLayout and passes the
 * edited text to subscribers. Typing runs through _editCtrl_TextChanged, which shows or hides the
 * button and raises OnTextChanged. The button, or Clear, empties the box, hides the keyboard, then
 * raises OnTextChanged and OnDismissed. The control also listens for the box's editor actions, so
 * the keyboard's action key only closes the keyboard. Each constructor runs Initialize, which
 * fills the fields that every member reads.
 */
using System;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace MyStuff
    {

    public class ClearableEditControl : FrameLayout, TextView.IOnEditorActionListener
        {
        #region fields

        public event EventHandler<string> OnTextChanged;
        public event EventHandler OnDismissed;

        private EditText _editCtrl = null;
        private Button _btnClear = null;

        #endregion //fields

        #region constructor

        public ClearableEditControl(Context context)
            : this(context, null)
            {
            }

        public ClearableEditControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
            {
            Initialize();
            }

        public ClearableEditControl(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
            {
            Initialize();
            }

        #endregion //constructor

        #region public members

        public string Hint
            {
            get { return _editCtrl.Hint; }
            set { _editCtrl.Hint = value; }
            }

        public string Text
            {
            get { return _editCtrl.Text; }
            }

        public void Activate()
            {
            // Focus comes first because the soft keyboard opens for the focused view. Implicit
            // marks the request as not explicitly asked for by the user.
            _editCtrl.RequestFocus();
            var keyboard = this.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            keyboard.ShowSoftInput(_editCtrl, ShowFlags.Implicit);
            }

        public void Clear()
            {
            // Goes through the button's click handler, so a clear from code raises the same events
            // as a tap, including OnDismissed.
            _btnClear.PerformClick();
            }

        /// <summary>
        /// Every editor action is handled the same way, whatever actionId is. Returning true
        /// consumes it, and OnDismissed is not raised here.
        /// </summary>
        bool TextView.IOnEditorActionListener.OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
            {
            this.HideKeyboard();
            return true;
            }
        #endregion //public members

        #region private methods

        private void _editCtrl_TextChanged(object sender, TextChangedEventArgs e)
            {
            // Empty or null text hides the button with Gone, so it takes no space.
            _btnClear.Visibility = string.IsNullOrEmpty(_editCtrl.Text) ? ViewStates.Gone : ViewStates.Visible;
            OnTextChanged?.Invoke(this, _editCtrl.Text);
            }

        private void _btnClear_Click(object sender, EventArgs e)
            {
            // Assigning the text also runs the TextChanged handler, which hides the button.
            _editCtrl.Text = string.Empty;
            this.HideKeyboard();
            OnTextChanged?.Invoke(this, _editCtrl.Text);
            OnDismissed?.Invoke(this, null);
            }

        private void Initialize()
            {
            Inflate(this.Context, Resource.Layout.ClearableEditControl, this);

            _editCtrl = FindViewById<EditText>(Resource.Id.editctrl);
            _editCtrl.TextChanged += _editCtrl_TextChanged;
            _editCtrl.SetOnEditorActionListener(this);

            _btnClear = FindViewById<Button>(Resource.Id.btnClear);
            _btnClear.Click += _btnClear_Click;
            }

        private void HideKeyboard()
            {
            InputMethodManager inputMethodManager = this.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;

            // The cast assumes the control's Context is an Activity. With nothing focused, a new
            // unattached View stands in so a window token can still be read.
            View view = ((Activity)this.Context).CurrentFocus;
            if (view == null)
                {
                view = new View(this.Context);
                }

            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
            }

        #endregion //private methods
        }
    }
