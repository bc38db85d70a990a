/*
 * Drives the main contact screen and the contact editor as a user would, through the Phone
 * helpers. Each test starts from a known set of stored contacts. It then clicks, types, picks menu
 * items and answers dialogs. Finally it checks list rows, details rows, toasts, started intents
 * and the menu line against what Stored reads back from the database. The same list view shows
 * either All or Favorites and can be narrowed by search or put into selection mode. Several tests
 * therefore check the list again after leaving a mode.
 */
using System.Linq;
using Android.Content;
using Android.Provider;
using Android.StandIn;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Xunit;
using static MyStuff.Tests.Phone;

namespace MyStuff.Tests
{
    public class MainScreenTests
    {
        /// <summary>
        /// The second line of the device's screen text holds the menu items in order.
        /// </summary>
        private static string Menu() => Device.Screen().Split('\n')[1];

        /// <summary>
        /// Details rows by position. With one phone and one email, the phone row is index 0 and the
        /// email row is index 1.
        /// </summary>
        private static View DetailsRow(int index) =>
            Find<LinearLayout>(Resource.Id.layoutItems).GetChildAt(index);

        [Fact]
        public void SearchFiltersTheListAndBackClearsIt()
        {
            Start(Contact("Ann Lee"), Contact("Bob", email: "lee@example.com"), Contact("Cy"));

            Phone.Menu(Resource.Id.action_search);
            var search = Find<ClearableEditControl>(Resource.Id.search_ctrl_contacts);
            // One contact matches on its name in a different case and another only on its email.
            // Matching still works despite the trailing space, so search trims the text, ignores
            // case and looks at emails too.
            Type(search.FindViewById<EditText>(Resource.Id.editctrl), "lee ");
            Assert.Equal(new[] { "Ann Lee", "Bob" }, Names(Resource.Id.listview_contacts));

            // Back hides the search box and clears its text, which brings all three contacts back.
            Back();
            Assert.Equal((ViewStates.Gone, ""), (search.Visibility, search.Text));
            Assert.Equal(3, Names(Resource.Id.listview_contacts).Count);
        }

        [Fact]
        public void TappingAContactShowsItsDetails()
        {
            Start(Contact("Ann", "555 1000", "ann@example.com"));

            TapRow(Resource.Id.listview_contacts, "Ann");

            Assert.Equal("Ann", Find<TextView>(Resource.Id.lblName).Text);
            string Row(int i, int label) => DetailsRow(i).FindViewById<TextView>(label).Text;
            // Contact stores phones as Mobile and emails as Work, and those are the type labels
            // shown.
            Assert.Equal(("555 1000", "Mobile"), (Row(0, Resource.Id.lblPhoneEmail), Row(0, Resource.Id.lblPhoneEmailType)));
            Assert.Equal(("ann@example.com", "Work"), (Row(1, Resource.Id.lblPhoneEmail), Row(1, Resource.Id.lblPhoneEmailType)));
        }

        [Fact]
        public void DetailsRowsCallTextAndEmail()
        {
            Start(Contact("Ann", "555 1000", "ann@example.com"));

            TapRow(Resource.Id.listview_contacts, "Ann");
            // Tapping a phone row's root dials the number and closes the details panel, so each
            // later step taps the contact again first.
            Click(DetailsRow(0).FindViewById<View>(Resource.Id.layoutRoot));
            Assert.Equal("android.intent.action.DIAL tel:555 1000", Device.StartedIntents.Last().ToString());
            Assert.Equal(ViewStates.Gone, Find<View>(Resource.Id.layout_details).Visibility);

            TapRow(Resource.Id.listview_contacts, "Ann");
            Click(DetailsRow(0).FindViewById<View>(Resource.Id.imgSMS));
            Assert.Equal("android.intent.action.VIEW sms:555 1000", Device.StartedIntents.Last().ToString());

            TapRow(Resource.Id.listview_contacts, "Ann");
            Click(DetailsRow(1).FindViewById<View>(Resource.Id.layoutRoot));
            var chooser = Device.StartedIntents.Last();
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            // Email goes through a chooser that wraps a SENDTO intent with a mailto URI.
            Assert.Equal("android.intent.action.SENDTO mailto:ann@example.com", chooser.GetParcelableExtra(Intent.ExtraIntent).ToString());
        }

