/*
 * Checks how the app reports failures while it is driven through Phone. A failed save shows a
 * status line and a dialog that names a log file, and answering the dialog shares that log. An
 * unhandled exception gives a toast and a log, and the app keeps running. A failure at launch ends
 * the app and leaves a report. The tests break the device folders on purpose and rebuild them in
 * finally blocks, since later tests use the same folders.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.StandIn;
using Android.Widget;
using Xunit;
using static MyStuff.Tests.Phone;

namespace MyStuff.Tests
{
    public class ErrorTests
    {
        /// <summary>
        /// Takes the log file name from dialog or toast text and resolves it inside MyStuffFolder.
        /// </summary>
        private static string LogNamedIn(string text) =>
            Path.Combine(MyStuffFolder, Regex.Match(text, @"MyStuffError_[\d-]+\.txt").Value);

        [Fact]
        public void AFailedSaveIsReportedWithALogFileToSend()
        {
            Start();
            Click(Resource.Id.fab_add);
            Type(Find<EditText>(Resource.Id.edit_name), "Dan");
            // Removing the files folder makes the database write fail when the contact is saved.
            // The finally block recreates the folder.
            Directory.Delete(Device.FilesDir, true);
            try
            {
                Phone.Menu(Resource.Id.action_save);

                Assert.Equal("An error occured writing the My Stuff database.", Find<TextView>(Resource.Id.textViewStatus).Text);
                var screen = Device.Screen();
                Assert.Contains("-- dialog: Uh oh! --", screen);
                var log = File.ReadAllText(LogNamedIn(screen));
                Assert.Contains("MyStuff 1.0", log);
                Assert.Contains("Computer: Android stand-in standin stand-in device", log);
                // Carriage returns are stripped so the expected text, which uses a single newline,
                // matches CRLF line endings.
                Assert.Contains("An error occured writing the My Stuff database.\nCould not find a part of the path", log.Replace("\r", ""));

                Answer("OK");
                // The share intent is the most recently started one, and it attaches the log as a
                // file URI.
                var send = Device.StartedIntents.Last();
                Assert.Equal((Intent.ActionSend, "MyStuff Error Log File"), (send.Action, send.GetStringExtra(Intent.ExtraSubject)));
                Assert.Equal("file://" + LogNamedIn(screen), send.GetParcelableExtra(Intent.ExtraStream).ToString());
            }
            finally { Directory.CreateDirectory(Device.FilesDir); }
        }

        [Fact]
        public void AnUnhandledExceptionIsLoggedAndTheAppGoesOn()
        {
            Start();
            // A phone contact with no name row is set up first. Typing in the import screen's
            // search box then raises the null reference that the log should record.
            AddPhoneContact(null, false);
            Phone.Menu(Resource.Id.action_import);

            Type(Find<ClearableEditControl>(Resource.Id.search_controls).FindViewById<EditText>(Resource.Id.editctrl), "a");

            var toast = Device.Toasts.Last();
            Assert.StartsWith("My Stuff encountered an error. Please view the My Stuff error log file " + MyStuffFolder, toast);
            Assert.Contains("Object reference not set", File.ReadAllText(LogNamedIn(toast)));
            Assert.False(Device.Ended);
            Assert.IsType<ImportContactsActivity>(Device.TopActivity);
        }

        [Fact]
        public void ACrashWritesAReportAndEndsTheApp()
        {
            Start();
            Directory.Delete(MyStuffFolder, true);
            // A plain file now sits where the folder belongs, so the launch fails.
            File.WriteAllText(MyStuffFolder, "");
            try
            {
                Launch(grant: true);

                Assert.True(Device.Ended);
                // Max takes the report name that sorts last.
                var report = Directory.GetFiles(Path.Combine(Device.ExternalStorage, "Flightly"), "FlightlyError_*.txt").Max();
                Assert.Contains(Device.Crash.Message, File.ReadAllText(report));
            }
            finally
            {
                File.Delete(MyStuffFolder);
                Directory.CreateDirectory(MyStuffFolder);
            }
        }
    }
}
