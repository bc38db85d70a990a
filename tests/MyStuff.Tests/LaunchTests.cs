/*
 * Covers start-up: the folder and database file that launch creates, the permission dialog and its
 * two outcomes, and the All and Favorites tabs of the contact list.
 */
using System.IO;
using Android.StandIn;
using Android.Support.Design.Widget;
using Xunit;
using static MyStuff.Tests.Phone;

namespace MyStuff.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void LaunchOpensTheDatabaseAndListsTheStoredContacts()
        {
            Start(Contact("Zoe"), Contact("Ann"));

            Assert.True(Directory.Exists(MyStuffFolder));
            Assert.True(File.Exists(Path.Combine(Device.FilesDir, "MyStuff.dat")));
            Assert.IsType<MainActivity>(Device.TopActivity);
            // Contacts are stored out of order but listed by name.
            Assert.Equal(new[] { "Ann", "Zoe" }, Names(Resource.Id.listview_contacts));
        }

        [Fact]
        public void LaunchAsksForThePermissionsAndGoesOnWhenGranted()
        {
            Launch(grant: false);
            Assert.Contains("-- dialog: Permissions Required --", Device.Screen());

            // Launch sets the device to grant requests, so answering the dialog reaches the main
            // screen.
            Answer("GOT IT");

            Assert.IsType<MainActivity>(Device.TopActivity);
            Assert.Contains(Android.Manifest.Permission.WriteContacts, Device.Granted);
        }

        [Fact]
        public void RefusedPermissionsEndTheApp()
        {
            Launch(grant: false);
            // Set after Launch, because Launch turns it back on. The next permission request is
            // now refused.
            Device.UserGrants = false;
            Answer("GOT IT");
            Assert.Contains("-- dialog: Required Permissions Not Granted --", Device.Screen());

            Answer("OK");

            Assert.True(Device.Ended);
            // A null Crash shows that the app ended normally and not through an exception.
            Assert.Null(Device.Crash);
        }

        [Fact]
        public void FavoritesTabListsOnlyFavorites()
        {
            Start(Contact("Ann", favorite: true), Contact("Bob"));
            var tabs = Find<TabLayout>(Resource.Id.tab_ctrl_contacts);

            tabs.GetTabAt(1).Select();
            // Running until idle lets the tab change reach the list before the list is read.
            Device.RunUntilIdle();
            Assert.Equal(new[] { "Ann" }, Names(Resource.Id.listview_contacts));

            tabs.GetTabAt(0).Select();
            Device.RunUntilIdle();
            Assert.Equal(new[] { "Ann", "Bob" }, Names(Resource.Id.listview_contacts));
        }
    }
}
