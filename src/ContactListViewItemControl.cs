/*
 * Renders one row of a contact list, either a section header or a contact with a selection
 * checkbox and a name. Update inflates the layout on first use and then rebinds the row to the
 * given view model, listener and adapter, so a recycled row can be pointed at a new contact each
 * time. Checkbox taps are forwarded to the listener as item clicks.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Animation;

namespace MyStuff
{
    internal class ContactListViewItemControl : RelativeLayout
    {
        #region Views

        private RelativeLayout _layoutRoot;
        private TextView _lblHeader;
        private LinearLayout _layoutContact;
        private CheckBox _chkSelected;
        private TextView _lblName;

        #endregion

        #region Data members

        private AdapterView.IOnItemClickListener _listener;
        private ContactsAdapter _adapter;
        private ContactViewModel _contactVM;

        #endregion

        #region Construction

        public ContactListViewItemControl(Context ctx) : base(ctx) { }

        public ContactListViewItemControl(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ContactListViewItemControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        #endregion

        #region Public methods

        public void Update(AdapterView.IOnItemClickListener listener, ContactsAdapter adapter, ContactViewModel vm)
        {
            // The checkbox field doubles as the inflated-once flag, so later calls skip inflation
            // and the click handler is attached only on the first call.
            if (_chkSelected == null)
            {
                Inflate(Context, Resource.Layout.ContactListViewItemControl, this);

                _layoutRoot = FindViewById<RelativeLayout>(Resource.Id.layoutRoot);
                // Animates size changes of the row's children, such as a header or checkbox
                // switching between Visible and Gone.
                _layoutRoot.LayoutTransition.EnableTransitionType(LayoutTransitionType.Changing);
                _lblHeader = FindViewById<TextView>(Resource.Id.lblHeader);
                _layoutContact = FindViewById<LinearLayout>(Resource.Id.layoutContact);
                _chkSelected = FindViewById<CheckBox>(Resource.Id.chkSelected);
                _chkSelected.Click += _chkSelected_Click;
                _lblName = FindViewById<TextView>(Resource.Id.lblName);
            }

            _listener = listener;
            _adapter = adapter;
            _contactVM = vm;

            // Exactly one of the header and the contact part is shown, and the hidden one is Gone
            // rather than Invisible so it takes no space.
            _lblHeader.Visibility = (_contactVM.IsHeader ? ViewStates.Visible : ViewStates.Gone);
            _layoutContact.Visibility = (!_contactVM.IsHeader ? ViewStates.Visible : ViewStates.Gone);

            if (_contactVM.IsHeader)
                UpdateHeader(_contactVM);
            else
                UpdateContact(_contactVM);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// A tap on the box is passed on as an item click at the contact's adapter position. There
        /// is no parent AdapterView, so the parent is null and the id is AdapterView.InvalidRowId.
        /// </summary>
        private void _chkSelected_Click(object sender, EventArgs e)
        {
            // The position is looked up at tap time from the current view model, so a recycled row
            // reports the contact it shows now.
            int position = _adapter.GetContactPosition(_contactVM);
            _listener.OnItemClick(null, this, position, AdapterView.InvalidRowId);
        }

        #endregion

        #region Private methods

        private void UpdateHeader(ContactViewModel vm)
        {
            _lblHeader.Text = vm.Header;
        }

        private void UpdateContact(ContactViewModel vm)
        {
            // With selection off the checkbox is Gone and cannot be tapped, but its checked state
            // is still set from the model.
            _chkSelected.Visibility = (vm.AllowSelection ? ViewStates.Visible : ViewStates.Gone);
            _chkSelected.Checked = vm.Selected;
            _lblName.Text = vm.Contact.Name;
        }

        #endregion
    }
}
