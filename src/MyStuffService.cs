/*
 * Runs the app's contact operations off the UI thread and reports each one through its matching
 * Completed event. Each public method creates a new BackgroundWorker whose DoWork builds a
 * MyStuffServiceResponse with the result, and in all but Pause with any caught exception;
 * RunWorkerCompleted then raises the event with that response. Stored contacts go through a
 * Database held in a static field, so OpenDatabase must have completed before the other database
 * calls. Device contacts are read and written through the activity's ContentResolver:
 * ReadDeviceContacts feeds GetDeviceContacts, and WriteDeviceContact feeds ExportContacts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Android.App;
using System.IO;
using Android.Provider;
using Contacts=Android.Provider.ContactsContract;
using Android.Graphics;
using Android.Database;
using Android.Content;
using Android.OS;
using Android.Graphics.Drawables;

namespace MyStuff
{
    internal class MyStuffService : IMyStuffService
    {
        /// <summary>
        /// Supplies the ContentResolver for every device contacts query, delete and batch insert.
        /// </summary>
        private Activity _activity;
        private string _dataFolder;

        /// <summary>
        /// This field is static, so one open database is shared by every MyStuffService instance.
        /// It stays null until OpenDatabase succeeds, and until then any other database call throws
        /// inside its try and comes back as the response's exception.
        /// </summary>
        private static Database Database;

        public MyStuffService(Activity activity, string dataFolder)
        {
            _activity = activity;
            _dataFolder = dataFolder;
        }

        public event EventHandler<MyStuffServiceResponse<int>> PauseCompleted;
        /// <summary>
        /// Sleeps on a worker thread for mSecToPause milliseconds, then returns userData unchanged
        /// as the result, so a caller with several pauses running can tell which one finished.
        /// </summary>
        public void Pause(int mSecToPause, int userData)    
        {
            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                var response = new MyStuffServiceResponse<int>();
                System.Threading.Thread.Sleep(mSecToPause);
                response.Result = userData;
                e.Result = response;
            };
            // BackgroundWorker raises RunWorkerCompleted through the SynchronizationContext
            // captured by RunWorkerAsync, so when started from the UI thread the Completed
            // handlers run there.
            bg.RunWorkerCompleted += (sender, e) =>
            {
                if (PauseCompleted != null)
                    PauseCompleted(this, (MyStuffServiceResponse<int>)e.Result);
            };
            bg.RunWorkerAsync();
        }

        public event EventHandler<MyStuffServiceResponse<bool>> OpenDatabaseCompleted;
        /// <summary>
        /// Opens the shared database only once: when the static field is already set, filename is
        /// ignored and the call reports true without reopening. A missing file is created first so
        /// that Open finds a file.
        /// </summary>
        public void OpenDatabase(string filename)
        {
            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                var response = new MyStuffServiceResponse<bool>();
                try
                {
                    if (Database == null)
                    {
                        // if the database hasn't been setup yet, create it
                        if (!File.Exists(filename))
                            Database.Create(filename);

                        Database = Database.Open(filename);
                    }                    

                    response.Result = true;
                }
                catch (Exception ex) { response.SetException(ex); }
                // Set after the catch, so the completed handler gets a response whether it holds a
                // result or an exception.
                e.Result = response;
            };
            bg.RunWorkerCompleted += (sender, e) =>
            {
                if (OpenDatabaseCompleted != null)
                    OpenDatabaseCompleted(this, (MyStuffServiceResponse<bool>)e.Result);
            };
            bg.RunWorkerAsync();
        }

        public event EventHandler<MyStuffServiceResponse<List<Contact>>> GetDeviceContactsCompleted;
        public void GetDeviceContacts()
        {
            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                var response = new MyStuffServiceResponse<List<Contact>>();
                try
                {
                    var result = ReadDeviceContacts();
                    // Sorted by Name with the default string comparer. Each contact still has
                    // Guid.Empty as its Id and carries its device id in DeviceContactId.
                    response.Result = result.OrderBy(p => p.Name).ToList();
                }
                catch (Exception ex) { response.SetException(ex); }
                e.Result = response;
            };
            bg.RunWorkerCompleted += (sender, e) =>
            {
                if (GetDeviceContactsCompleted != null)
                    GetDeviceContactsCompleted(this, (MyStuffServiceResponse<List<Contact>>)e.Result);
            };
            bg.RunWorkerAsync();
        }

        public event EventHandler<MyStuffServiceResponse<List<Guid>>> ImportContactsCompleted;
        /// <summary>
        /// Stores the given contacts, as favorites if makeFavorites is set, and reports their new
        /// ids. With move set, it then deletes the matching contacts from the device.
        /// </summary>
        public void ImportContacts(IEnumerable<Contact> contacts, bool move, bool makeFavorites)
        {
            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                var response = new MyStuffServiceResponse<List<Guid>>();
                try
                {
                    var newIds = Database.AddContacts(contacts, makeFavorites).ToList();
                    response.Result = newIds;

                    // Device deletion runs only after the database insert, so if it fails the
                    // contacts stay stored while the response carries the exception.
                    if (move)
                    {
                        // This query is deferred: it re-enumerates contacts for every cursor row
                        // that Contains checks below. Each DeviceContactId is compared with the
                        // row's Id column read as a string.
                        var deviceIds = contacts.Select(p => p.DeviceContactId);

                        var c = _activity.ContentResolver.Query(Contacts.Contacts.ContentUri, null, null, null, null);
                        if (c != null && c.Count > 0)
                        {
                            while (c != null && c.MoveToNext())
                            {
                                var contactId = c.GetString(c.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.Id));
                                // Only rows whose Id belongs to an imported contact are deleted,
                                // by their lookup key; every other device contact is left alone.
                                if (deviceIds.Contains(contactId))
                                {
                                    var lookupKey = c.GetString(c.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.LookupKey));
                                    var uri = Android.Net.Uri.WithAppendedPath(Contacts.Contacts.ContentLookupUri, lookupKey);

                                    _activity.ContentResolver.Delete(uri, null, null);
                                }
                            }
                        }

                        if (c != null)
                            c.Close();
                    }
                }
                catch (Exception ex) { response.SetException(ex); }
                e.Result = response;
            };
            bg.RunWorkerCompleted += (sender, e) =>
            {
                if (ImportContactsCompleted != null)
                    ImportContactsCompleted(this, (MyStuffServiceResponse<List<Guid>>)e.Result);
            };
            bg.RunWorkerAsync();
        }

        public event EventHandler<MyStuffServiceResponse<List<Contact>>> GetContactsCompleted;
        public void GetContacts()
        {
            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                var response = new MyStuffServiceResponse<List<Contact>>();
                try
                {
                    // ToList runs the query on the worker thread, so the handler receives a
                    // finished list and does no database work on the UI thread.
                    response.Result = Database.GetContacts().ToList();
                }
                catch (Exception ex) { response.SetException(ex); }
                e.Result = response;
            };
            bg.RunWorkerCompleted += (sender, e) =>
            {
                if (GetContactsCompleted != null)
                    GetContactsCompleted(this, (MyStuffServiceResponse<List<Contact>>)e.Result);
            };
            bg.RunWorkerAsync();
        }

        public event EventHandler<MyStuffServiceResponse<Contact>> ToggleFavoriteCompleted;
        public void ToggleFavorite(Guid contactId)
        {
            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                var response = new MyStuffServiceResponse<Contact>();
                try
                {
                    response.Result = Database.ToggleFavorite(contactId);
                }
                catch (Exception ex) { response.SetException(ex); }
                e.Result = response;
            };
            bg.RunWorkerCompleted += (sender, e) =>
            {
                if (ToggleFavoriteCompleted != null)
                    ToggleFavoriteCompleted(this, (MyStuffServiceResponse<Contact>)e.Result);
            };
            bg.RunWorkerAsync();
        }

        public event EventHandler<MyStuffServiceResponse<int>> DeleteContactsCompleted;
        public void DeleteContacts(IEnumerable<Guid> ids)
        {
            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                var response = new MyStuffServiceResponse<int>();
                try
                {
                    response.Result = Database.DeleteContacts(ids);
                }
                catch (Exception ex) { response.SetException(ex); }
                e.Result = response;
            };
            bg.RunWorkerCompleted += (sender, e) =>
            {
                if (DeleteContactsCompleted != null)
                    DeleteContactsCompleted(this, (MyStuffServiceResponse<int>)e.Result);
            };
            bg.RunWorkerAsync();
        }

        public event EventHandler<MyStuffServiceResponse<int>> ExportContactsCompleted;
        /// <summary>
        /// Copies stored contacts to the device address book and reports how many were written. All
        /// stored contacts are loaded once, then each requested id is looked up in that list.
        /// Unknown ids are skipped, and a repeated id is written and counted again, so ids {A, B,
        /// unknown} give 2.
        /// </summary>
        public void ExportContacts(IEnumerable<Guid> ids)
        {
            var bg = new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                var response = new MyStuffServiceResponse<int>();
                try
                {
                    var count = 0;

                    var contacts = Database.GetContacts().ToList();

                    foreach (var id in ids)
                    {
                        // SingleOrDefault throws if two stored contacts share an Id, which ends
                        // the export through the catch.
                        var contact = contacts.SingleOrDefault(p => p.Id == id);
                        if (contact != null)
                        {
                            // Each contact is written in its own batch, so a failure part way
                            // leaves the earlier contacts on the device while the response reports
                            // only the exception, with no count.
                            WriteDeviceContact(contact);
                            ++count;
                        }
                    }
                    response.Result = count;
                }
                catch (Exception ex) { response.SetException(ex); }
                e.Result = response;
            };
            bg.RunWorkerCompleted += (sender, e) =>
            {
                if (ExportContactsCompleted != null)
                    ExportContactsCompleted(this, (MyStuffServiceResponse<int>)e.Result);
            };
            bg.RunWorkerAsync();
        }

        public event EventHandler<MyStuffServiceResponse<Contact>> SaveContactCompleted;
        /// <summary>
        /// Guid.Empty marks a contact that is not yet stored: it is added, using addAsFavorite, and
        /// receives a new id. Any other id updates the stored row, and addAsFavorite is then
        /// ignored.
        /// </summary>
        public void SaveContact(Contact contact, bool addAsFavorite)
        {
            var bg=new BackgroundWorker();
            bg.DoWork += (sender, e) =>
            {
                var response=new MyStuffServiceResponse<Contact>();

                try
                {
                    Guid contactId;
                    if (contact.Id==Guid.Empty)
                        contactId=Database.AddContact(contact, addAsFavorite);
                    else
                    {
                        contactId = contact.Id;
                        Database.UpdateContact(contact);
                    }

                    // Reloads the saved contact so the response holds what the database now
                    // stores. Single throws if no stored contact has that id, and the caller
                    // receives that as the exception.
                    response.Result = Database.GetContacts().Single(p => p.Id == contactId);
                }
                catch(Exception ex) { response.SetException(ex); }
                e.Result=response;
            };
            bg.RunWorkerCompleted+=(sender, e) =>
            {
                if (SaveContactCompleted!=null)
                    SaveContactCompleted(this, (MyStuffServiceResponse<Contact>)e.Result);
            };
            bg.RunWorkerAsync();
        }

        /// <summary>
        /// Builds one Contact for each row of the device contacts table, with an extra phone query
        /// only when HasPhoneNumber is nonzero and an email query for every contact. The contacts
        /// it returns have Guid.Empty ids, which SaveContact treats as new, and keep their device
        /// id for the move step in ImportContacts.
        /// </summary>
        private List<Contact> ReadDeviceContacts()
        {
            var result = new List<Contact>();

            var c = _activity.ContentResolver.Query(Android.Provider.ContactsContract.Contacts.ContentUri, null, null, null, null);
            if (c != null && c.Count > 0)
            {
                while (c != null && c.MoveToNext())
                {
                    var contactId = c.GetString(c.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.Id));
                    var name = c.GetString(c.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.DisplayName));

                    var hasPhoneNumbers = c.GetInt(c.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.HasPhoneNumber)) != 0;
                    // Starred is the device favorite flag; nonzero means the contact is a
                    // favorite.
                    var isFavorite=c.GetInt(c.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.Starred))!=0;

                    var phoneNumbers = new List<PhoneNumber>();

                    if (hasPhoneNumbers)
                    {
                        var phone = _activity.ContentResolver.Query(Contacts.CommonDataKinds.Phone.ContentUri, null, 
                            ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId + " = ?", new []{contactId}, null);
                        while (phone.MoveToNext())
                        {
                            var phoneNo = phone.GetString(phone.GetColumnIndex(Contacts.CommonDataKinds.Phone.InterfaceConsts.Data));
                            // The Type integer is cast straight to PhoneDataKind.
                            // WriteDeviceContact casts it back to int, so phone types round-trip
                            // unchanged.
                            var phoneType = (PhoneDataKind)phone.GetInt(phone.GetColumnIndex(Contacts.CommonDataKinds.Phone.InterfaceConsts.Type));

                            // A duplicate is dropped only when both type and number match, so the
                            // same number listed under two types is kept twice.
                            if (!phoneNumbers.Any(p => p.Type == phoneType && p.Number == phoneNo))
                                phoneNumbers.Add(new PhoneNumber(phoneType, phoneNo));
                        }
                        phone.Close();
                    }

                    var emailAddresses = new List<EmailAddress>();

                    var email = _activity.ContentResolver.Query(Contacts.CommonDataKinds.Email.ContentUri, null,
                        Contacts.CommonDataKinds.Email.InterfaceConsts.ContactId + " = ?", new[] { contactId }, null);
                    while (email.MoveToNext())
                    {
                        var e = email.GetString(email.GetColumnIndex(Contacts.CommonDataKinds.Email.InterfaceConsts.Data));
                        var emailType = (EmailDataKind)email.GetInt(email.GetColumnIndex(Contacts.CommonDataKinds.Email.InterfaceConsts.Type));
                        
                        // Every email row is kept, duplicates included.
                        emailAddresses.Add(new EmailAddress(emailType, e)); 
                    }
                    email.Close();

                    result.Add(new Contact(Guid.Empty, contactId, name, phoneNumbers, emailAddresses, isFavorite));

                }
            }

            if (c!=null)
                c.Close();

            return result;
        }

        /// <summary>
        /// Inserts one new device contact as a single ContentProviderOperation batch: a raw contact
        /// first, then data rows for the name, each phone number and each email address.
        /// </summary>
        private void WriteDeviceContact(Contact contact)
        {
            var ops = new List<ContentProviderOperation>();

            // This must stay operation 0, because every later insert uses a back-reference to
            // index 0 to take the raw contact id this insert produces. Null account type and name
            // create the raw contact with no account.
            ops.Add(ContentProviderOperation.NewInsert(Contacts.RawContacts.ContentUri)
                .WithValue(Contacts.RawContactsColumns.InterfaceConsts.AccountType, null)
                .WithValue(Contacts.RawContactsColumns.InterfaceConsts.AccountName, null)
                .Build());

            // add name
            ops.Add(ContentProviderOperation.NewInsert(Contacts.Data.ContentUri)
                .WithValueBackReference(Contacts.DataColumns.InterfaceConsts.RawContactId, 0)
                .WithValue(Contacts.DataColumns.InterfaceConsts.Mimetype, Contacts.CommonDataKinds.StructuredName.ContentItemType)
                .WithValue(Contacts.CommonDataKinds.StructuredName.InterfaceConsts.DisplayName, contact.Name)
                .Build());

            // Type is written as the integer value of PhoneDataKind, the same value that
            // ReadDeviceContacts casts back.
            foreach (var phoneNumber in contact.PhoneNumbers)
            {
                ops.Add(ContentProviderOperation.NewInsert(Contacts.Data.ContentUri)
                    .WithValueBackReference(Contacts.DataColumns.InterfaceConsts.RawContactId, 0)
                    .WithValue(Contacts.DataColumns.InterfaceConsts.Mimetype, Contacts.CommonDataKinds.Phone.ContentItemType)
                    .WithValue(Contacts.CommonDataKinds.Phone.InterfaceConsts.Number, phoneNumber.Number)
                    .WithValue(Contacts.CommonDataKinds.Phone.InterfaceConsts.Type, (int)phoneNumber.Type)
                    .Build());
            }

            // Email addresses go into the Data column, which is where ReadDeviceContacts reads
            // them from.
            foreach (var emailAddress in contact.EmailAddresses)
            {
                ops.Add(ContentProviderOperation.NewInsert(Contacts.Data.ContentUri)
                    .WithValueBackReference(Contacts.DataColumns.InterfaceConsts.RawContactId, 0)
                    .WithValue(Contacts.DataColumns.InterfaceConsts.Mimetype, Contacts.CommonDataKinds.Email.ContentItemType)
                    .WithValue(Contacts.CommonDataKinds.Email.InterfaceConsts.Data, emailAddress.Email)
                    .WithValue(Contacts.CommonDataKinds.Email.InterfaceConsts.Type, (int)emailAddress.Type)
                    .Build());
            }

            // ApplyBatch sends every operation to the contacts provider authority together, and
            // the back-references are resolved within this one batch.
            _activity.ContentResolver.ApplyBatch("com.android.contacts", ops);
        }
    }
}
