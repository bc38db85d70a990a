/*
 * Wraps an AlertDialog builder as a message box. Show builds and displays a dialog with a message,
 * an optional title and icon and a chosen set of buttons, and each button raises
 * OnMessageBoxClosed with its matching Result. Show returns as soon as the dialog is displayed, so
 * the answer arrives only through the event.
 */
using Android.App;
using Android.Content;
using System;

namespace MyStuff.Utility
{
    internal class MessageBox
    {
        public enum Buttons
        { OK, OKCancel, YesNo, YesNoCancel, RetryCancel }

        public enum Icon
        { None, Success, Info, Question, Warning, Error }

        public enum Result
        { OK, Cancel, Yes, No, Retry }
    
        /// <summary>
        /// Raised once per button press, with a null sender and the Result of the pressed button.
        /// </summary>
        public event EventHandler<Result> OnMessageBoxClosed;
        
        public void Show(Context context, string message, string title = null, bool largeIcon=false, Icon icon = Icon.None, Buttons buttons = Buttons.OK)
        {
            var alert = new AlertDialog.Builder(context, AlertDialog.ThemeHoloLight);
            // With cancel disabled, back or an outside tap can't dismiss the dialog, so the only
            // way to close it is a button, and that raises the event.
            alert.SetCancelable(false);
            alert.SetMessage(message ?? string.Empty);
            // When an icon is requested without a title, a single space is used instead of empty
            // text, so the dialog still has a title for the icon to sit beside.
            alert.SetTitle(title ?? (icon == Icon.None ? string.Empty : " "));

            // set the icon
            if (icon != Icon.None)
            {
                int iconId = 0;
                switch (icon)
                {
                    // largeIcon picks the Large variant of each drawable.
                    case Icon.Success: iconId = largeIcon ? Resource.Drawable.GenericSuccessLarge : Resource.Drawable.GenericSuccess; break;
                    case Icon.Info: iconId = largeIcon ? Resource.Drawable.GenericInformationLarge : Resource.Drawable.GenericInformation; break;
                    case Icon.Question: iconId = largeIcon ? Resource.Drawable.GenericQuestionLarge : Resource.Drawable.GenericQuestion; break;
                    case Icon.Warning: iconId = largeIcon ? Resource.Drawable.GenericWarningLarge : Resource.Drawable.GenericWarning; break;
                    case Icon.Error: iconId = largeIcon ? Resource.Drawable.GenericErrorLarge : Resource.Drawable.GenericError; break;
                }

                if (icon != Icon.None)
                    alert.SetIcon(iconId);
            }

            // add the button or buttons
            switch (buttons)
            {
                case Buttons.OK:
                    alert.SetPositiveButton("OK", (senderAlert, args) => { BroadcastResult(Result.OK); });
                    break;
                case Buttons.OKCancel:
                    alert.SetPositiveButton("OK", (senderAlert, args) => { BroadcastResult(Result.OK); });
                    alert.SetNegativeButton("Cancel", (senderAlert, args) => { BroadcastResult(Result.Cancel); });
                    break;
                case Buttons.RetryCancel:
                    alert.SetPositiveButton("Retry", (senderAlert, args) => { BroadcastResult(Result.Retry); });
                    alert.SetNegativeButton("Cancel", (senderAlert, args) => { BroadcastResult(Result.Cancel); });
                    break;
                case Buttons.YesNo:
                    alert.SetPositiveButton("Yes", (senderAlert, args) => { BroadcastResult(Result.Yes); });
                    alert.SetNegativeButton("No", (senderAlert, args) => { BroadcastResult(Result.No); });
                    break;
                // AlertDialog offers one positive, one negative and one neutral button, so the
                // third choice, Cancel, uses the neutral slot. A Buttons value outside these cases
                // adds no button.
                case Buttons.YesNoCancel:
                    alert.SetPositiveButton("Yes", (senderAlert, args) => { BroadcastResult(Result.Yes); });
                    alert.SetNegativeButton("No", (senderAlert, args) => { BroadcastResult(Result.No); });
                    alert.SetNeutralButton("Cancel", (senderAlert, args) => { BroadcastResult(Result.Cancel); });
                    break;
            }

            alert.Show();
        }

        /// <summary>
        /// Handlers always receive null as sender, so they can't use it to find the box.
        /// </summary>
        private void BroadcastResult(Result result)
        {
            if (OnMessageBoxClosed != null)
                OnMessageBoxClosed(null, result);
        }
    }
}
