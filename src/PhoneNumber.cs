/*
 * Represents one phone number with its Android phone kind and serializes it with the same tagged
 * layout as EmailAddress: signature, version, kind as an int, then the number. Contact reads and
 * writes these records inside its own.
 */
using Android.Provider;

using System;
using System.IO;

namespace MyStuff
{
  public class PhoneNumber
  {
    private const string Signature = "pn";
    private const int Version = 1;

    /// <summary>
    /// A number built this way has kind Mobile and a null Number, which Write stores as an empty
    /// string.
    /// </summary>
    public PhoneNumber()
    {
      Type = PhoneDataKind.Mobile;
    }

    public PhoneNumber(PhoneDataKind numberType, string number)
    {
      Type = numberType;
      Number = number;
    }

    public PhoneDataKind Type { get; private set; }

    public string Number { get; private set; }

    public PhoneNumber Clone()
    {
      return new PhoneNumber(Type, Number);
    }

    public static PhoneNumber Read(BinaryReader br)
    {
      try
      {
        var signature = br.ReadString();

        if (signature.Equals(Signature) == false)
        {
          throw new Exception("An invalid phone number signature was detected.");
        }

        var version = br.ReadInt32();

        if (version > Version)
        {
          throw new Exception("An unsupported phone number version was detected.");
        }

        // The kind comes back from the int that Write stored through the enum cast.
        var numberType = (PhoneDataKind)br.ReadInt32();
        var number = br.ReadString();

        return new PhoneNumber(numberType, number);
      }
      catch (Exception e)
      {
        // The original error stays as inner exception, and Contact.Read wraps this one again.
        throw new Exception("An error occured reading a phone number.", e);
      }
    }

    public void Write(BinaryWriter bw)
    {
      try
      {
        bw.Write(Signature);
        bw.Write(Version);
        bw.Write((int)Type);
        bw.Write(Number ?? string.Empty);
      }
      catch (Exception e)
      {
        var message = string.Format("An error occured writing the phone number \"{0}\".", Number);

        throw new Exception(message, e);
      }
    }
  }
}
