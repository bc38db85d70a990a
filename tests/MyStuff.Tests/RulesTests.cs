/*
 * Checks how a contact ranks against search text, how the contacts adapter filters and orders
 * rows, and how error text is shaped. Each rule is exercised on plain objects without starting the
 * app.
 */
using System;
using System.Linq;
using Android.Provider;
using MyStuff.Utility;
using Xunit;

namespace MyStuff.Tests
{
    public class RulesTests
    {
        [Fact]
        public void MatchesRankNameThenPhoneThenEmail()
        {
            // Two numbers let one query start one number while only appearing inside the other;
            // the best rank across them wins.
            var c = new Contact(Guid.Empty, null, "Ann Lee", new[] { new PhoneNumber(PhoneDataKind.Home, "0455"), new PhoneNumber(PhoneDataKind.Work, "455") },
                new[] { new EmailAddress(EmailDataKind.Work, "lee@work.example") }, false);

            // A null query ranks as a name start, and name matching ignores case.
            Assert.Equal(Contact.MatchRank.NameStartsWith, c.Matches(null));
            Assert.Equal(Contact.MatchRank.NameStartsWith, c.Matches("ann"));
            Assert.Equal(Contact.MatchRank.NameContains, c.Matches("LEE"));
            // 55 is inside both numbers but starts neither; 455 starts the second number and 04
            // the first.
            Assert.Equal(Contact.MatchRank.PhoneContains, c.Matches("55"));
            Assert.Equal(Contact.MatchRank.PhoneStartsWith, c.Matches("455"));
            Assert.Equal(Contact.MatchRank.PhoneStartsWith, c.Matches("04"));
            Assert.Equal(Contact.MatchRank.EmailStartsWith, c.Matches("lee@"));
            // work appears only inside the email's domain, so it ranks as contained.
            Assert.Equal(Contact.MatchRank.EmailContains, c.Matches("work"));
            Assert.Equal(Contact.MatchRank.None, c.Matches("zed"));
        }

        [Fact]
        public void FilterCleansSpacesAndSortsByRank()
        {
            var adapter = new ContactsAdapter(null, new[]
            {
                new Contact(Guid.Empty, null, "Zoe", new[] { new PhoneNumber(PhoneDataKind.Home, "lee 1") }, new EmailAddress[0], false),
                new Contact(Guid.Empty, null, "Bob", new PhoneNumber[0], new[] { new EmailAddress(EmailDataKind.Home, "lee@x") }, false),
                new Contact(Guid.Empty, null, "Ann Lee", new PhoneNumber[0], new EmailAddress[0], false),
            });
            string Names() => string.Join(",", Enumerable.Range(0, adapter.Count).Select(i => ((ContactViewModel)adapter[i]).Contact.Name));

            Assert.Equal("Ann Lee,Bob,Zoe", Names());
            // The trailing space is trimmed; Ann Lee matches by name, Zoe by a phone starting with
            // lee, Bob by an email starting with lee, so name outranks phone and phone outranks
            // email.
            adapter.ApplyFilter("lee ");
            Assert.Equal("Ann Lee,Zoe,Bob", Names());
            // Runs of spaces collapse to one, so this still matches Ann Lee.
            adapter.ApplyFilter("ann   lee");
            Assert.Equal("Ann Lee", Names());
            adapter.ReplaceContents(new[] { new Contact(Guid.Empty, null, "Ann Lee", new PhoneNumber[0], new EmailAddress[0], false) });
            Assert.Equal("Ann Lee", Names());
            // A query of only spaces shows every contact.
            adapter.ApplyFilter("  ");
            Assert.Equal("Ann Lee", Names());
        }

        [Fact]
        public void ErrorMessagesEndWithOneFullStop()
        {
            // Messages are joined with new lines, the empty one is skipped, and the text ends with
            // one full stop; an empty message alone becomes a lone full stop.
            Assert.Equal("Outer" + Environment.NewLine + "Inner.", new Exception("Outer", new Exception("", new Exception("Inner."))).GetFullMessage());
            Assert.Equal(".", new Exception("").GetFullMessage());

            // A new response is successful with empty error text until SetException trims the
            // message and adds a full stop unless one is already there.
            var response = new MyStuffServiceResponse<int>();
            Assert.Equal((true, ""), (response.Success, response.Error));
            response.SetException(new Exception(" Disk full "));
            Assert.Equal((false, "Disk full."), (response.Success, response.Error));
            response.SetException(new Exception("Done."));
            Assert.Equal("Done.", response.Error);
        }
    }
}
