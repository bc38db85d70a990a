/*
 * Acts as the app's user on the Device. It installs and launches the app, empties and seeds the
 * stored contacts, and edits the phone's own contacts through the content resolver. It also finds
 * views on the top activity and performs clicks, typing, menu picks, back presses and dialog
 * answers. Each action ends with Device.RunUntilIdle, so queued work has run before a test reads
 * the screen. Stored data is read back through a new MyStuffService on the main thread. All tests
 * share this device state, so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Provider;
using Android.StandIn;
using Android.Views;
using Android.Widget;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyStuff.Tests
{
    /// <summary>Drives the app on the stand-in device as its user does. One device folder per run.</summary>
    internal static class Phone
    {
        static Phone()
        {
            // The static constructor runs once, before Phone is first used, so the whole run
            // shares one new temporary folder.
            Device.Folder = Path.Combine(Path.GetTempPath(), "mystuff-tests-" + Guid.NewGuid().ToString("N"));
        }

        public static string MyStuffFolder => Path.Combine(Device.ExternalStorage, "MyStuff");

        /// <summary>Launches with every permission granted, the given contacts stored and no phone contacts.</summary>
        public static void Start(params Contact[] stored)
        {
            Launch(grant: true);
            var svc = new MyStuffService(Device.TopActivity, Device.FilesDir);
            Device.RunOnMainThread(() =>
            {
                // Clearing is chained: when the load completes, the handler deletes every loaded
                // contact by id.
                svc.GetContactsCompleted += (s, r) => svc.DeleteContacts(r.Result.Select(c => c.Id).ToList());
                svc.GetContacts();
            });
            // The queue is drained before any save so the clear finishes first. Each save is
            // drained too, so contacts are stored in the order given.
            Device.RunUntilIdle();
            foreach (var contact in stored)
            {
                // SaveContact takes the favorite flag from the contact itself.
                Device.RunOnMainThread(() => svc.SaveContact(contact, contact.IsFavorite));
                Device.RunUntilIdle();
            }
            // Every phone contact is then deleted by its lookup key, so import tests start with
            // none.
            var phone = Device.TopActivity.ContentResolver;
            var cursor = phone.Query(ContactsContract.Contacts.ContentUri, null, null, null, null);
            while (cursor.MoveToNext())
            {
                phone.Delete(Android.Net.Uri.WithAppendedPath(ContactsContract.Contacts.ContentLookupUri, cursor.GetString(cursor.GetColumnIndex("lookup"))), null, null);
            }
            // Launching again lets the main screen load the seeded contacts.
            Launch(grant: true);
        }

        public static void Launch(bool grant)
        {
            // Reset on every launch, because a test may have set it to false to refuse the
            // permission dialog.
            Device.UserGrants = true;
            Device.Install(typeof(Contact).Assembly, grant);
            Device.Launch();
            Device.RunUntilIdle();
        }

        /// <summary>
        /// Builds an unsaved contact with an empty id and no device id. It has at most one Mobile
        /// phone and at most one Work email.
        /// </summary>
        public static Contact Contact(string name, string phone = null, string email = null, bool favorite = false) =>
            new Contact(Guid.Empty, null, name,
                phone == null ? new PhoneNumber[0] : new[] { new PhoneNumber(PhoneDataKind.Mobile, phone) },
                email == null ? new EmailAddress[0] : new[] { new EmailAddress(EmailDataKind.Work, email) }, favorite);

        /// <summary>Adds a contact to the phone's own contacts, as its contacts app does.</summary>
        public static void AddPhoneContact(string name, bool starred, params (int type, string value)[] details)
        {
            // The raw contact insert must come first, because each data row takes its
            // raw_contact_id from operation 0.
            var ops = new List<ContentProviderOperation>
            {
                ContentProviderOperation.NewInsert(ContactsContract.RawContacts.ContentUri).WithValue("starred", starred ? 1 : 0).Build(),
            };
            // With a null name no name row is written. The error tests rely on this for a contact
            // without a name.
            if (name != null) { ops.Add(Data("vnd.android.cursor.item/name", name, 0)); }
            foreach (var (type, value) in details)
            {
                // A value containing '@' becomes an email row and any other value a phone row. The
                // given type is stored in data2.
                ops.Add(Data(value.Contains('@') ? "vnd.android.cursor.item/email_v2" : "vnd.android.cursor.item/phone_v2", value, type));
            }
            Device.TopActivity.ContentResolver.ApplyBatch("com.android.contacts", ops);
        }

        private static ContentProviderOperation Data(string mimetype, string value, int type) =>
            ContentProviderOperation.NewInsert(ContactsContract.Data.ContentUri).WithValueBackReference("raw_contact_id", 0)
                .WithValue("mimetype", mimetype).WithValue("data1", value).WithValue("data2", type).Build();

        public static List<string> PhoneContactNames()
        {
            var cursor = Device.TopActivity.ContentResolver.Query(ContactsContract.Contacts.ContentUri, null, null, null, null);
            var names = new List<string>();
            while (cursor.MoveToNext()) { names.Add(cursor.GetString(cursor.GetColumnIndex("display_name"))); }
            return names;
        }

        public static T Find<T>(int id) where T : View => Device.TopActivity.FindViewById<T>(id);

        public static void Click(View view)
        {
            view.PerformClick();
            Device.RunUntilIdle();
        }

        public static void Click(int id) => Click(Find<View>(id));

        public static void Type(EditText edit, string text)
        {
            edit.Text = text;
            Device.RunUntilIdle();
        }

        public static void Menu(int id)
        {
            // SelectMenuItem returns false when the item is not in the current menu, and that
            // fails the test here.
            Assert.True(Device.SelectMenuItem(id), "menu item not shown");
            Device.RunUntilIdle();
        }

        public static void Back()
        {
            Device.PressBack();
            Device.RunUntilIdle();
        }

        /// <summary>Taps the showing dialog's button with that text.</summary>
        public static void Answer(string button)
        {
            Assert.True(Device.LatestDialog.IsShowing);
            // Looks for the button among positive, negative and neutral and skips the missing
            // ones. First throws if no button has that text.
            Click(new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral }.Select(w => Device.LatestDialog.GetButton((int)w)).First(b => b?.Text == button));
        }

        public static ListView List(int id) => Find<ListView>(id);

        public static List<string> Names(int listId)
        {
            var list = List(listId);
            // Only child views are read, so the names come from the rows currently laid out.
            return Enumerable.Range(0, list.ChildCount).Select(i => list.GetChildAt(i).FindViewById<TextView>(Resource.Id.lblName).Text).ToList();
        }

        public static void TapRow(int listId, string name)
        {
            var list = List(listId);
            var i = Names(listId).IndexOf(name);
            // The row's index is passed as both position and id.
            list.PerformItemClick(list.GetChildAt(i), i, i);
            Device.RunUntilIdle();
        }

        public static void TapRowBox(int listId, string name)
        {
            // Clicks the row's checkbox rather than the row itself.
            Click(List(listId).GetChildAt(Names(listId).IndexOf(name)).FindViewById<CheckBox>(Resource.Id.chkSelected));
        }

        /// <summary>
        /// Reads the stored contacts through a new service rather than the running activity.
        /// </summary>
        public static List<Contact> Stored() =>
            Read((svc, done) => { svc.GetContactsCompleted += (s, r) => done(r.Result); svc.GetContacts(); });

        public static List<Contact> DeviceContacts() =>
            Read((svc, done) => { svc.GetDeviceContactsCompleted += (s, r) => done(r.Result); svc.GetDeviceContacts(); });

        private static List<Contact> Read(Action<MyStuffService, Action<List<Contact>>> call)
        {
            var contacts = new List<Contact>();
            var svc = new MyStuffService(Device.TopActivity, Device.FilesDir);
            // contacts.AddRange is the completion callback. Draining the queue before returning
            // makes sure it has filled the list.
            Device.RunOnMainThread(() => call(svc, contacts.AddRange));
            Device.RunUntilIdle();
            return contacts;
        }
    }
}
