/*
 * Declares the callbacks a contact details control sends its owner: a tapped phone number with an
 * isSms flag, a tapped email address, and favorite, edit and delete requests.
 */
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using MyStuff.Utility;

namespace MyStuff
{
    internal interface IContactDetailsControlListener
    {
        void OnPhoneNumberClicked(PhoneNumber phoneNumber, bool isSms);
        void OnEmailAddressClicked(EmailAddress emailAddress);
        void OnContactFavoriteToggled(Contact contact);
        void OnContactRequestEdit(Contact contact);
        void OnContactRequestDelete(Contact contact);
    }
}
