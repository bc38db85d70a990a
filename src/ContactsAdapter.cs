/*
 * Feeds contacts to a list view, wrapping each one in a ContactViewModel that carries selection
 * state. _contacts holds every wrapped contact, and _filteredContacts holds the visible subset in
 * display order. ApplyFilter rebuilds that subset and is called by the constructor and by
 * ReplaceContents. Each change ends with NotifyDataSetChanged so the list redraws. Members that
 * use positions read the filtered list, while the selection and id members differ in which list
 * they read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MyStuff
    {
    class ContactsAdapter : BaseAdapter<object>
        {
        private Activity        _activity;
        protected string        _filterText = null;
        protected List<ContactViewModel> _contacts         = new List<ContactViewModel>();
        protected List<ContactViewModel> _filteredContacts = new List<ContactViewModel>();

        public ContactsAdapter(Activity context, IEnumerable<Contact> contacts)
            {
            _activity = context;

            _contacts = new List<ContactViewModel>();
            foreach (var contact in contacts)
                {
                _contacts.Add(new ContactViewModel(contact));
                }

            // Builds the first visible list. With no filter text it ends up sorted by name.
            this.ApplyFilter(null);
            }

        public int TotalCount { get { return _contacts.Count; } }

        public override Java.Lang.Object GetItem(int position) { return null; }
        public override object this[int position] { get { return _filteredContacts.ElementAt(position); } }
        public override int Count { get { return _filteredContacts.Count; } }
        public override long GetItemId(int position) { return position; }

        public override View GetView(int position, View convertView, ViewGroup parent)
            {
            View item = convertView;
            // A recycled view is reused and only refreshed through Update. A new row is created
            // only when there is none to recycle.
            if (item == null) { item = new ContactListViewItemControl(_activity); }

            // The activity is passed as the item click listener. If it does not implement that
            // interface, the as-cast passes null.
            var contact = _filteredContacts.ElementAt(position);
            (item as ContactListViewItemControl).Update(_activity as Android.Widget.AdapterView.IOnItemClickListener, this, contact);

            return item;
            }

        public int GetContactPosition(ContactViewModel contact)
            {
            return _filteredContacts.IndexOf(contact);
            }

        public object GetItemAt(int position)
            {
            // A position at or past the end gives null instead of throwing, but a negative
            // position still throws from ElementAt.
            if (position < _filteredContacts.Count)
                {
                return _filteredContacts.ElementAt(position);
                }

            return null;
            }

        public void ReplaceContents(IEnumerable<Contact> contacts)
            {
            _contacts.Clear();
            foreach (var contact in contacts)
                {
                _contacts.Add(new ContactViewModel(contact));
                }

            // Reapplies the current filter, so the new contents stay filtered the same way. The
            // view models are new objects.
            this.ApplyFilter(_filterText);
            }

        public void ApplyFilter(string filterText)
            {
            // Remove excess spaces
            if (filterText != null)
                {
                // Collapses runs of spaces by halving them. For example "ann    lee" goes to "ann
                // lee" and then to "ann lee".
                while (filterText.Contains("  ")) { filterText = filterText.Replace("  ", " "); }
                }

            // Trimming and upper-casing give Matches a normalized text: "  ann lee " becomes "ANN
            // LEE". Null stays null.
            _filterText = filterText == null ? null : filterText.Trim().ToUpper();

            _filteredContacts.Clear();

            // Get all matching contacts
            Dictionary<Contact.MatchRank, List<ContactViewModel>> matches = new Dictionary<Contact.MatchRank, List<ContactViewModel>>();
            foreach (var contact in _contacts)
                {
                // Matching uses the cleaned _filterText, so extra spaces do not hide a contact.
                var match = contact.Contact.Matches(_filterText);
                if (match != Contact.MatchRank.None)
                    {
                    if (!matches.ContainsKey(match)) { matches.Add(match, new List<ContactViewModel>()); }
                    matches[match].Add(contact);
                    }
                }

            _filteredContacts.Clear();

            // Enum.GetValues returns the ranks in ascending numeric order, so buckets are appended
            // from the lowest rank value up, each in the original contact order. None never gets a
            // bucket.
            foreach (var match in (Contact.MatchRank[])Enum.GetValues(typeof(Contact.MatchRank)))
                {
                if (matches.ContainsKey(match))
                    {
                    _filteredContacts.AddRange(matches[match]);
                    }
                }

            // With no filter text, the rank order is replaced by an alphabetical sort on name.
            if (string.IsNullOrEmpty(_filterText))
                {
                _filteredContacts = _filteredContacts.OrderBy(p => p.Contact.Name).ToList();
                }

            NotifyDataSetChanged();
            }

        public void AllowSelection(bool allow)
            {
            foreach (var contact in _contacts)
                {
                contact.AllowSelection = allow;
                // Turning selection mode on or off also clears every selection, including contacts
                // hidden by the filter.
                contact.Selected = false;
                }

            this.NotifyDataSetChanged();
            }

        public void SelectAll(bool select)
            {
            // Only visible contacts change. Hidden ones keep their selection.
            foreach (var contact in _filteredContacts)
                {
                contact.Selected = select;
                }

            NotifyDataSetChanged();
            }

        public void SelectById(Guid contactId, bool select)
            {
            // Searches all contacts, not only the visible ones. An unknown id changes nothing and
            // triggers no redraw, and SingleOrDefault throws if two contacts share the id.
            var contact = _contacts.SingleOrDefault(p => p.Contact.Id == contactId);
            if (contact != null)
                {
                contact.Selected = select;
                NotifyDataSetChanged();
                }
            }

        public bool AreAllSelected()
            {
            if (_filteredContacts.Any())
                {
                // True only when the visible list is non-empty and every visible contact is both
                // selectable and selected. An empty list gives false.
                if (_filteredContacts.Any(p => !p.AllowSelection) || _filteredContacts.Any(p => !p.Selected))
                    {
                    return false;
                    }

                return true;
                }

            return false;
            }

        public bool AreAnySelected()
            {
            // Reads all contacts, so a selection hidden by the filter still counts.
            return _contacts.Any(p => p.Selected);
            }

        public IEnumerable<ContactViewModel> GetSelectedContacts()
            {
            return _contacts.Where(p => p.Selected).ToList();
            }

        public IEnumerable<Guid> GetContactIds()
            {
            return _contacts.Select(p => p.Contact.Id).ToList();
            }

        public Contact GetContactById(Guid id)
            {
            return _contacts.SingleOrDefault(p => p.Contact.Id == id).Contact;
            }
        }
    }
