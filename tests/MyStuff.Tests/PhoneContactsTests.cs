/*
 * Drives the app against a simulated phone to check importing phone contacts into My Stuff and
 * exporting stored contacts back to the phone. The static Phone helpers start the app, add
 * phone-side contacts, press menu items, tap rows and answer dialogs. Device records the toasts,
 * started intents, screen text and permissions that the assertions read. Stored() and
 * DeviceContacts() read the two sides, so each test checks what changes on one side and what stays
 * on the other.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Provider;
using Android.StandIn;
using Android.Support.Design.Widget;
using Android.Widget;
using Xunit;
using static MyStuff.Tests.Phone;

namespace MyStuff.Tests
{
    public class PhoneContactsTests
    {
        /// <summary>
        /// Adds the contacts in reverse name order, so the sorted Ann, Bob, Cy in the import list
        /// comes from the list itself; each tuple pairs an Android data kind number with a phone
        /// number or email.
        /// </summary>
        private static void OpenImport()
        {
            AddPhoneContact("Cy", false);
            AddPhoneContact("Bob", false, (3, "555 2"));
            AddPhoneContact("Ann", false, (2, "555 1"), (1, "ann@example.com"));
            Phone.Menu(Resource.Id.action_import);
        }

        [Fact]
        public void ImportCopiesTheSelectedContacts()
        {
            Start();
            // The second tab is selected before importing, and this test expects Ann to be stored
            // as a favorite although she was added to the phone as not one.
            Find<TabLayout>(Resource.Id.tab_ctrl_contacts).GetTabAt(1).Select();
            OpenImport();
            Assert.Equal(new[] { "Ann", "Bob", "Cy" }, Names(Resource.Id.listViewContacts));
            // With nothing checked, the copy action cannot be selected.
            Assert.False(Device.SelectMenuItem(Resource.Id.action_copy));

            TapRowBox(Resource.Id.listViewContacts, "Ann");
            TapRowBox(Resource.Id.listViewContacts, "Bob");
            // The counter shows checked rows over all rows.
            Assert.Equal("2/3 SELECTED", Find<TextView>(Resource.Id.lblTotalSelected).Text);
            Phone.Menu(Resource.Id.action_copy);

            Assert.Equal("2 contacts copied to My Stuff.", Device.Toasts.Last());
            Assert.Equal(new[] { "Ann", "Bob" }, Names(Resource.Id.listview_contacts));
            var ann = Stored().Single(c => c.Name == "Ann");
            Assert.True(ann.IsFavorite);
            // Kind 2 from the phone arrives as a Mobile number and kind 1 as a Home email.
            Assert.Equal((PhoneDataKind.Mobile, "555 1"), (ann.PhoneNumbers.Single().Type, ann.PhoneNumbers.Single().Number));
            Assert.Equal((EmailDataKind.Home, "ann@example.com"), (ann.EmailAddresses.Single().Type, ann.EmailAddresses.Single().Email));
            // Copying leaves all three phone contacts in place.
            Assert.Equal(3, PhoneContactNames().Count);
        }

        [Fact]
        public void ImportMoveAsksThenDeletesFromThePhone()
        {
            Start();
            OpenImport();
            TapRowBox(Resource.Id.listViewContacts, "Ann");

            Phone.Menu(Resource.Id.action_move);
            Assert.Contains("-- dialog: Confirm Import --", Device.Screen());
            // Answering No stores nothing and keeps Ann selected, so Move can be pressed again.
            Answer("No");
            Assert.Empty(Stored());

            Phone.Menu(Resource.Id.action_move);
            Answer("Yes");
            Assert.Equal("1 contact moved to My Stuff.", Device.Toasts.Last());
            Assert.Equal("Ann", Stored().Single().Name);
            // The phone list keeps the order the contacts were added in, minus the moved one.
            Assert.Equal(new[] { "Cy", "Bob" }, PhoneContactNames());
        }

        [Fact]
        public void ImportSearchesSelectsAllShownAndOpensAPhoneContact()
        {
            Start();
            OpenImport();
            var search = Find<ClearableEditControl>(Resource.Id.search_controls);

            Type(search.FindViewById<EditText>(Resource.Id.editctrl), "b");
            Assert.Equal(new[] { "Bob" }, Names(Resource.Id.listViewContacts));
            // Select all checks only the rows the filter shows, giving one of three.
            Click(Resource.Id.chkSelectAll);
            Assert.Equal("1/3 SELECTED", Find<TextView>(Resource.Id.lblTotalSelected).Text);
            // Tapping the row body, not its box, opens the phone's own contact view by device id.
            TapRow(Resource.Id.listViewContacts, "Bob");
            var bob = DeviceContacts().Single(c => c.Name == "Bob").DeviceContactId;
            Assert.Equal("android.intent.action.VIEW content://com.android.contacts/contacts/" + bob, Device.StartedIntents.Last().ToString());

            // The first Back clears the search and restores all rows; the second leaves import
            // without storing anything.
            Back();
            Assert.Equal(("", 3), (search.Text, Names(Resource.Id.listViewContacts).Count));
            Back();
            Assert.IsType<MainActivity>(Device.TopActivity);
            Assert.Empty(Stored());
        }

        [Fact]
        public void ExportWritesTheSelectedContactsToThePhone()
        {
            Start(Contact("Ann", "555 1", "ann@example.com"), Contact("Bob"), Contact("Cy"));

            Phone.Menu(Resource.Id.action_export);
            TapRow(Resource.Id.listview_contacts, "Ann");
            TapRow(Resource.Id.listview_contacts, "Bob");
            Phone.Menu(Resource.Id.action_ok);
            Assert.Contains("Export 2 contacts?", Device.Screen());
            Answer("Yes");

            Assert.Equal("2 contacts exported.", Device.Toasts.Last());
            var ann = DeviceContacts().First();
            Assert.Equal(new[] { "Ann", "Bob" }, DeviceContacts().Select(c => c.Name));
            Assert.Equal((PhoneDataKind.Mobile, "555 1"), (ann.PhoneNumbers.Single().Type, ann.PhoneNumbers.Single().Number));
            // The email is written to the phone as Work while the number stays Mobile.
            Assert.Equal((EmailDataKind.Work, "ann@example.com"), (ann.EmailAddresses.Single().Type, ann.EmailAddresses.Single().Email));
        }

        [Fact]
        public void ExportAsksForWriteContactsAndStopsWhenRefused()
        {
            Start(Contact("Ann"), Contact("Bob"));
            // With write access removed and the request refused, export must ask and then stop.
            Device.Granted.Remove(Android.Manifest.Permission.WriteContacts);
            Device.UserGrants = false;

            Phone.Menu(Resource.Id.action_export);
            TapRow(Resource.Id.listview_contacts, "Ann");
            Phone.Menu(Resource.Id.action_ok);
            Answer("Yes");

            Assert.Empty(PhoneContactNames());
            // A refused export writes nothing and keeps the selection, so OK can be retried once
            // access is granted.
            Assert.Equal("1/2 SELECTED", Find<TextView>(Resource.Id.lbl_total_selected).Text);

            Device.UserGrants = true;
            Phone.Menu(Resource.Id.action_ok);
            Answer("Yes");
            Assert.Equal(new[] { "Ann" }, PhoneContactNames());
        }

        [Fact]
        public void ReadingThePhoneKeepsEachNumberOnceAndEveryEmail()
        {
            Start();
            // The repeated mobile 555 is dropped, the same number as work (kind 3) is kept, and
            // both identical emails are kept.
            AddPhoneContact("Zed", true, (2, "555"), (2, "555"), (3, "555"), (1, "z@example.com"), (1, "z@example.com"));
            // A nameless contact is listed by its number, which sorts it first; kind 7 reads as
            // Other and kind 0 as a Custom email.
            AddPhoneContact(null, false, (7, "556"));
            AddPhoneContact("Amy", false, (0, "a@example.com"));

            var contacts = DeviceContacts();

            Assert.Equal(new[] { "556", "Amy", "Zed" }, contacts.Select(c => c.Name));
            var zed = contacts[2];
            Assert.True(zed.IsFavorite);
            Assert.Equal(new[] { (PhoneDataKind.Mobile, "555"), (PhoneDataKind.Work, "555") }, zed.PhoneNumbers.Select(p => (p.Type, p.Number)));
            Assert.Equal(2, zed.EmailAddresses.Count);
            Assert.Equal((PhoneDataKind.Other, false), (contacts[0].PhoneNumbers.Single().Type, contacts[0].IsFavorite));
            Assert.Equal(EmailDataKind.Custom, contacts[1].EmailAddresses.Single().Type);
            Assert.Empty(contacts[1].PhoneNumbers);
        }
    }
}
