/*
 * Holds one contact with its phone numbers and email addresses, and stores it as a tagged binary
 * record. Write emits a signature, a version, the id, device id, favorite flag and name, then
 * counted lists of phone and email records that PhoneNumber and EmailAddress write themselves.
 * Read consumes the same order and rebuilds the contact through the public constructor. Matches
 * ranks how well a search filter fits the name, then the phones, then the emails.
 */
using Android.Provider;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MyStuff
{
  public class Contact
  {
    /// <summary>
    /// Values grow as the match gets weaker: name hits come before phone hits, phone hits before
    /// email hits, and None is the largest.
    /// </summary>
    public enum MatchRank : int
    {
      NameStartsWith = 1,
      NameContains = 2,
      PhoneStartsWith = 3,
      PhoneContains = 4,
      EmailStartsWith = 5,
      EmailContains = 6,
      None = 7
    }

    private const string Signature = "c";
    private const int Version = 1;

    /// <summary>
    /// Each phone number and email address is copied through Clone, so later changes to the
    /// caller's lists or items do not reach this contact.
    /// </summary>
    public Contact(Guid id, string deviceContactId, string name, IEnumerable<PhoneNumber> phoneNumbers, IEnumerable<EmailAddress> emailAddresses, bool isFavorite)
    {
      Id = id;
      DeviceContactId = deviceContactId;
      IsFavorite = isFavorite;
      Name = name;

      PhoneNumbers = new List<PhoneNumber>();
      foreach (var phoneNumber in phoneNumbers)
      {
        PhoneNumbers.Add(phoneNumber.Clone());
      }

      EmailAddresses = new List<EmailAddress>();
      foreach (var emailAddress in emailAddresses)
      {
        EmailAddresses.Add(emailAddress.Clone());
      }
    }

    /// <summary>
    /// Leaves Id as Guid.Empty, which Database.PrivateAddContact requires for a contact that is not
    /// yet stored.
    /// </summary>
    private Contact()
    {
      PhoneNumbers = new List<PhoneNumber>();
      EmailAddresses = new List<EmailAddress>();
    }

    public Guid Id { get; private set; }

    public string DeviceContactId { get; private set; }

    public bool IsFavorite { get; set; }

    public string Name { get; set; }

    public List<PhoneNumber> PhoneNumbers { get; private set; }

    public List<EmailAddress> EmailAddresses { get; private set; }

    public static Contact Create()
    {
      return new Contact();
    }

    /// <summary>
    /// The constructor clones every phone and email, so the copy shares no list or item with this
    /// instance.
    /// </summary>
    public Contact Clone()
    {
      return new Contact(Id, DeviceContactId, Name, PhoneNumbers, EmailAddresses, IsFavorite);
    }

    public static Contact Read(BinaryReader br)
    {
      try
      {
        var signature = br.ReadString();

        if (signature.Equals(Signature) == false)
        {
          throw new Exception("An invalid contact signature was detected.");
        }

        var version = br.ReadInt32();

        // Only versions newer than this class are rejected; older or equal versions are read with
        // the same layout.
        if (version > Version)
        {
          throw new Exception("An unsupported contact version was detected.");
        }

        var id = br.ReadString();
        var deviceContactId = br.ReadString();

        // The id was written as a lowercase Guid string; a malformed one makes Guid.Parse throw,
        // which the catch below wraps.
        var contactId = Guid.Parse(id);

        var isFavorite = br.ReadBoolean();

        var name = br.ReadString();

        var phoneNumbers = new List<PhoneNumber>();
        var phoneCount = br.ReadInt32();

        for (var i = 0; i < phoneCount; i++)
        {
          phoneNumbers.Add(PhoneNumber.Read(br));
        }

        var emailAddresses = new List<EmailAddress>();
        // The field order here must match Write exactly.
        var emailCount = br.ReadInt32();

        for (var i = 0; i < emailCount; i++)
        {
          emailAddresses.Add(EmailAddress.Read(br));
        }

        return new Contact(contactId, deviceContactId, name, phoneNumbers, emailAddresses, isFavorite);
      }
      catch (Exception e)
      {
        throw new Exception("An error occured reading a contact.", e);
      }
    }

    public void Write(BinaryWriter bw)
    {
      try
      {
        bw.Write(Signature);
        bw.Write(Version);
        bw.Write(Id.ToString().ToLower());
        // Null device ids and names are written as empty strings, so after a round trip they come
        // back as empty, not null.
        bw.Write(DeviceContactId ?? string.Empty);
        bw.Write(IsFavorite);
        bw.Write(Name ?? string.Empty);

        bw.Write(PhoneNumbers.Count);

        foreach (var phoneNumber in PhoneNumbers)
        {
          phoneNumber.Write(bw);
        }

        bw.Write(EmailAddresses.Count);

        foreach (var email in EmailAddresses)
        {
          email.Write(bw);
        }
      }
      catch (Exception e)
      {
        var message = string.Format("An error occured writing the contact \"{0}\".", Name);

        throw new Exception(message, e);
      }
    }

    /// <summary>
    /// Compares case-insensitively by upper-casing both sides, and an empty or null filter counts
    /// as the best match. Example: filter "ann" on name "Joanne" gives NameContains (2); on name
    /// "Bob" with number "555-ANN" it gives PhoneContains (4).
    /// </summary>
    public MatchRank Matches(string filter)
    {
      if (string.IsNullOrEmpty(filter))
      {
        return MatchRank.NameStartsWith;
      }

      filter = filter.ToUpper();

      var name = Name.ToUpper();

      if (name.StartsWith(filter))
      {
        return MatchRank.NameStartsWith;
      }

      if (name.Contains(filter))
      {
        return MatchRank.NameContains;
      }

      // A number or email starting with the filter beats an earlier one that only contains it.
      var rank = MatchRank.None;
      foreach (var phoneNumber in PhoneNumbers)
      {
        var number = phoneNumber.Number.ToUpper();

        if (number.StartsWith(filter))
        {
          return MatchRank.PhoneStartsWith;
        }

        if (number.Contains(filter))
        {
          rank = MatchRank.PhoneContains;
        }
      }

      // Any phone hit ends the search here, so a phone that only contains the filter still beats
      // an email that starts with it.
      if (rank != MatchRank.None)
      {
        return rank;
      }

      foreach (var emailAddress in EmailAddresses)
      {
        var email = emailAddress.Email.ToUpper();

        if (email.StartsWith(filter))
        {
          return MatchRank.EmailStartsWith;
        }

        if (email.Contains(filter))
        {
          rank = MatchRank.EmailContains;
        }
      }

      return rank;
    }
  }
}
