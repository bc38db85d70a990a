/*
 * Keeps all contacts in memory and persists them as one gzip-compressed binary file: a signature,
 * a version, a count, then each Contact's own record. Create writes an empty file and Open loads
 * an existing one. Each method that adds, deletes, updates or toggles a contact changes the
 * in-memory list and then calls Write, which rewrites the whole file. Contacts handed in or out
 * are cloned, so callers do not share instances with the stored list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

using MyStuff.Utility;

namespace MyStuff
{
  internal class Database
  {
    private string _filename;

    private List<Contact> _contacts;

    private const string Signature = "msdb";
    private const int Version = 1;

    public static void Create(string filename)
    {
      var d = new Database();

      d._contacts = new List<Contact>();
      d._filename = filename;

      d.Write();
    }

    public static Database Open(string filename)
    {
      var d = new Database();
      d._filename = filename;

      d._contacts = new List<Contact>();

      try
      {
        // A read failure is rethrown as a new exception whose message appends the text from
        // ExceptionHelper.GetFullMessage; the original is not kept as inner exception.
        d.Read();
      }
      catch (Exception e)
      {
        string message = string.Format("An error occured while opening the My Stuff database.\n{0}", ExceptionHelper.GetFullMessage(e));

        throw new Exception(message);
      }

      return d;
    }

    /// <summary>
    /// Returns clones, so edits made by the caller only reach the file through UpdateContact or the
    /// other mutating methods.
    /// </summary>
    public IEnumerable<Contact> GetContacts()
    {
      if (_contacts == null)
      {
        throw new Exception("The database has not been opened.");
      }

      var list = new List<Contact>();

      foreach (var contact in _contacts)
      {
        list.Add(contact.Clone());
      }

      return list;
    }

    /// <summary>
    /// Adds or merges all contacts first and writes the file once at the end; if one contact
    /// throws, nothing is written, though earlier additions stay in memory.
    /// </summary>
    public IEnumerable<Guid> AddContacts(IEnumerable<Contact> contacts, bool makeFavorites)
    {
      var ids = new List<Guid>();

      foreach (var contact in contacts)
      {
        var id = PrivateAddContact(contact, makeFavorites);

        ids.Add(id);
      }

      Write();

      return ids;
    }

    public Guid AddContact(Contact contact, bool makeFavorite)
    {
      var id = PrivateAddContact(contact, makeFavorite);

      Write();

      return id;
    }

    /// <summary>
    /// Returns how many stored contacts were removed: with 10 stored and ids matching 3 of them, 7
    /// remain and the result is 3. Unknown ids are ignored.
    /// </summary>
    public int DeleteContacts(IEnumerable<Guid> ids)
    {
      var count = _contacts.Count;

      _contacts = _contacts.Where(p => !ids.Contains(p.Id)).ToList();

      Write();

      return count - _contacts.Count;
    }

    public void UpdateContact(Contact contact)
    {
      var c = _contacts.SingleOrDefault(p => p.Id == contact.Id);

      if (c == null)
      {
        throw new Exception("The contact no longer exists.");
      }

      // The replacement is appended, so an updated contact moves to the end of the list and of the
      // file.
      _contacts.Remove(c);
      _contacts.Add(contact.Clone());

      Write();
    }

    public Contact ToggleFavorite(Guid contactId)
    {
      var c = _contacts.SingleOrDefault(p => p.Id == contactId);

      if (c == null)
      {
        throw new Exception("The contact no longer exists.");
      }

      c.IsFavorite = c.IsFavorite ? false : true;

      Write();

      return c.Clone();
    }

    /// <summary>
    /// Requires a contact whose Id is Guid.Empty. If a stored contact has the same non-empty
    /// DeviceContactId, that entry is overwritten in place and its existing Id returned; otherwise
    /// a new contact with a fresh Guid is stored. SingleOrDefault throws if more than one stored
    /// contact shares that device id.
    /// </summary>
    private Guid PrivateAddContact(Contact contact, bool makeFavorite)
    {
      if (_contacts == null)
      {
        throw new Exception("The database has not been opened.");
      }

      if (contact.Id != Guid.Empty)
      {
        throw new Exception("Attempt to add an existing contact.");
      }

      Contact c = null;

      if (!string.IsNullOrEmpty(contact.DeviceContactId))
      {
        c = _contacts.SingleOrDefault(p => p.DeviceContactId == contact.DeviceContactId);
      }

      if (c == null)
      {
        c = new Contact(Guid.NewGuid(), contact.DeviceContactId, contact.Name, new List<PhoneNumber>(), new List<EmailAddress>(), makeFavorite);

        foreach (var phoneNumber in contact.PhoneNumbers)
        {
          c.PhoneNumbers.Add(phoneNumber.Clone());
        }

        foreach (var emailAddress in contact.EmailAddresses)
        {
          c.EmailAddresses.Add(emailAddress.Clone());
        }

        _contacts.Add(c);

        return c.Id;
      }

      c.Name = contact.Name;
      c.IsFavorite = makeFavorite;
      c.PhoneNumbers.Clear();

      foreach (var phoneNumber in contact.PhoneNumbers)
      {
        c.PhoneNumbers.Add(phoneNumber.Clone());
      }

      c.EmailAddresses.Clear();

      foreach (var emailAddress in contact.EmailAddresses)
      {
        c.EmailAddresses.Add(emailAddress.Clone());
      }

      return c.Id;
    }

    private void Read()
    {
      using (var fs = new FileStream(_filename, FileMode.Open))
      {
        using (var gs = new GZipStream(fs, CompressionMode.Decompress))
        {
          using (var br = new BinaryReader(gs))
          {
            var signature = br.ReadString();

            if (signature.Equals(Signature) == false)
            {
              throw new Exception("An invalid database signature was detected.");
            }

            var version = br.ReadInt32();

            if (version > Version)
            {
              throw new Exception("An unsupported database version was detected.");
            }

            // Cleared only after the header checks pass; a failure in a later contact leaves the
            // contacts read so far in the list.
            _contacts.Clear();

            var contactCount = br.ReadInt32();

            for (var i = 0; i < contactCount; i++)
            {
              var contact = Contact.Read(br);

              _contacts.Add(contact);
            }
          }
        }
      }
    }

    public void Write()
    {
      try
      {
        // FileMode.Create truncates an existing file, so every call replaces its whole content.
        using (var fs = new FileStream(_filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
        {
          using (var gs = new GZipStream(fs, CompressionMode.Compress))
          {
            using (var bw = new BinaryWriter(gs))
            {
              bw.Write(Signature);
              bw.Write(Version);

              bw.Write(_contacts.Count);

              for (var i = 0; i < _contacts.Count; i++)
              {
                _contacts[i].Write(bw);
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        var message = "An error occured writing the My Stuff database.";

        throw new Exception(message, e);
      }
    }
  }
}
