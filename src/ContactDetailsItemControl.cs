/*
 * Renders one phone number or email address as a tappable row and reports taps to the listener it
 * is given. Each Update overload stores its entry and the listener, inflates the layout on first
 * use through InitializeView, then fills the text, the type label and the icon. A row tap reports
 * either the phone with the SMS flag false or the email. A tap on the SMS icon, which only phone
 * rows show, reports the phone with the flag true.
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
    class ContactDetailsItemControl : RelativeLayout
        {
        private RelativeLayout _layoutRoot = null;
        private ImageView _imgPhone = null;
        private ImageView _imgSMS = null;
        private TextView _lblPhoneEmail = null;
        private TextView _lblPhoneEmailType = null;

        private IContactDetailsControlListener _listener = null;
        private PhoneNumber _phoneNumber = null;
        private EmailAddress _emailAddress = null;

        public ContactDetailsItemControl(Context ctx) : base(ctx) { }
        public ContactDetailsItemControl(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ContactDetailsItemControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public void Update(PhoneNumber phoneNumber, IContactDetailsControlListener listener)
            {
            _phoneNumber = phoneNumber;
            _listener = listener;

            this.InitializeView();
            _lblPhoneEmail.Text = phoneNumber.Number;
            // GetTypeLabel turns the numeric phone type into a localized label such as Mobile. For
            // the custom type it returns the label argument, which is empty here.
            _lblPhoneEmailType.Text = ContactsContract.CommonDataKinds.Phone.GetTypeLabel(this.Resources, phoneNumber.Type, string.Empty);
            _imgPhone.SetImageResource(Resource.Drawable.phone);
            _imgSMS.Visibility = ViewStates.Visible;
            }

        public void Update(EmailAddress emailAddress, IContactDetailsControlListener listener)
            {
            _emailAddress = emailAddress;
            _listener = listener;

            this.InitializeView();
            _lblPhoneEmail.Text = emailAddress.Email;
            _lblPhoneEmailType.Text = ContactsContract.CommonDataKinds.Email.GetTypeLabel(this.Resources, emailAddress.Type, string.Empty);
            _imgPhone.SetImageResource(Resource.Drawable.email);
            // Gone removes the SMS icon from email rows, so _imgSMS_Click can only fire on phone
            // rows.
            _imgSMS.Visibility = ViewStates.Gone;
            }

        private void _layoutRoot_Click(object sender, EventArgs e)
            {
            if (_listener != null)
                {
                // Routing depends on _phoneNumber alone. An item that has ever had a phone Update
                // reports phone clicks, because the email overload never clears that field.
                if (_phoneNumber == null) { _listener.OnEmailAddressClicked(_emailAddress); }
                else { _listener.OnPhoneNumberClicked(_phoneNumber, false); }
                }
            }

        private void _imgSMS_Click(object sender, EventArgs e)
            {
            if (_listener != null)
                {
                _listener.OnPhoneNumberClicked(_phoneNumber, true);
                }
            }

        private void InitializeView()
            {
            // _layoutRoot serves as the inflated flag, so the click handlers are attached once
            // even when Update runs again.
            if (_layoutRoot == null)
                {
                Inflate(this.Context, Resource.Layout.ContactDetailsItemControl, this);
                _layoutRoot = FindViewById<RelativeLayout>(Resource.Id.layoutRoot);
                _layoutRoot.Click += _layoutRoot_Click;
                _imgPhone = FindViewById<ImageView>(Resource.Id.imgPhone);
                _imgSMS = FindViewById<ImageView>(Resource.Id.imgSMS);
                _imgSMS.Click += _imgSMS_Click;
                _lblPhoneEmail = FindViewById<TextView>(Resource.Id.lblPhoneEmail);
                _lblPhoneEmailType = FindViewById<TextView>(Resource.Id.lblPhoneEmailType);
                }
            }
        }
    }
