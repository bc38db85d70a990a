/*
 * Tests Database directly against a temporary file. Each test either creates the file through
 * Database or hand-writes one, then works on it. Most tests reopen the file before asserting, so
 * the checks cover what was written rather than what one instance holds in memory. Failures are
 * plain Exception messages, and the tests compare their text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.Provider;
using Xunit;

namespace MyStuff.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own GUID-named file
        /// and never reads another test's data.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "mystuff-db-" + Guid.NewGuid().ToString("N") + ".dat");

        [Fact]
        public void KeepsContactsAcrossOpens()
        {
            Database.Create(_file);
            var db = Database.Open(_file);
            // The contact goes in with Guid.Empty and a false favorite flag. The assertions then
            // show that AddContact assigns the id and takes the favorite flag from its own second
            // argument.
            var contact = new Contact(Guid.Empty, "7", "Ann Lee",
                new[] { new PhoneNumber(PhoneDataKind.Work, "555 1000"), new PhoneNumber(PhoneDataKind.Pager, "555 2000") },
                new[] { new EmailAddress(EmailDataKind.Other, "ann@example.com") }, false);
            var id = db.AddContact(contact, true);

            // A second Open reads the file anew.
            var stored = Database.Open(_file).GetContacts().Single();

            Assert.Equal(id, stored.Id);
            Assert.Equal(("7", "Ann Lee", true), (stored.DeviceContactId, stored.Name, stored.IsFavorite));
            // Phone numbers are compared in order, so the stored order matches the order they were
            // added.
            Assert.Equal(new[] { (PhoneDataKind.Work, "555 1000"), (PhoneDataKind.Pager, "555 2000") }, stored.PhoneNumbers.Select(p => (p.Type, p.Number)));
            Assert.Equal((EmailDataKind.Other, "ann@example.com"), (stored.EmailAddresses.Single().Type, stored.EmailAddresses.Single().Email));
        }

        [Fact]
        public void RejectsFilesThatAreNotItsDatabase()
        {
            // Each Write replaces the file. The first case differs only in its signature and the
            // second only in its version, so each message tests one check.
            Write(bw => { bw.Write("xxxx"); bw.Write(1); bw.Write(0); });
            Assert.Equal("An error occured while opening the My Stuff database.\nAn invalid database signature was detected.", Open());

            Write(bw => { bw.Write("msdb"); bw.Write(2); bw.Write(0); });
            Assert.EndsWith("An unsupported database version was detected.", Open());

            // The header is valid, but the data that follows holds a string that is not a Guid, so
            // the failure happens while a contact is being read.
            Write(bw => { bw.Write("msdb"); bw.Write(1); bw.Write(1); bw.Write("c"); bw.Write(1); bw.Write("not a guid"); });
            Assert.Contains("An error occured reading a contact.", Open());

            // A file that is not gzip data still fails inside the general opening message.
            File.WriteAllText(_file, "plain text");
            Assert.StartsWith("An error occured while opening the My Stuff database.\n", Open());
        }

        [Fact]
        public void MergesAContactImportedAgainByItsDeviceId()
        {
            Database.Create(_file);
            var db = Database.Open(_file);
            var id = db.AddContacts(new[] { new Contact(Guid.Empty, "42", "Old", new PhoneNumber[0], new EmailAddress[0], false) }, true).Single();

            // This import uses the same device contact id with new values. It returns the earlier
            // id, and the file keeps one contact with the new name, phone and favorite flag, so a
            // re-import overwrites rather than duplicates.
            var again = db.AddContacts(new[] { new Contact(Guid.Empty, "42", "New", new[] { new PhoneNumber(PhoneDataKind.Home, "1") }, new EmailAddress[0], false) }, false);

            var stored = Database.Open(_file).GetContacts().Single();
            Assert.Equal(id, again.Single());
            Assert.Equal(("New", false, "1"), (stored.Name, stored.IsFavorite, stored.PhoneNumbers.Single().Number));
        }

        [Fact]
        public void RefusesChangesToContactsItDoesNotHold()
        {
            Database.Create(_file);
            var db = Database.Open(_file);
            var id = db.AddContact(new Contact(Guid.Empty, null, "Ann", new PhoneNumber[0], new EmailAddress[0], false), false);
            var stored = db.GetContacts().Single();

            // A contact that already has a stored id cannot be added again.
            Assert.Equal("Attempt to add an existing contact.", Assert.Throws<Exception>(() => db.AddContact(stored, false)).Message);
            // The count is 1: the repeated id and the unknown id delete nothing more.
            Assert.Equal(1, db.DeleteContacts(new[] { id, id, Guid.NewGuid() }));
            Assert.Equal("The contact no longer exists.", Assert.Throws<Exception>(() => db.UpdateContact(stored)).Message);
            Assert.Equal("The contact no longer exists.", Assert.Throws<Exception>(() => db.ToggleFavorite(id)).Message);
        }

        private void Write(Action<BinaryWriter> write)
        {
            // Disposing the writer closes the gzip stream, which flushes the compressed data
            // before Open reads the file.
            using var bw = new BinaryWriter(new GZipStream(File.Create(_file), CompressionMode.Compress));
            write(bw);
        }

        /// <summary>
        /// Assert.Throws checks the exact type, so Open must throw Exception itself and not a
        /// subtype.
        /// </summary>
        private string Open() => Assert.Throws<Exception>(() => Database.Open(_file)).Message;
    }
}