        [Fact]
        public void FavoriteButtonTogglesTheFavorite()
        {
            Start(Contact("Ann", favorite: true), Contact("Bob"));
            // On the Favorites tab, clearing the only favorite leaves the list empty.
            Find<TabLayout>(Resource.Id.tab_ctrl_contacts).GetTabAt(1).Select();
            Device.RunUntilIdle();

            TapRow(Resource.Id.listview_contacts, "Ann");
            Click(Resource.Id.btnFavorite);

            Assert.False(Stored().Single(c => c.Name == "Ann").IsFavorite);
            Assert.Empty(Names(Resource.Id.listview_contacts));
        }

        [Fact]
        public void AddStoresTheContactFromTheEditor()
        {
            Start();
            // The add happens while the Favorites tab is selected, so the new contact is stored as
            // a favorite, as asserted below.
            Find<TabLayout>(Resource.Id.tab_ctrl_contacts).GetTabAt(1).Select();
            Click(Resource.Id.fab_add);
            Assert.IsType<ContactEditorActivity>(Device.TopActivity);

            Type(Find<EditText>(Resource.Id.edit_name), "Dan");
            var phones = Find<LinearLayout>(Resource.Id.layout_phone_numbers);
            // Ten digits are stored reformatted with parentheses and a dash. The shorter entry
            // only has its space turned into a dash. The second row is left untouched, so it keeps
            // the default Mobile type.
            Type(phones.GetChildAt(0).FindViewById<EditText>(Resource.Id.editItemText), "2125550101");
            phones.GetChildAt(0).FindViewById<Spinner>(Resource.Id.spinnerItemType).SetSelection((int)PhoneDataKind.Work);
            Type(phones.GetChildAt(1).FindViewById<EditText>(Resource.Id.editItemText), "555 2");
            // The email row uses the email input type, and its type defaults to Home.
            var email = Find<LinearLayout>(Resource.Id.layout_email_addresses).GetChildAt(0).FindViewById<EditText>(Resource.Id.editItemText);
            Assert.Equal(InputTypes.ClassText | InputTypes.TextVariationEmailAddress, email.InputType);
            Type(email, "dan@example.com");
            Phone.Menu(Resource.Id.action_save);

            Assert.Equal("Dan added", Device.Toasts.Last());
            Assert.IsType<MainActivity>(Device.TopActivity);
            Assert.Equal(new[] { "Dan" }, Names(Resource.Id.listview_contacts));
            var dan = Stored().Single();
            Assert.True(dan.IsFavorite);
            Assert.Equal(new[] { (PhoneDataKind.Work, "(212) 555-0101"), (PhoneDataKind.Mobile, "555-2") }, dan.PhoneNumbers.Select(p => (p.Type, p.Number)));
            Assert.Equal((EmailDataKind.Home, "dan@example.com"), (dan.EmailAddresses.Single().Type, dan.EmailAddresses.Single().Email));

            TapRow(Resource.Id.listview_contacts, "Dan");
            Assert.Equal("(212) 555-0101", DetailsRow(0).FindViewById<TextView>(Resource.Id.lblPhoneEmail).Text);
            // The dial intent carries the number in its stored, formatted form.
            Click(DetailsRow(0).FindViewById<View>(Resource.Id.layoutRoot));
            Assert.Equal("android.intent.action.DIAL tel:(212) 555-0101", Device.StartedIntents.Last().ToString());
        }

