/*
 * Shows one contact's name, its favorite state and a row for each phone number and email address,
 * and passes button taps to a listener. Update does all the work. On its first call it inflates
 * the layout and wires the three buttons. On every call it stores the contact and listener that
 * the click handlers pass on, and it rebuilds the detail rows with ContactDetailsItemControl.
 */
using System;
using Android.Content;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;

using MyStuff.Utility;

namespace MyStuff
    {
    class ContactDetailsControl : RelativeLayout
        {
        private Contact _contact = null;
        private IContactDetailsControlListener _listener;

        private TextView _lblName = null;
        private Button _btnFavorite = null;
        private Button _btnEdit = null;
        private Button _btnDelete = null;
        private ScrollView _scrollview = null;
        private LinearLayout _layoutItems = null;

        public ContactDetailsControl(Context ctx) : base(ctx) { }
        public ContactDetailsControl(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ContactDetailsControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public void Update(Contact contact, IContactDetailsControlListener listener)
            {
            // _lblName doubles as the inflated flag. The layout is inflated and the handlers
            // attached once, so repeated Updates never stack click handlers.
            if (_lblName == null)
                {
                Inflate(this.Context, Resource.Layout.ContactDetailsControl, this);
                _lblName = FindViewById<TextView>(Resource.Id.lblName);
                _scrollview = FindViewById<ScrollView>(Resource.Id.scrollview);
                _layoutItems = FindViewById<LinearLayout>(Resource.Id.layoutItems);
                _btnFavorite = FindViewById<Button>(Resource.Id.btnFavorite);
                _btnFavorite.Click += _btnFavorite_Click;
                _btnEdit = FindViewById<Button>(Resource.Id.btnEdit);
                _btnEdit.Click += _btnEdit_Click;
                _btnDelete = FindViewById<Button>(Resource.Id.btnDelete);
                _btnDelete.Click += _btnDelete_Click;
                }

            _contact = contact;
            _listener = listener;

            _lblName.Text = _contact.Name;
            // The favorite state only picks the button's drawable. The control never changes it
            // itself, so a toggle shows only after Update runs again.
            _btnFavorite.SetBackgroundResource(_contact.IsFavorite ? Resource.Drawable.favorite : Resource.Drawable.favorite_unselected);

            // Scrolls back to the top so a newly shown contact does not open at the previous one's
            // scroll offset.
            _scrollview.ScrollTo(0, 0);
            // Old rows are dropped and new ones built each time. Phones are listed before emails,
            // each in its collection's order.
            _layoutItems.RemoveAllViews();
            foreach (var phone in _contact.PhoneNumbers)
                {
                // Every row gets the same listener, so taps on a row's phone or email reach the
                // same object as the button taps.
                var item = new ContactDetailsItemControl(this.Context);
                item.Update(phone, listener);
                _layoutItems.AddView(item);
                }
            foreach (var email in _contact.EmailAddresses)
                {
                var item = new ContactDetailsItemControl(this.Context);
                item.Update(email, listener);
                _layoutItems.AddView(item);
                }
            }

        /// <summary>
        /// Each handler reports the contact from the most recent Update to that call's listener.
        /// </summary>
        private void _btnFavorite_Click(object sender, EventArgs e)
            {
            _listener.OnContactFavoriteToggled(_contact);
            }

        private void _btnEdit_Click(object sender, EventArgs e)
            {
            _listener.OnContactRequestEdit(_contact);
            }

        private void _btnDelete_Click(object sender, EventArgs e)
            {
            _listener.OnContactRequestDelete(_contact);
            }
        }
    }
