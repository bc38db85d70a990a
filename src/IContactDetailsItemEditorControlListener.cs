/*
 * Declares the callbacks a ContactDetailsItemEditorControl sends when details are entered, cleared
 * or deleted; each passes the control itself, so one listener can serve several editors.
 */
using Android.Graphics;
using Android.Net;
using Android.Runtime;
using Android.Telephony;
using Android.Text;
using Android.Views;
using Android.Widget;
using MyStuff.Utility;

namespace MyStuff
{
    internal interface IContactDetailsItemEditorControlListener
    {
        void OnDetailsEntered(ContactDetailsItemEditorControl ctrl);
        void OnDetailsCleared(ContactDetailsItemEditorControl ctrl);
        void OnDeleted(ContactDetailsItemEditorControl ctrl);
    }
}
