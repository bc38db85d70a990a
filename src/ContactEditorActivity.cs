/*
 * Edits one contact kept in a static field. A caller passes a contact to SetContact, which stores
 * what Clone returns, and OnCreate builds a name field plus one row-editor control per phone
 * number and per email address, with a blank row added at the end of each list. The editor
 * controls call back through the listener methods: filling the last row grows its list, erasing
 * the row just above the blank row drops the trailing row, and deleting removes any row other than
 * the last. Saving first copies the form into the contact in IsDataValid, then SaveChanges hands
 * it to the service and finishes with Ok once the save succeeds; Back or Home finishes with
 * Canceled.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;


namespace MyStuff
{
    [Activity(Label = "Add Contact", Theme = "@style/AppTheme")]
    class ContactEditorActivity : MyStuffActivity, IContactDetailsItemEditorControlListener
    {
        /// <summary>
        /// Shared by every instance and never reset by this class, so a later InitializeView reuses
        /// whatever contact is still stored here unless SetContact is called first.
        /// </summary>
        static Contact _contact;
        TextInputLayout _layoutName;
        EditText _editName;
        LinearLayout _layoutPhoneNumbers;
        LinearLayout _layoutEmailAddresses;

        /// <summary>
        /// When true, the contact is saved as a favorite, but only if its Id is Guid.Empty at save
        /// time; existing contacts ignore it.
        /// </summary>
        public static bool FavoriteAddedContact { get; set; }

        public static Contact Contact
        {
            get { return _contact; }
        }

        public static void SetContact(Contact contact)
        {
            // Passing null clears the shared contact, so the next InitializeView starts from
            // Contact.Create.
            _contact = contact == null ? null : contact.Clone();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The theme is set before the content view is inflated so the views pick it up.
            SetTheme(Resource.Style.ThemeMaterial);

            base.OnCreate(savedInstanceState);

            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.ContactEditorActivity);

            InitializeTTS();

            InitializeView();
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // This runs each time the menu is prepared, so inflating only into an empty menu
            // avoids adding the items twice.
            if (menu.Size() == 0)
            {
                MenuInflater.Inflate(Resource.Menu.ContactEditorActivityMenu, menu);
            }
            
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;

                case Resource.Id.action_save:
                    // IsDataValid also writes the form's values into _contact, so it must run
                    // before SaveChanges.
                    if (IsDataValid())
                    {
                        SaveChanges();
                    }
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            SetResult(Result.Canceled);
            Finish();
        }

        /// <summary>
        /// Only the last row in its list triggers a new row, so a trailing blank row stays
        /// available. Example: phones [A, blank]; typing B into the blank row gives [A, B, blank].
        /// </summary>
        public void OnDetailsEntered(ContactDetailsItemEditorControl ctrl)
        {
            LinearLayout layout = ctrl.IsPhoneEditor ? _layoutPhoneNumbers : _layoutEmailAddresses;

            //
            // Show a new editor for adding a new phone number or email address.
            //
            if (layout.GetChildAt(layout.ChildCount - 1) == ctrl)
            {
                ContactDetailsItemEditorControl newCtrl = new ContactDetailsItemEditorControl(this);

                if (ctrl.IsPhoneEditor)
                {
                    // New phone rows default to the mobile kind and email rows to the home kind,
                    // both with empty text.
                    PhoneNumber phoneNumber = new PhoneNumber(Android.Provider.PhoneDataKind.Mobile, string.Empty);
                    newCtrl.Update(phoneNumber, this);
                }
                else
                {
                    EmailAddress emailAddress = new EmailAddress(Android.Provider.EmailDataKind.Home, string.Empty);
                    newCtrl.Update(emailAddress, this);
                }

                layout.AddView(newCtrl);
            }
        }

        public void OnDetailsCleared(ContactDetailsItemEditorControl ctrl)
        {
            LinearLayout layout = ctrl.IsPhoneEditor ? _layoutPhoneNumbers : _layoutEmailAddresses;

            //
            // Remove the editing control when the user has erased the phone number or email address.
            //
            if (layout.ChildCount > 1 && layout.GetChildAt(layout.ChildCount - 2) == ctrl)
            {
                HideKeyboard();

                View lastChild = layout.GetChildAt(layout.ChildCount - 1);

                layout.RemoveView(lastChild);
            }
        }

        public void OnDeleted(ContactDetailsItemEditorControl ctrl)
        {
            LinearLayout layout = ctrl.IsPhoneEditor ? _layoutPhoneNumbers : _layoutEmailAddresses;

            // The last row is the blank add row and is left in place; any other row is removed
            // outright.
            if (layout.GetChildAt(layout.ChildCount - 1) != ctrl)
            {
                HideKeyboard();

                layout.RemoveView(ctrl);
            }
        }

        /// <summary>
        /// Live validation that shows an inline error while the name is empty or whitespace; the
        /// error text is assigned only when the error is enabled.
        /// </summary>
        private void _editName_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            string error = string.IsNullOrEmpty(_editName.Text) || string.IsNullOrWhiteSpace(_editName.Text) ? "A contact name is required" : null;

            _layoutName.ErrorEnabled = !string.IsNullOrEmpty(error);

            if (_layoutName.ErrorEnabled)
            {
                _layoutName.Error = error;
            }
        }

        private void InitializeView()
        {
            //
            // Initialize the model.
            //
            if (_contact == null)
            {
                // A contact whose Id is Guid.Empty is treated as new, which picks the "Add
                // Contact" title here and the add path in SaveChanges.
                _contact = Contact.Create();
            }

            //
            // Initialize title.
            //
            Title = _contact.Id == Guid.Empty ? "Add Contact" : _contact.Name;

            //
            // Initialize name controls.
            //
            _layoutName = FindViewById<TextInputLayout>(Resource.Id.layout_name);
            _editName = FindViewById<EditText>(Resource.Id.edit_name);
            // The handler is attached before Text is assigned, so the initial name is checked at
            // once and an empty name shows the error on open.
            _editName.TextChanged += _editName_TextChanged;
            _editName.Text = _contact.Name;

            PhoneNumber newPhone;
            ContactDetailsItemEditorControl editor;

            //
            // Initialize phone number controls.
            //
            _layoutPhoneNumbers = FindViewById<LinearLayout>(Resource.Id.layout_phone_numbers);
            foreach (PhoneNumber phone in _contact.PhoneNumbers)
            {
                ContactDetailsItemEditorControl ctrl = new ContactDetailsItemEditorControl(this);

                ctrl.Update(phone, this);

                _layoutPhoneNumbers.AddView(ctrl);
            }

            //
            // Add a control for adding a new phone number.
            //
            newPhone = new PhoneNumber(Android.Provider.PhoneDataKind.Mobile, null);
            // The blank add row uses null text here, whereas OnDetailsEntered creates blank rows
            // with string.Empty.
            editor = new ContactDetailsItemEditorControl(this);
            editor.Update(newPhone, this);
            _layoutPhoneNumbers.AddView(editor);

            //
            // Initialize email address controls.
            //
            _layoutEmailAddresses = FindViewById<LinearLayout>(Resource.Id.layout_email_addresses);
            foreach (EmailAddress emailAddress in _contact.EmailAddresses)
            {
                ContactDetailsItemEditorControl ctrl = new ContactDetailsItemEditorControl(this);

                ctrl.Update(emailAddress, this);

                _layoutEmailAddresses.AddView(ctrl);
            }

            //
            // Add a control for adding a new email address.
            //
            EmailAddress newEmail = new EmailAddress(Android.Provider.EmailDataKind.Home, null);
            editor = new ContactDetailsItemEditorControl(this);
            editor.Update(newEmail, this);
            _layoutEmailAddresses.AddView(editor);
        }

        /// <summary>
        /// Returns false only for a missing name. Otherwise it rebuilds the phone and email lists
        /// from the rows in display order, skipping rows with empty text such as the trailing blank
        /// row.
        /// </summary>
        private bool IsDataValid()
        {
            HideKeyboard();

            //
            // Validate name.
            //
            string name = _editName.Text;

            // Mirrors the live check in _editName_TextChanged, but blocks the save and shows a
            // toast.
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
            {
                Toast.MakeText(this, "Please enter the contact's name.", ToastLength.Short).Show();
                return false;
            }

            _contact.Name = name;

            //
            // Validate phone numbers.
            //
            List<PhoneNumber> phones = new List<PhoneNumber>();

            for (int i = 0; i < _layoutPhoneNumbers.ChildCount; i++)
            {
                // Every child is cast to the editor control, so these layouts must hold only such
                // controls.
                ContactDetailsItemEditorControl ctrl = (ContactDetailsItemEditorControl)_layoutPhoneNumbers.GetChildAt(i);

                string phoneNumber = ctrl.Text;

                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    phones.Add(new PhoneNumber((Android.Provider.PhoneDataKind)ctrl.ItemType, phoneNumber));
                }
            }

            // The new list is built before the old one is cleared, so _contact keeps its numbers
            // until the loop has read every row.
            _contact.PhoneNumbers.Clear();
            _contact.PhoneNumbers.AddRange(phones);

            //
            // Validate email address.
            //
            List<EmailAddress> emailAddresses = new List<EmailAddress>();

            for (int i = 0; i < _layoutEmailAddresses.ChildCount; i++)
            {
                ContactDetailsItemEditorControl ctrl = (ContactDetailsItemEditorControl)_layoutEmailAddresses.GetChildAt(i);

                string emailAddress = ctrl.Text;

                if (!string.IsNullOrEmpty(emailAddress))
                {
                    emailAddresses.Add(new EmailAddress((Android.Provider.EmailDataKind)ctrl.ItemType, emailAddress));
                }
            }

            _contact.EmailAddresses.Clear();
            _contact.EmailAddresses.AddRange(emailAddresses);

            //
            // Done
            //
            return true;
        }

        private void SaveChanges()
        {
            // Read before the service call, so the completion message and the favorite flag
            // reflect the contact's state when the save started.
            bool adding = _contact.Id == Guid.Empty;

            IMyStuffService svc = new MyStuffService(this, FilesDir.Path);

            svc.SaveContactCompleted += delegate(object s, MyStuffServiceResponse<Contact> result)
            {
                // Undoes the increment made before the call; the handler runs when the service
                // reports completion.
                _busyLevel--;
                HideStatusMessage();
                ShowProgressBar(false);

                if (!result.Success)
                {
                    // On failure the activity stays open with the edits, and no result is set.
                    ReportException(result.Exception);
                    return;
                }

                string message = string.Format("{0} {1}", _contact.Name, adding ? "added" : "updated");

                Toast.MakeText(this, message, ToastLength.Short).Show();

                SetResult(Result.Ok);
                Finish();
            };

            _busyLevel++;

            ShowProgressBar(true);
            ShowStatusMessage(StatusMessageType.Informational, adding ? "Adding..." : "Updating...");

            bool isFavorite = (_contact.Id == Guid.Empty && FavoriteAddedContact);
            svc.SaveContact(_contact, isFavorite);
        }
    }
}
