/*
 * Lists the device's contacts so they can be picked and imported into the app. InitializeView
 * loads them through the service into a ContactsAdapter. Row taps toggle selection, while the
 * select-all box and the search text act on the adapter. UpdateSelectedCount refreshes the counter
 * and invalidates the menu, so Move and Copy show only when something is selected. Move asks for
 * confirmation and copy does not; both run CopyOrMoveContacts, which calls the service and
 * finishes with Ok once the import succeeds.
 */
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Provider;
using Android.Content;
using Android.Database;
using Android.Net;


namespace MyStuff
{
    [Activity(Label = "Import Contacts", Theme = "@style/AppTheme")]
    class ImportContactsActivity : MyStuffActivity, AdapterView.IOnItemClickListener
    {
        ContactsAdapter _adapter;
        CheckBox _chkSelectAll;
        TextView _lblTotalSelected;
        ClearableEditControl _searchCtrl;
        ListView _listViewContacts;

        /// <summary>
        /// Passed to the service as the favorite flag for the whole import.
        /// </summary>
        public static bool FavoriteImportedContacts { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.ImportContactsActivity);

            InitializeTTS();

            InitializeView();
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            if (menu.Size() == 0)
            {
                MenuInflater.Inflate(Resource.Menu.ImportContactsActivityMenu, menu);

                // Visibility is computed only when the menu is filled; UpdateSelectedCount
                // invalidates the menu so this runs again with the current selection.
                int total = _adapter.GetSelectedContacts().Count();

                //
                // Show the Move and Copy action items only when there is at least one contact selected.
                //
                IMenuItem item = menu.FindItem(Resource.Id.action_move);
                item.SetVisible(total > 0);
                item = menu.FindItem(Resource.Id.action_copy);
                item.SetVisible(total > 0);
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

                case Resource.Id.action_move:
                    ImportSelectedContacts(true);
                    return true;

                case Resource.Id.action_copy:
                    ImportSelectedContacts(false);
                    return true;

                // The search item is consumed without action; filtering is driven by the search
                // control's text instead.
                case Resource.Id.action_search:
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // A first Back clears a non-empty search filter, and only a Back with an empty search
            // cancels and closes.
            if (!string.IsNullOrEmpty(_searchCtrl.Text))
            {
                _searchCtrl.Clear();
            }
            else
            {
                SetResult(Result.Canceled);
                Finish();
            }
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            HideKeyboard();

            ContactViewModel contact = (ContactViewModel)_adapter[position];

            // The code reads an id equal to InvalidRowId as a tap on the row and any other id as a
            // tap on the contact's icon, so the adapter and item control must report ids this way.
            if (id == AdapterView.InvalidRowId)
            {
                //
                // The user tapped on the item. Toggle selection.
                //
                contact.Selected = !contact.Selected;

                ContactListViewItemControl ctrl = (ContactListViewItemControl)view;

                // Only the tapped row is redrawn instead of notifying the whole adapter.
                ctrl.Update(this, _adapter, contact);

                //
                // Update the Select all checkbox.
                //
                _chkSelectAll.Checked = _adapter.AreAllSelected();

                UpdateSelectedCount();
            }
            else
            {
                //
                // The user tapped on the contact's icon. 
                // Show the contact's details.
                //
                var detailsIntent = new Intent(Intent.ActionView);
                // The device contact's id is appended to the contacts content URI so the system
                // viewer opens that entry.
                var uri = Android.Net.Uri.WithAppendedPath(ContactsContract.Contacts.ContentUri, contact.Contact.DeviceContactId);
                detailsIntent.SetData(uri);
                StartActivityForResult(detailsIntent, 0);
            }
        }

        private void _chkSelectAll_Click(object sender, System.EventArgs e)
        {
            // Applies the box's new checked state through the adapter's SelectAll, then refreshes
            // the counter and menu.
            _adapter.SelectAll(_chkSelectAll.Checked);

            UpdateSelectedCount();
        }

        private void _searchCtrl_OnTextChanged(object sender, string text)
        {
            _adapter.ApplyFilter(text);
        }

