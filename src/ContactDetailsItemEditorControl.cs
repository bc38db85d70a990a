/*
 * Edits one phone number or email address of a contact as a single row: an icon, a text field with
 * a floating hint or a plain label, a type spinner and a delete button. A caller picks the mode by
 * calling one of the two Update overloads. Each overload lazily inflates the layout through
 * InitializeView, fills the field and builds the spinner's choices from the platform's type
 * labels. Typing is reported through EditTextWatcher, which tells the listener when the field goes
 * from empty to filled or back, and the delete button reports OnDeleted. The caller reads the
 * result back through Text and ItemType.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Telephony;
using MyStuff.Utility;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.Design.Widget;

namespace MyStuff
{
    internal class ContactDetailsItemEditorControl : RelativeLayout
    {
        #region Views

        private RelativeLayout _layoutRoot;
        private ImageView _imgItemImage;
        private TextInputLayout _layoutItemText;
        private EditText _editItemText;
        private TextView _lblItem;
        private Spinner _spinnerItemType;
        private Button _btnDelete;

        #endregion

        #region Data members

        /// <summary>
        /// Set by each Update and passed to the text watcher created there, so delete and
        /// text-change events reach the same listener.
        /// </summary>
        private IContactDetailsItemEditorControlListener _listener;
        /// <summary>
        /// Rebuilt on every Update; ItemType maps the spinner's selected position back through it
        /// to the numeric type.
        /// </summary>
        private ArrayAdapter<IdName> _adapter;
        /// <summary>
        /// Update sets one of _phoneNumber and _emailAddress, and a null _phoneNumber is what the
        /// focus handler and IsPhoneEditor take to mean email mode.
        /// </summary>
        private PhoneNumber _phoneNumber;
        private EmailAddress _emailAddress;

        #endregion

        #region Construction

        public ContactDetailsItemEditorControl(Context ctx) : base(ctx) { }

        public ContactDetailsItemEditorControl(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ContactDetailsItemEditorControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        #endregion


        #region Public properties

        public bool IsPhoneEditor => _phoneNumber != null;

        /// <summary>
        /// Null text is read as empty and surrounding whitespace is trimmed, so "  x  " reads back
        /// as "x".
        /// </summary>
        public string Text => (_editItemText.Text == null ? string.Empty : _editItemText.Text.Trim());

        public int ItemType
        {
            get
            {
                // The position indexes the list built in Update, so the returned Id is the enum
                // value cast to int; an entry built from a kind whose value is 2 returns 2.
                IdName idName = _adapter.GetItem(_spinnerItemType.SelectedItemPosition);
                return idName.Id;
            }
        }

        #endregion

        #region Public methods

        public void Update(PhoneNumber phoneNumber, IContactDetailsItemEditorControlListener listener)
        {
            _phoneNumber = phoneNumber;
            _listener = listener;

            // Inflation must come first, because every view field used below is null until
            // InitializeView has run.
            InitializeView();

            // Display the image
            _imgItemImage.SetBackgroundResource(Resource.Drawable.phone);

            _layoutItemText.HintAnimationEnabled = false;

            _lblItem.Text = "Phone";

            _editItemText.Hint = "Phone";
            // The number is set before the watchers are attached, so loading it does not fire
            // OnDetailsEntered.
            _editItemText.Text = phoneNumber.Number;
            _editItemText.InputType = InputTypes.ClassPhone;
            // The listener watcher reports emptiness changes, and the platform formatting watcher
            // then rewrites the typed digits into the locale's phone layout.
            _editItemText.AddTextChangedListener(new EditTextWatcher(_editItemText, this, _listener));
            _editItemText.AddTextChangedListener(new PhoneNumberFormattingTextWatcher());
            // Runs the focus rule once as if focus were lost, so the hint and label start out
            // matching whether the loaded number is empty.
            _editItemText_FocusChange(_editItemText, new View.FocusChangeEventArgs(false));

            List<IdName> items = new List<IdName>();
            foreach (PhoneDataKind kind in Enum.GetValues(typeof(PhoneDataKind)))
            {
                // GetTypeLabel turns each kind into the platform's localised name, with the empty
                // string passed as the label for a custom kind.
                string label = ContactsContract.CommonDataKinds.Phone.GetTypeLabel(Context.Resources, kind, string.Empty);
                items.Add(new IdName((int)kind, label));
            }

            _adapter = new ArrayAdapter<IdName>(Context, Android.Resource.Layout.SimpleListItem1, items);
            _adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _spinnerItemType.Adapter = _adapter;
            // Preselects the stored type; if no entry's Id matches, the spinner keeps its default
            // position.
            IdName curItem = items.SingleOrDefault(p => p.Id == (int)phoneNumber.Type);
            if (curItem != null)
                _spinnerItemType.SetSelection(items.IndexOf(curItem));
        }

        public void Update(EmailAddress emailAddress, IContactDetailsItemEditorControlListener listener)
        {
            _emailAddress = emailAddress;
            _listener = listener;

            InitializeView();

            // Display the image
            _imgItemImage.SetBackgroundResource(Resource.Drawable.email);

            _layoutItemText.HintAnimationEnabled = false;

            _lblItem.Text = "Email";

            _editItemText.Hint = "Email";
            // As in the phone overload, the text is set before the watcher is attached, so loading
            // does not count as entering details; no formatting watcher is added here.
            _editItemText.Text = emailAddress.Email;
            _editItemText.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
            _editItemText.AddTextChangedListener(new EditTextWatcher(_editItemText, this, _listener));
            _editItemText_FocusChange(_editItemText, new View.FocusChangeEventArgs(false));

            List<IdName> items = new List<IdName>();
            foreach (EmailDataKind kind in Enum.GetValues(typeof(EmailDataKind)))
            {
                string label = ContactsContract.CommonDataKinds.Email.GetTypeLabel(Context.Resources, kind, string.Empty);
                items.Add(new IdName((int)kind, label));
            }

            _adapter = new ArrayAdapter<IdName>(Context, Android.Resource.Layout.SimpleListItem1, items);
            _adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _spinnerItemType.Adapter = _adapter;
            IdName curItem = items.SingleOrDefault(p => p.Id == (int)emailAddress.Type);
            if (curItem != null)
                _spinnerItemType.SetSelection(items.IndexOf(curItem));
        }

        #endregion

        #region Event handlers

        private void _editItemText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Hint rule: the floating hint shows while the field is focused or holds text, and is
            // removed otherwise.
            bool hasText = !string.IsNullOrEmpty(((EditText)sender).Text);

            if (e.HasFocus)
                _layoutItemText.Hint = (_phoneNumber == null ? "Email" : "Phone");
            else if (hasText)
                _layoutItemText.Hint = (_phoneNumber == null ? "Email" : "Phone");
            else
                _layoutItemText.Hint = null;
            
            // Label and hint never show together: the separate label appears only when the hint is
            // null, that is, when the field is unfocused and empty.
            _lblItem.Visibility = (_layoutItemText.Hint == null ? ViewStates.Visible : ViewStates.Invisible);
        }

        private void _btnDelete_Click(object sender, EventArgs e)
        {
            _listener.OnDeleted(this);
        }

        #endregion

        #region Private methods

        private void InitializeView()
        {
            // Guarded by _layoutRoot so that repeated Update calls reuse the inflated views and
            // subscribe the focus and click handlers only once.
            if (_layoutRoot == null)
            {
                // Inflate attaches the layout as children of this control, so the FindViewById
                // calls below search inside it.
                Inflate(Context, Resource.Layout.ContactDetailsItemEditorControl, this);

                _layoutRoot = FindViewById<RelativeLayout>(Resource.Id.layoutRoot);
                _imgItemImage = FindViewById<ImageView>(Resource.Id.imgItemImage);
                _layoutItemText = FindViewById<TextInputLayout>(Resource.Id.layoutItemText);
                _editItemText = FindViewById<EditText>(Resource.Id.editItemText);
                _editItemText.FocusChange += _editItemText_FocusChange;
                _lblItem = FindViewById<TextView>(Resource.Id.lblItem);
                _spinnerItemType = FindViewById<Spinner>(Resource.Id.spinnerItemType);
                _btnDelete = FindViewById<Button>(Resource.Id.btnDelete);
                _btnDelete.Click += _btnDelete_Click;
            }
        }

        #endregion
    }
}