        [Fact]
        public void EditorKeepsOneTrailingBlankRow()
        {
            Start();
            Click(Resource.Id.fab_add);
            var phones = Find<LinearLayout>(Resource.Id.layout_phone_numbers);
            // Rows are looked up by index on every call, because typing adds and removes rows.
            EditText Row(int i) => phones.GetChildAt(i).FindViewById<EditText>(Resource.Id.editItemText);

            // Filling the last row adds a blank row after it. After the first two entries the rows
            // are [1, 2, blank].
            Type(Row(0), "1");
            Type(Row(1), "2");
            Type(Row(1), "22");
            // Clearing a row that is not at the end keeps it, so the rows are [blank, 22, blank].
            // Clearing row 1 leaves two blanks at the end, which collapse into one, giving 2 rows.
            Type(Row(0), "");
            Assert.Equal(3, phones.ChildCount);
            Type(Row(1), "");
            Assert.Equal(2, phones.ChildCount);

            Type(Row(1), "3");
            // The rows are now [blank, 3, blank]. Deleting the last blank row leaves the count at
            // 3, so a blank row stays at the end. Deleting row 0 then leaves [3, blank].
            Click(phones.GetChildAt(2).FindViewById<Button>(Resource.Id.btnDelete));
            Assert.Equal(3, phones.ChildCount);
            Click(phones.GetChildAt(0).FindViewById<Button>(Resource.Id.btnDelete));
            Assert.Equal(new[] { "3", "" }, Enumerable.Range(0, phones.ChildCount).Select(i => Row(i).Text));
        }

        [Fact]
        public void SaveWithoutANameIsRefused()
        {
            Start();
            Click(Resource.Id.fab_add);

            // With no name, saving shows a toast and marks the name field with an error. The
            // editor stays open and nothing is stored.
            Phone.Menu(Resource.Id.action_save);

            Assert.Equal("Please enter the contact's name.", Device.Toasts.Last());
            var name = Find<TextInputLayout>(Resource.Id.layout_name);
            Assert.Equal((true, "A contact name is required"), (name.ErrorEnabled, name.Error));
            Assert.IsType<ContactEditorActivity>(Device.TopActivity);
            Assert.Empty(Stored());
        }

        [Fact]
        public void EditUpdatesTheContactInPlace()
        {
            Start(Contact("Ann", "555"));
            // The id is kept to show that editing updates the same stored contact rather than
            // adding one.
            var id = Stored().Single().Id;

            TapRow(Resource.Id.listview_contacts, "Ann");
            Click(Resource.Id.btnEdit);
            // When editing, the editor's title is the contact's name.
            Assert.Equal("Ann", Device.TopActivity.Title);
            Type(Find<EditText>(Resource.Id.edit_name), "Anne");
            Phone.Menu(Resource.Id.action_save);

            Assert.Equal("Anne updated", Device.Toasts.Last());
            Assert.Equal(new[] { "Anne" }, Names(Resource.Id.listview_contacts));
            Assert.Equal((id, "555"), (Stored().Single().Id, Stored().Single().PhoneNumbers.Single().Number));
        }

        [Fact]
        public void DeleteButtonAsksFirst()
        {
            Start(Contact("Ann"), Contact("Bob"));

            TapRow(Resource.Id.listview_contacts, "Ann");
            Click(Resource.Id.btnDelete);
            Assert.Contains("Delete Ann?", Device.Screen());
            // Answering No keeps both contacts. The second delete click uses the same button
            // without tapping the contact again.
            Answer("No");
            Assert.Equal(2, Stored().Count);

            Click(Resource.Id.btnDelete);
            Answer("Yes");
            Assert.Equal("1 contact deleted.", Device.Toasts.Last());
            Assert.Equal(new[] { "Bob" }, Names(Resource.Id.listview_contacts));
            Assert.Equal("Bob", Stored().Single().Name);
        }