        private void InitializeView()
        {
            //
            // Initialize the title and top menu controls.
            //
            _chkSelectAll = FindViewById<CheckBox>(Resource.Id.chkSelectAll);
            _chkSelectAll.Click += _chkSelectAll_Click;

            _lblTotalSelected = FindViewById<TextView>(Resource.Id.lblTotalSelected);

            _searchCtrl = FindViewById<ClearableEditControl>(Resource.Id.search_controls);
            _searchCtrl.Hint = "Search";
            _searchCtrl.Visibility = ViewStates.Visible;
            _searchCtrl.OnTextChanged += _searchCtrl_OnTextChanged;

            //
            // Initialize the list view.
            //
            _adapter = new ContactsAdapter(this, new List<Contact>());

            _listViewContacts = FindViewById<ListView>(Resource.Id.listViewContacts);
            _listViewContacts.Adapter = _adapter;
            _listViewContacts.OnItemClickListener = this;

            //
            // Load device contacts.
            //
            IMyStuffService svc = new MyStuffService(this, FilesDir.Path);

            // On success this swaps in the device contacts, enables selection, and resets the
            // select-all box and counter.
            svc.GetDeviceContactsCompleted += delegate(object s, MyStuffServiceResponse<List<Contact>> result) 
            {
                _busyLevel--;
                HideStatusMessage();
                ShowProgressBar(false);

                if (!result.Success)
                {
                    ReportException(result.Exception);
                    return;
                }

                _adapter.ReplaceContents(result.Result);
                _adapter.AllowSelection(true);
                _adapter.NotifyDataSetChanged();

                //
                // No contacts are selected by default.
                //
                _chkSelectAll.Checked = false;

                UpdateSelectedCount();
            };

            // Raised before the read starts and lowered in the completion handler.
            _busyLevel++;

            ShowProgressBar(true);
            ShowStatusMessage(StatusMessageType.Informational, "Reading contacts...");

            svc.GetDeviceContacts();
        }

        private void UpdateSelectedCount()
        {
            int selected = _adapter.GetSelectedContacts().Count();
            int total = _adapter.TotalCount;

            // Example: 3 of 10 selected gives "3/10 SELECTED"; with no selection the label is
            // empty.
            string text = (selected == 0) ? string.Empty : $"{selected}/{total} SELECTED";

            _lblTotalSelected.Text = text;

            InvalidateOptionsMenu();
        }

        private void ImportSelectedContacts(bool move)
        {
            // With nothing loaded, it returns silently without a toast.
            if (_adapter.Count == 0)
            {
                return;
            }

            string error = null;

            // This same sequence is counted here, passed on and counted again in the import
            // completion handler.
            var contacts = _adapter.GetSelectedContacts();

            int total = contacts.Count();

            if (total == 0)
            {
                error = $"Select the contacts you want to {(move ? "move" : "copy")}.";

                Toast.MakeText(this, error, ToastLength.Short).Show();

                return;
            }

            if (move)
            {
                //
                // Show a confirmation dialog when the user wants to move contacts to MyStuff.
                //
                Utility.MessageBox messageBox = new Utility.MessageBox();

                // The move runs only on Yes; any other result leaves everything unchanged.
                messageBox.OnMessageBoxClosed += delegate(object s, Utility.MessageBox.Result result)
                {
                    if (result == Utility.MessageBox.Result.Yes)
                    {
                        CopyOrMoveContacts(contacts, move);
                    }
                };

                error = $"Contacts moved to My Stuff will only be visible in My Stuff. Proceed with move?";

                messageBox.Show(this, error, "Confirm Import", false, Utility.MessageBox.Icon.None, Utility.MessageBox.Buttons.YesNo);
            }
            else
            {
                //
                // No confirmation is required when contacts are copied to My Stuff.
                //
                CopyOrMoveContacts(contacts, move);
            }
        }

        /// <summary>
        /// The move flag drives both the service call and the wording of the result toast.
        /// </summary>
        private void CopyOrMoveContacts(IEnumerable<ContactViewModel> contacts, bool move)
        { 
            IMyStuffService svc = new MyStuffService(this, FilesDir.Path);

            svc.ImportContactsCompleted += delegate(object s, MyStuffServiceResponse<List<System.Guid>> result)
            {
                string msg = null;

                _busyLevel--;
                HideStatusMessage();
                ShowProgressBar(false);

                if (!result.Success)
                {
                    ReportException(result.Exception);
                    return;
                }

                int total = contacts.Count();

                // Example: total 1 with move false gives "1 contact copied to My Stuff."; total 3
                // with move true gives "3 contacts moved to My Stuff."
                msg = string.Format("{0} contact{1} {2} to My Stuff.", total, total == 1 ? string.Empty : "s", move ? "moved" : "copied");

                Toast.MakeText(this, msg, ToastLength.Short).Show();

                //
                // Import complete. Close the activity.
                //
                SetResult(Result.Ok);
                Finish();
            };

            _busyLevel++;

            ShowProgressBar(true);
            ShowStatusMessage(StatusMessageType.Informational, "Importing contacts...");

            // The service receives the underlying Contact objects, the move flag and the static
            // favorite flag.
            svc.ImportContacts(contacts.Select(p => p.Contact), move, FavoriteImportedContacts);
        }
    }
}
