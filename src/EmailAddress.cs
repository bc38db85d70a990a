/*
 * Represents one email address with its Android email kind and serializes it as a small tagged
 * record: a signature, a version, the kind as an int, then the address. Contact reads and writes
 * these records inside its own.
 */
using Android.Provider;

using System;
using System.IO;

namespace MyStuff
{
  public class EmailAddress
  {
    private const string Signature = "ea";
    private const int Version = 1;

    public EmailAddress(EmailDataKind emailType, string email)
    {
      Type = emailType;
      Email = email;
    }

    public EmailDataKind Type { get; private set; }

    public string Email { get; private set; }

    public EmailAddress Clone()
    {
      return new EmailAddress(Type, Email);
    }

    public static EmailAddress Read(BinaryReader br)
    {
      try
      {
        var signature = br.ReadString();

        if (signature.Equals(Signature) == false)
        {
          throw new Exception("An invalid email address signature was detected.");
        }

        var version = br.ReadInt32();

        // Records with a version up to the current one are accepted; newer ones are rejected.
        if (version > Version)
        {
          throw new Exception("An unsupported email address version was detected.");
        }

        var emailType = (EmailDataKind)br.ReadInt32();
        var email = br.ReadString();

        return new EmailAddress(emailType, email);
      }
      catch (Exception e)
      {
        throw new Exception("An error occured reading an email address.", e);
      }
    }

    public void Write(BinaryWriter bw)
    {
      try
      {
        bw.Write(Signature);
        bw.Write(Version);
        bw.Write((int)Type);
        // A null address is written as an empty string and reads back as one.
        bw.Write(Email ?? string.Empty);
      }
      catch (Exception e)
      {
        var message = string.Format("An error occured writing the email address \"{0}\".", Email);

        throw new Exception(message, e);
      }
    }
  }
}