        [Fact]
        public void LongPressDeletesSelectedContacts()
        {
            Start(Contact("A"), Contact("B"), Contact("C"), Contact("D"), Contact("E"));

            // A long press on row 0 starts selection mode with that row selected. Tapping C adds
            // it, so 2 of 5 are selected, and A and C are the ones deleted.
            Device.LongPressItem(List(Resource.Id.listview_contacts), 0);
            Device.RunUntilIdle();
            TapRow(Resource.Id.listview_contacts, "C");
            Assert.Equal("2/5 SELECTED", Find<TextView>(Resource.Id.lbl_total_selected).Text);
            Phone.Menu(Resource.Id.action_ok);
            Assert.Contains("Delete 2 contacts?", Device.Screen());
            Answer("Yes");

            Assert.Equal("2 contacts deleted.", Device.Toasts.Last());
            Assert.Equal(new[] { "B", "D", "E" }, Names(Resource.Id.listview_contacts));
            Assert.Equal(3, Stored().Count);
        }

        [Fact]
        public void DeleteModeSelectsAllAndBackLeavesIt()
        {
            Start(Contact("A"), Contact("B"));
            var nav = Find<BottomNavigationView>(Resource.Id.navigation);

            Phone.Menu(Resource.Id.action_delete);
            // Select all checks every row, and unchecking one box lowers the count. While
            // selecting, switching the bottom tab to notes is refused.
            Click(Resource.Id.chk_select_all);
            Assert.Equal("2/2 SELECTED", Find<TextView>(Resource.Id.lbl_total_selected).Text);
            TapRowBox(Resource.Id.listview_contacts, "B");
            Assert.Equal("1/2 SELECTED", Find<TextView>(Resource.Id.lbl_total_selected).Text);
            nav.SelectedItemId = Resource.Id.navigation_notes;
            Assert.Equal(Resource.Id.navigation_contacts, nav.SelectedItemId);

            // Back leaves delete mode. Entering it again starts with an empty counter, and no OK
            // item is shown while nothing is selected.
            Back();
            Assert.Equal(ViewStates.Gone, Find<View>(Resource.Id.layout_selection).Visibility);
            Phone.Menu(Resource.Id.action_delete);
            Assert.Equal("", Find<TextView>(Resource.Id.lbl_total_selected).Text);
            Assert.False(Device.SelectMenuItem(Resource.Id.action_ok));
        }

        [Fact]
        public void NavigationTabsHideTheContactActions()
        {
            Start();
            var nav = Find<BottomNavigationView>(Resource.Id.navigation);

            // Each bottom tab sets its own menu items.
            nav.SelectedItemId = Resource.Id.navigation_notes;
            Assert.Equal("menu: Delete | Settings", Menu());
            nav.SelectedItemId = Resource.Id.navigation_updates;
            Assert.Equal("menu: Search | Delete | Settings", Menu());
            nav.SelectedItemId = Resource.Id.navigation_contacts;
            Assert.Equal("menu: Search | Import | Export | Delete | Settings", Menu());

            nav.SelectedItemId = Resource.Id.navigation_notes;
            // Back on the notes tab ends the app rather than returning to contacts.
            Back();
            Assert.True(Device.Ended);
        }

        [Fact]
        public void ContactsControlShowsTabsAndASearchBox()
        {
            Start();
            // Built on its own, with null for the second argument, outside any activity layout.
            var control = new ContactsControl(Device.TopActivity, null);
            var search = control.FindViewById<ClearableEditControl>(Resource.Id.searchCtrl);
            var tabs = control.FindViewById<TabLayout>(Resource.Id.tabCtrl);

            Assert.Equal(("All", "Favorites"), (tabs.GetTabAt(0).Text, tabs.GetTabAt(1).Text));
            control.SearchControlVisible = true;
            Assert.Equal(ViewStates.Visible, search.Visibility);
            Type(search.FindViewById<EditText>(Resource.Id.editctrl), "ann");
            // Hiding the search box also clears its text.
            control.SearchControlVisible = false;
            Assert.Equal((ViewStates.Gone, ""), (search.Visibility, search.Text));
        }
    }
}
