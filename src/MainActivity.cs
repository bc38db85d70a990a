/*
 * Drives the app's main screen: a bottom navigation bar, a tabbed and searchable contacts list, a
 * sliding contact-details panel, and Normal, Delete and Export modes for picking contacts in bulk.
 * Each data operation creates a MyStuffService over the app's files directory, raises the shared
 * _busyLevel counter, shows a progress bar, and then, in the service's completion event, lowers
 * the counter, hides the progress and, on success, refreshes the list or details. The set
 * _idsSelectedContacts holds the bulk selection across list reloads and is cleared when a mode is
 * switched off or a delete or export succeeds. The import and editor screens report back through
 * OnActivityResult, which reloads the list for the current tab.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Support.Design.Widget;
using Java.Lang;
using MyStuff.Utility;

namespace MyStuff
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme")]
    public class MainActivity : MyStuffActivity, BottomNavigationView.IOnNavigationItemSelectedListener, AdapterView.IOnItemClickListener,
        AdapterView.IOnItemLongClickListener, TabLayout.IOnTabSelectedListener, IContactDetailsControlListener
    {
        /// <summary>
        /// In Normal mode a tap opens the contact's details; in Delete and Export mode a tap
        /// toggles the contact's selection, and the OK menu item confirms the action for everything
        /// selected.
        /// </summary>
        enum OperatingMode
        {
            Normal,
            Delete,
            Export
        }

        /// <summary>
        /// Kept apart from the adapter's own row flags so that ReloadContacts can select the same
        /// contacts again after the adapter's contents are replaced. The details panel's delete
        /// also reuses this set by loading it with the single contact's id.
        /// </summary>
        HashSet<Guid> _idsSelectedContacts = new HashSet<Guid>();

        ContactsAdapter _adapter;
        /// <summary>
        /// Starts as Normal, the enum's first (zero) value, and is changed only by ToggleDeleteMode
        /// and ToggleExportMode.
        /// </summary>
        OperatingMode _mode;

        BottomNavigationView _navBar;

        RelativeLayout _layoutContacts;
        TabLayout _tabCtrlContacts;
        ClearableEditControl _searchCtrlContacts;
        LinearLayout _layoutSelectionBar;
        CheckBox _chkSelectAll;
        TextView _lblTotalSelected;
        ListView _listViewContacts;

        LinearLayout _layoutContactDetails;
        FloatingActionButton _fabAdd;
        ContactDetailsControl _contactDetailsCtrl;

        /// <summary>
        /// These stay null until OnPrepareOptionsMenu first runs. UpdateSelectedContactsCount can
        /// run earlier, from the first reload's completion, which is why it checks _miOK for null.
        /// </summary>
        IMenuItem _miOK, _miSearch, _miImport, _miExport, _miDelete, _miSettings;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must be set before InitializeView, because every FindViewById call there
            // looks up views in it.
            SetContentView(Resource.Layout.activity_main);

            InitializeTTS();
            InitializeView();
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // The menu is inflated and the items cached only on the first call. Later calls leave
            // the menu untouched, so the visibility and enabled state set by the mode and details
            // methods are kept. OK starts hidden until something is selected.
            if (menu.Size() == 0)
            {
                MenuInflater.Inflate(Resource.Menu.menu_main, menu);

                _miOK = menu.FindItem(Resource.Id.action_ok);
                _miOK.SetVisible(false);
                _miSearch = menu.FindItem(Resource.Id.action_search);
                _miImport = menu.FindItem(Resource.Id.action_import);
                _miExport = menu.FindItem(Resource.Id.action_export);
                _miDelete = menu.FindItem(Resource.Id.action_delete);
                _miSettings = menu.FindItem(Resource.Id.action_settings);
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int selectedItemId = item.ItemId;
            // Each handled case returns true to consume the item, even when the contacts tab is
            // not current and nothing happens. Unknown items go to the base class.
            switch (selectedItemId)
            {
                case Resource.Id.action_search:
                    {
                        int selectedNavBarItemId = _navBar.SelectedItemId;
                        if (selectedNavBarItemId == Resource.Id.navigation_contacts)
                        {
                            // Hide details
                            HideContactDetails();

                            // If the search box is already showing, tapping search again leaves it
                            // and its text as they are.
                            if (_searchCtrlContacts.Visibility != ViewStates.Visible)
                            {
                                _searchCtrlContacts.Visibility = ViewStates.Visible;
                                _searchCtrlContacts.Activate();
                            }
                        }
                        return true;
                    }

                case Resource.Id.action_import:
                    {
                        int selectedNavBarItemId = _navBar.SelectedItemId;
                        if (selectedNavBarItemId == Resource.Id.navigation_contacts)
                        {
                            // Hide details
                            HideContactDetails();

                            // The Favorites tab is position 1 (see the tags set in
                            // InitializeView). Whether it is current is handed to the import
                            // screen through a static field, and request code 1 is matched by
                            // OnActivityResult.
                            ImportContactsActivity.FavoriteImportedContacts =
                                _tabCtrlContacts.SelectedTabPosition == 1;
                            Intent intent = new Intent(this, typeof(ImportContactsActivity));
                            StartActivityForResult(intent, 1);
                            OverridePendingTransition(Resource.Animation.left_in, Resource.Animation.right_out);
                        }
                        return true;
                    }

                case Resource.Id.action_export:
                    if (_navBar.SelectedItemId == Resource.Id.navigation_contacts)
                    {
                        ToggleExportMode();
                    }
                    return true;

                case Resource.Id.action_delete:
                    if (_navBar.SelectedItemId == Resource.Id.navigation_contacts)
                    {
                        ToggleDeleteMode();
                    }
                    return true;

                case Resource.Id.action_ok:
                    {
                        // OK does something only when at least one contact is selected and a bulk
                        // mode is active. The delete or export runs later, in the dialog's closed
                        // handler, and only if the user answers Yes.
                        int count = _idsSelectedContacts.Count;
                        if (count > 0 && _mode != OperatingMode.Normal)
                        {
                            MessageBox mb = new MessageBox();
                            mb.OnMessageBoxClosed += (s, result) =>
                            {
                                if (result == MessageBox.Result.Yes)
                                {
                                    if (_mode == OperatingMode.Delete)
                                    {
                                        DeleteContacts();
                                    }
                                    else if (_mode == OperatingMode.Export)
                                    {
                                        // Export first makes sure the write-contacts permission is
                                        // held. If it has to be requested, the export continues
                                        // later in OnRequestPermissionsResult.
                                        ExportContactsAfterPermissionToWriteContactsIsGranted();
                                    }
                                }
                            };

                            // For example, three contacts selected in Delete mode give "Delete 3
                            // contacts?" titled "Confirm Delete". With one selected, the contact's
                            // name is looked up through the adapter instead.
                            string contactsText = string.Empty;
                            if (count == 1)
                            {
                                Contact contact = _adapter.GetContactById(_idsSelectedContacts.First());
                                contactsText = contact.Name;
                            }
                            else
                            {
                                contactsText = string.Format("{0} contacts", count);
                            }
                            string action = _mode == OperatingMode.Delete ? "Delete" : "Export";
                            string message = string.Format("{0} {1}?", action, contactsText);
                            mb.Show(this, message, string.Format("Confirm {0}", action), false, MessageBox.Icon.None,
                                MessageBox.Buttons.YesNo);
                        }
                        return true;
                    }

                case Resource.Id.action_settings:
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Both request codes lead to the same reload of the current tab. A cancelled result
            // leaves the list as it is.
            if (resultCode == Result.Ok)
            {
                switch (requestCode)
                {
                    case 1:  // Import Contacts Activity
                        ReloadContacts(_tabCtrlContacts.SelectedTabPosition == 1);
                        break;

                    case 2:  // Edit Contact Activity
                        ReloadContacts(_tabCtrlContacts.SelectedTabPosition == 1);
                        break;
                }
            }
        }

        /// <summary>
        /// From any tab other than contacts, back ends the task and the process at once. On the
        /// contacts tab each press unwinds one layer in this order: Delete mode, Export mode, the
        /// details panel, the search box, and only then exit.
        /// </summary>
        public override void OnBackPressed()
        {
            int selectedNavBarItemId = _navBar.SelectedItemId;
            if (selectedNavBarItemId != Resource.Id.navigation_contacts)
            {
                FinishAndRemoveTask();

                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                return;
            }

            if (_mode == OperatingMode.Delete)
            {
                ToggleDeleteMode();
                return;
            }

            if (_mode == OperatingMode.Export)
            {
                ToggleExportMode();
                return;
            }

            if (IsContactDetailsVisible())
            {
                HideContactDetails();
                return;
            }

            if (_searchCtrlContacts.Visibility == ViewStates.Visible)
            {
                _searchCtrlContacts.Clear();
                _searchCtrlContacts.Visibility = ViewStates.Gone;
                return;
            }

            FinishAndRemoveTask();
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == 1)
            {
                // Request code 1 here is the permission request made by
                // ExportContactsAfterPermissionToWriteContactsIsGranted. The export goes ahead
                // only if both write and read were granted; any denial drops it without a message.
                if (grantResults.Length == 2 && grantResults[0] == Permission.Granted && grantResults[1] == Permission.Granted)
                {
                    ExportContacts();
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        bool BottomNavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem item)
        {
            // Reselecting the current item is accepted with no changes. Returning false while a
            // bulk mode is active keeps the current item, so the user must leave Delete or Export
            // mode before switching tabs.
            if (_navBar.SelectedItemId == item.ItemId)
            {
                return true;
            }

            if (_mode != OperatingMode.Normal)
            {
                return false;
            }

            HideKeyboard();

            // The contacts layout and add button are hidden first; only the contacts case shows
            // them again.
            _layoutContacts.Visibility = ViewStates.Gone;
            _fabAdd.Visibility = ViewStates.Gone;

            switch (item.ItemId)
            {
                case Resource.Id.navigation_contacts:
                    _miSearch.SetVisible(true);
                    _miImport.SetVisible(true);
                    _miExport.SetVisible(true);
                    _layoutContacts.Visibility = ViewStates.Visible;
                    if (_mode == OperatingMode.Normal)
                    {
                        _fabAdd.Visibility = ViewStates.Visible;
                    }
                    break;

                // The notes tab hides search, import and export, while the updates tab below keeps
                // search. The delete and settings items are not touched on any tab.
                case Resource.Id.navigation_notes:
                    // Hide details
                    if (IsContactDetailsVisible())
                    {
                        HideContactDetails();
                    }

                    _miSearch.SetVisible(false);
                    _miImport.SetVisible(false);
                    _miExport.SetVisible(false);

                    break;

                case Resource.Id.navigation_updates:
                    // Hide details
                    if (IsContactDetailsVisible())
                    {
                        HideContactDetails();
                    }

                    _miSearch.SetVisible(true);
                    _miImport.SetVisible(false);
                    _miExport.SetVisible(false);

                    break;
            }

            return true;
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            HideKeyboard();

            int selectedNavBarItemId = _navBar.SelectedItemId;
            if (selectedNavBarItemId == Resource.Id.navigation_contacts)
            {
                ProcessContactClick(position, view);
            }
        }

        private void ProcessContactClick(int position, View view)
        {
            // The position indexes the adapter's current rows, which may be narrowed by the search
            // filter.
            ContactViewModel vm = (ContactViewModel)_adapter[position];
            ContactListViewItemControl listViewItem;

            switch (_mode)
            {
                case OperatingMode.Normal:
                    // Only enable clicking on contact item
                    // if nav bar item is the contacts item
                    if (_navBar.SelectedItemId != Resource.Id.navigation_contacts)
                    {
                        break;
                    }

                    ShowContactDetails(vm.Contact);
                    return;

                case OperatingMode.Delete:
                case OperatingMode.Export:
                    // The view model's flag and the id set are updated together so they agree.
                    // Only the tapped row is redrawn instead of the whole list, and the counter
                    // and OK item are then refreshed.
                    vm.Selected = !vm.Selected;

                    if (vm.Selected)
                    {
                        _idsSelectedContacts.Add(vm.Contact.Id);
                    }
                    else
                    {
                        _idsSelectedContacts.Remove(vm.Contact.Id);
                    }

                    listViewItem = (ContactListViewItemControl)view;
                    listViewItem.Update(this, _adapter, vm);
                    UpdateSelectedContactsCount();
                    break;
            }
        }

        /// <summary>
        /// A long press in Normal mode enters Delete mode with the pressed contact already
        /// selected. In other modes nothing changes, but returning true still consumes the long
        /// press so a normal click is not delivered as well.
        /// </summary>
        public bool OnItemLongClick(AdapterView parent, View view, int position, long id)
        {
            int selectedNavBarItemId = _navBar.SelectedItemId;
            if (selectedNavBarItemId == Resource.Id.navigation_contacts)
            {
                ContactViewModel vm = (ContactViewModel)_adapter[position];
                if (_mode == OperatingMode.Normal)
                {
                    HideKeyboard();

                    ToggleDeleteMode();
                    _adapter.SelectById(vm.Contact.Id, true);
                    _idsSelectedContacts.Add(vm.Contact.Id);
                    UpdateSelectedContactsCount();
                }
            }
            return true;
        }

        public void OnTabSelected(TabLayout.Tab tab)
        {
            int selectedNavBarItemId = _navBar.SelectedItemId;
            if (selectedNavBarItemId == Resource.Id.navigation_contacts)
            {
                // Tags are 0 for All Contacts and 1 for Favorites, as set in InitializeView.
                int favoritesOnly = (int)tab.Tag;
                ReloadContacts(favoritesOnly == 1);
            }
        }

        public void OnTabReselected(TabLayout.Tab tab)
        {
        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {
        }

        public void OnPhoneNumberClicked(PhoneNumber phoneNumber, bool isSms)
        {
            // Hide details
            HideContactDetails();

            // With isSms a view intent on "sms:<number>" opens a messaging app; otherwise a dial
            // intent on "tel:<number>" opens the dialer with the number filled in, without placing
            // the call.
            Intent intent = new Intent(isSms ? Intent.ActionView : Intent.ActionDial);
            intent.SetData(Android.Net.Uri.Parse(string.Format("{0}:{1}", isSms ? "sms" : "tel", phoneNumber.Number)));
            StartActivity(intent);
        }

        public void OnEmailAddressClicked(EmailAddress emailAddress)
        {
            // Hide details
            HideContactDetails();

            // A mailto URI with a send-to intent limits the chooser to apps that handle email.
            Android.Net.Uri email = Android.Net.Uri.FromParts("mailto", emailAddress.Email, null);

            Intent intent = new Intent(Intent.ActionSendto, email);
            Intent chooserIntent = Intent.CreateChooser(intent, "Choose an application to send your email.");
            StartActivity(chooserIntent);
        }

        public void OnContactFavoriteToggled(Contact contact)
        {
            // Toggles are ignored while any service call from this screen is still pending.
            if (_busyLevel != 0)
            {
                return;
            }

            IMyStuffService mss = new MyStuffService(this, FilesDir.Path);
            mss.ToggleFavoriteCompleted += (s, result) =>
            {
                // Hide progress
                _busyLevel--;
                HideStatusMessage();
                ShowProgressBar(false);

                if (!result.Success)
                {
                    ReportException(result.Exception);
                    return;
                }

                // Update contact details and contacts list
                _contactDetailsCtrl.Update(result.Result, this);
                if (_tabCtrlContacts.SelectedTabPosition == 1)
                {
                    ReloadContacts(true);
                }
            };

            // Show progress
            _busyLevel++;
            ShowProgressBar(true);
            mss.ToggleFavorite(contact.Id);
        }

        public void OnContactRequestEdit(Contact contact)
        {
            // Hide details
            HideContactDetails();

            // The contact is handed to the editor through a static setter, and request code 2
            // makes OnActivityResult reload the list when the edit is saved.
            ContactEditorActivity.SetContact(contact);
            Intent intent = new Intent(this, typeof(ContactEditorActivity));
            StartActivityForResult(intent, 2);
            OverridePendingTransition(Resource.Animation.left_in, Resource.Animation.right_out);
        }

        public void OnContactRequestDelete(Contact contact)
        {
            if (_busyLevel != 0)
            {
                return;
            }

            MessageBox mb = new MessageBox();
            mb.OnMessageBoxClosed += (s, result) =>
            {
                if (result == MessageBox.Result.Yes)
                {
                    // Replacing the whole selection with this one id lets DeleteContacts, which
                    // always works on the selection set, delete just this contact.
                    _idsSelectedContacts.Clear();
                    _idsSelectedContacts.Add(contact.Id);
                    DeleteContacts();
                }
            };

            string message = string.Format("Delete {0}?", contact.Name);
            mb.Show(this, message,
                "Confirm Delete", false, MessageBox.Icon.None, MessageBox.Buttons.YesNo);
        }

        void _searchCtrl_OnTextChanged(object sender, string text)
        {
            _adapter.ApplyFilter(text);
        }

        void _chkSelectAll_Click(object sender, EventArgs e)
        {
            // Checking the box adds each contact id reported by the adapter to the selection set,
            // and unchecking removes them. Ids of contacts the adapter does not report stay as
            // they are.
            _adapter.SelectAll(_chkSelectAll.Checked);

            IEnumerable<Guid> contactIds = _adapter.GetContactIds();
            foreach (Guid contactId in contactIds)
            {
                if (_chkSelectAll.Checked)
                {
                    _idsSelectedContacts.Add(contactId);
                }
                else
                {
                    _idsSelectedContacts.Remove(contactId);
                }
            }
            UpdateSelectedContactsCount();
        }

        void _fabAdd_Click(object sender, EventArgs e)
        {
            // A null contact opens the editor for a new contact. The favorite flag follows the
            // current tab, and request code 2 brings a reload on save.
            ContactEditorActivity.FavoriteAddedContact = (_tabCtrlContacts.SelectedTabPosition == 1);
            ContactEditorActivity.SetContact(null);
            Intent intent = new Intent(this, typeof(ContactEditorActivity));
            StartActivityForResult(intent, 2);
            OverridePendingTransition(Resource.Animation.left_in, Resource.Animation.right_out);
        }

        void InitializeView()
        {
            //
            // Nav bar view
            //
            _navBar = FindViewById<BottomNavigationView>(Resource.Id.navigation);
            _navBar.InflateMenu(Resource.Menu.navigation);
            _navBar.SetOnNavigationItemSelectedListener(this);

            //
            // Contacts view
            //
            _layoutContacts = FindViewById<RelativeLayout>(Resource.Id.layout_contacts);
            _tabCtrlContacts = FindViewById<TabLayout>(Resource.Id.tab_ctrl_contacts);

            _searchCtrlContacts = FindViewById<ClearableEditControl>(Resource.Id.search_ctrl_contacts);
            _searchCtrlContacts.Hint = "Search";
            _searchCtrlContacts.OnTextChanged += _searchCtrl_OnTextChanged;

            {
                TabLayout.Tab tab = _tabCtrlContacts.NewTab();
                // Tags must be Java objects, so the tab index is boxed as a Java Integer.
                // OnTabSelected casts it back to tell the two tabs apart.
                tab.SetTag(Integer.ValueOf(0));
                tab.SetText("All Contacts");
                _tabCtrlContacts.AddTab(tab);

                tab = _tabCtrlContacts.NewTab();
                tab.SetTag(Integer.ValueOf(1));
                tab.SetText("Favorites");
                _tabCtrlContacts.AddTab(tab);

                _tabCtrlContacts.SetSelectedTabIndicatorColor((int)Color.Maroon);
                _tabCtrlContacts.SetTabTextColors((int)Color.ParseColor("#808080"), (int)Color.Maroon);
                _tabCtrlContacts.AddOnTabSelectedListener(this);
            }

            // The adapter starts empty; ReloadContacts fills it when the service call completes.
            _adapter = new ContactsAdapter(this, new List<Contact>());
            _listViewContacts = FindViewById<ListView>(Resource.Id.listview_contacts);
            _listViewContacts.Adapter = _adapter;
            _listViewContacts.OnItemClickListener = this;
            _listViewContacts.OnItemLongClickListener = this;
            // This reload starts before the select-all box and the counter label are looked up, so
            // ReloadContacts has to cope with both being null.
            ReloadContacts(false);

            _layoutContactDetails = FindViewById<LinearLayout>(Resource.Id.layout_details);

            _layoutSelectionBar = FindViewById<LinearLayout>(Resource.Id.layout_selection);
            _chkSelectAll = FindViewById<CheckBox>(Resource.Id.chk_select_all);
            _chkSelectAll.Click += _chkSelectAll_Click;
            _lblTotalSelected = FindViewById<TextView>(Resource.Id.lbl_total_selected);

            _contactDetailsCtrl = FindViewById<ContactDetailsControl>(Resource.Id.contact_details_ctrl);

            _fabAdd = FindViewById<FloatingActionButton>(Resource.Id.fab_add);
            _fabAdd.Click += _fabAdd_Click;
        }

        private void ReloadContacts(bool favoritesOnly)
        {
            // Skipped on the first reload from InitializeView, when neither view has been found
            // yet.
            if (_chkSelectAll != null && _lblTotalSelected != null)
            {
                _chkSelectAll.Checked = false;
                _lblTotalSelected.Text = string.Empty;
            }

            IMyStuffService mss = new MyStuffService(this, FilesDir.Path);
            mss.GetContactsCompleted += (s, result) =>
            {
                // Hide progress
                _busyLevel--;
                HideStatusMessage();
                ShowProgressBar(false);

                if (!result.Success)
                {
                    ReportException(result.Exception);
                    return;
                }

                // The service returns every contact; the Favorites tab is filtered here, keeping
                // only contacts whose IsFavorite is true.
                IEnumerable<Contact> contacts = !favoritesOnly ? result.Result :
                    result.Result.Where(p => p.IsFavorite);
                _adapter.ReplaceContents(contacts);
                // The adapter's rows are rebuilt, so selection is allowed again for the current
                // mode and each saved id is marked selected again before the list is redrawn.
                _adapter.AllowSelection(_mode == OperatingMode.Delete || _mode == OperatingMode.Export);

                foreach (Guid contactId in _idsSelectedContacts)
                {
                    _adapter.SelectById(contactId, true);
                }

                _adapter.NotifyDataSetChanged();
                UpdateSelectedContactsCount();
            };

            // Show progress
            _busyLevel++;
            ShowProgressBar(true);
            mss.GetContacts();
        }

        private void ShowContactDetails(Contact contact)
        {
            // While details are open the nav bar and add button are hidden, and every menu item
            // except search and OK is disabled.
            _navBar.Visibility = ViewStates.Gone;
            _layoutContactDetails.Visibility = ViewStates.Visible;
            _fabAdd.Visibility = ViewStates.Gone;

            _contactDetailsCtrl.Update(contact, this);

            _miImport.SetEnabled(false);
            _miExport.SetEnabled(false);
            _miDelete.SetEnabled(false);
            _miSettings.SetEnabled(false);

            // The panel slides up from one panel height below to its place in 150 ms. FillAfter
            // keeps it at the final position once the animation ends.
            TranslateAnimation animate = new TranslateAnimation(0, 0, _contactDetailsCtrl.Height, 0);
            animate.Duration = 150;
            animate.FillAfter = true;
            _contactDetailsCtrl.StartAnimation(animate);
        }

        private void HideContactDetails()
        {
            // The slide down takes 125 ms. The visibility changes wait for AnimationEnd so the
            // panel stays drawn while it moves, whereas the menu items are enabled again at once.
            TranslateAnimation animate = new TranslateAnimation(0, 0, 0, _contactDetailsCtrl.Height);
            animate.Duration = 125;
            animate.FillAfter = true;
            animate.AnimationEnd += (s, e) =>
            {
                _navBar.Visibility = ViewStates.Visible;
                _layoutContactDetails.Visibility = ViewStates.Gone;
                _fabAdd.Visibility = ViewStates.Visible;
            };

            _miImport.SetEnabled(true);
            _miExport.SetEnabled(true);
            _miDelete.SetEnabled(true);
            _miSettings.SetEnabled(true);

            _contactDetailsCtrl.StartAnimation(animate);
        }

        private bool IsContactDetailsVisible()
        {
            // Reads the layout's visibility, which changes only when the hide animation ends, so
            // this stays true while the panel is sliding away.
            return _layoutContactDetails.Visibility == ViewStates.Visible;
        }

        private void DeleteContacts()
        {
            IMyStuffService mss = new MyStuffService(this, FilesDir.Path);
            mss.DeleteContactsCompleted += (s, result) =>
            {
                // Hide progress
                _busyLevel--;
                HideStatusMessage();
                ShowProgressBar(false);

                if (!result.Success)
                {
                    ReportException(result.Exception);
                    return;
                }

                // For example, a count of 1 gives "1 contact deleted." and a count of 3 gives "3
                // contacts deleted."
                int count = result.Result;
                string message = string.Format("{0} contact{1} deleted.",
                    count, count == 1 ? string.Empty : "s");
                Toast.MakeText(this, message, ToastLength.Short).Show();

                // Delete mode is left before the reload, so the reloaded rows are built with
                // selection turned off.
                if (_mode == OperatingMode.Delete)
                {
                    ToggleDeleteMode();
                }

                // Clear previously selected contacts
                _idsSelectedContacts.Clear();

                HideContactDetails();
                ReloadContacts(_tabCtrlContacts.SelectedTabPosition == 1);
            };

            // Show progress
            _busyLevel++;
            // The status text appears only for more than one contact; a single delete shows only
            // the progress bar.
            if (_idsSelectedContacts.Count > 1)
            {
                ShowStatusMessage(StatusMessageType.Informational, "Deleting contacts...");
            }
            ShowProgressBar(true);
            // The selection set itself is passed in, and the completion handler clears it after a
            // successful delete.
            mss.DeleteContacts(_idsSelectedContacts);
        }

        private void ToggleDeleteMode()
        {
            // This switches only between Normal and Delete; in Export mode it returns without
            // changes, so the two bulk modes never overlap.
            switch (_mode)
            {
                case OperatingMode.Normal:
                    _mode = OperatingMode.Delete;
                    break;

                case OperatingMode.Delete:
                    _idsSelectedContacts.Clear();
                    _mode = OperatingMode.Normal;
                    break;

                default:
                    return;
            }

            SupportActionBar.Title = _mode == OperatingMode.Delete ? "Delete" : "My Stuff";

            _adapter.AllowSelection(_mode == OperatingMode.Delete);
            // Setting the adapter again makes the list rebuild its rows so they show or hide their
            // selection state for the new mode.
            _listViewContacts.Adapter = _adapter;
            _listViewContacts.OnItemClickListener = this;
            _layoutSelectionBar.Visibility = _mode == OperatingMode.Delete ? ViewStates.Visible : ViewStates.Gone;
            UpdateSelectedContactsCount();

            bool deleteMode = _mode == OperatingMode.Delete;
            _fabAdd.Visibility = deleteMode ? ViewStates.Gone : ViewStates.Visible;

            // OK is hidden here even if the count update above showed it. Callers that select
            // something afterwards refresh it again, as OnItemLongClick does.
            _miOK.SetVisible(false);
            _miDelete.SetVisible(!deleteMode);
            _miImport.SetVisible(!deleteMode);
            _miExport.SetVisible(!deleteMode);
            _miSettings.SetVisible(!deleteMode);
        }

        private void ExportContactsAfterPermissionToWriteContactsIsGranted()
        {
            // Only the write permission is checked, but both write and read are requested together
            // under request code 1, which OnRequestPermissionsResult handles.
            string permissionToWriteContacts = Manifest.Permission.WriteContacts;
            if (CheckSelfPermission(permissionToWriteContacts) == Permission.Granted)
            {
                ExportContacts();
            }
            else
            {
                RequestPermissions(new string[] { Manifest.Permission.WriteContacts, Manifest.Permission.ReadContacts }, 1);
            }
        }

        private void ExportContacts()
        {
            IMyStuffService mss = new MyStuffService(this, FilesDir.Path);
            mss.ExportContactsCompleted += (s, result) =>
            {
                // Hide progress
                _busyLevel--;
                HideStatusMessage();
                ShowProgressBar(false);

                if (!result.Success)
                {
                    ReportException(result.Exception);
                    return;
                }

                // For example, a count of 2 gives "2 contacts exported."
                int count = result.Result;
                string message = string.Format("{0} contact{1} exported.",
                    count, count == 1 ? string.Empty : "s");
                Toast.MakeText(this, message, ToastLength.Short).Show();

                if (_mode == OperatingMode.Export)
                {
                    ToggleExportMode();
                }

                // Clear previously selected contacts
                _idsSelectedContacts.Clear();

                HideContactDetails();
                ReloadContacts(_tabCtrlContacts.SelectedTabPosition == 1);
            };

            // Show progress
            _busyLevel++;
            // As with delete, the status text appears only when more than one contact is being
            // exported.
            if (_idsSelectedContacts.Count > 1)
            {
                ShowStatusMessage(StatusMessageType.Informational, "Exporting contacts...");
            }
            ShowProgressBar(true);
            mss.ExportContacts(_idsSelectedContacts);
        }

        private void ToggleExportMode()
        {
            // This switches only between Normal and Export; in Delete mode it returns without
            // changes, matching ToggleDeleteMode.
            switch (_mode)
            {
                case OperatingMode.Normal:
                    _mode = OperatingMode.Export;
                    break;

                case OperatingMode.Export:
                    _idsSelectedContacts.Clear();
                    _mode = OperatingMode.Normal;
                    break;

                default:
                    return;
            }

            SupportActionBar.Title = _mode == OperatingMode.Export ? "Export" : "My Stuff";

            _adapter.AllowSelection(_mode == OperatingMode.Export);
            _listViewContacts.Adapter = _adapter;
            _listViewContacts.OnItemClickListener = this;
            _layoutSelectionBar.Visibility = _mode == OperatingMode.Export ? ViewStates.Visible : ViewStates.Gone;
            UpdateSelectedContactsCount();

            bool exportMode = _mode == OperatingMode.Export;
            _fabAdd.Visibility = exportMode ? ViewStates.Gone : ViewStates.Visible;

            _miOK.SetVisible(false);
            _miDelete.SetVisible(!exportMode);
            _miImport.SetVisible(!exportMode);
            _miExport.SetVisible(!exportMode);
            _miSettings.SetVisible(!exportMode);
        }

        private void UpdateSelectedContactsCount()
        {
            // For example, 2 selected out of 10 gives "2/10 SELECTED"; with none selected the
            // label is empty.
            int count = _adapter.GetSelectedContacts().Count();
            int total = _adapter.TotalCount;
            string totalSelected = count == 0 ? string.Empty : string.Format("{0}/{1} SELECTED", count, total);
            _lblTotalSelected.Text = totalSelected;

            // Setting Checked in code does not raise the Click event, so this sync does not run
            // _chkSelectAll_Click again.
            _chkSelectAll.Checked = _adapter.AreAllSelected();

            // The OK actions are enabled only if one
            // or more contacts are selected
            if (_miOK != null)
            {
                // The OK item is shown only while at least one contact is selected.
                _miOK.SetVisible(count > 0);
            }
        }
    }
}
