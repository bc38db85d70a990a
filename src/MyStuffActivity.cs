/*
 * Base activity with helpers that derived activities share: text-to-speech, keyboard hiding, a
 * status banner, a progress bar and error reporting. The banner and the progress bar are found by
 * id in the layout the derived activity has set. When the id is missing, ShowStatusMessage falls
 * back to a toast and the other helpers do nothing. _tts stays null until InitializeTTS runs, so
 * Say does nothing before then. _busyLevel is left for derived classes to adjust.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Speech.Tts;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.IO;
using Java.Util;
using System.IO;

using MyStuff.Utility;

namespace MyStuff
    {
    public class MyStuffActivity : AppCompatActivity, TextToSpeech.IOnInitListener
        {
        #region fields

        public TextToSpeech _tts = null;
        protected int _busyLevel = 0;

        #endregion //fields

        public static Color StandardBlue { get { return Color.Rgb(22, 96, 187); } }

        #region protected methods

        protected override void OnCreate(Bundle savedInstanceState)
            {
            base.OnCreate(savedInstanceState);
            }

        public void OnInit([GeneratedEnum] OperationResult status)
            {
            }

        protected void InitializeTTS()
            {
            // The activity is both the context and the init listener, so OnInit receives the
            // engine's start-up status.
            _tts = new TextToSpeech(this, this);
            }

        protected void Say(string text, string language = "English")
            {
            if (_tts != null)
                {
                // US English is the default, used for "English" and for any name the switch does
                // not list. Names must match exactly, including case.
                Locale locale = new Locale("en", "US");

                switch (language)
                    {
                    case "French":
                        locale = new Locale("fr", "FR");
                        break;
                    case "German":
                        locale = new Locale("de", "DE");
                        break;
                    case "Italian":
                        locale = new Locale("it", "IT");
                        break;
                    }

                // Any available result (language, country or variant) switches language; otherwise
                // the engine keeps its current language and still speaks the text.
                if (_tts.IsLanguageAvailable(locale) >= LanguageAvailableResult.Available)
                    {
                    _tts.SetLanguage(locale);
                    }

                // Flush drops anything still queued or being spoken, so only the latest text is
                // heard.
                _tts.Speak(text, QueueMode.Flush, null, null);
                }
            }

        protected void HideKeyboard()
            {
            InputMethodManager inputMethodManager = GetSystemService(Context.InputMethodService) as InputMethodManager;

            View view = CurrentFocus;
            if (view == null)
                {
                // With nothing focused, a new View stands in so a window token can still be
                // passed.
                view = new View(this);
                }

            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
            }

        public enum StatusMessageType
            {
            Informational,
            Warning,
            Success,
            Failure
            }

        protected void ShowStatusMessage(StatusMessageType msgType, string message)
            {
            var textStatus = FindViewById<TextView>(Resource.Id.textViewStatus);
            // Layouts without the banner show a short toast instead, and the message type then has
            // no effect.
            if (textStatus == null)
                {
                Android.Widget.Toast.MakeText(this, message, ToastLength.Short).Show();
                return;
                }

            // Black is set first because only Success and Failure set white text, which would
            // otherwise carry over to later messages.
            textStatus.SetTextColor(Color.Black);

            switch (msgType)
                {
                case StatusMessageType.Informational:
                    textStatus.SetBackgroundColor(Color.LightBlue);
                    break;

                case StatusMessageType.Success:
                    textStatus.SetBackgroundColor(ColorHelper.Green);
                    textStatus.SetTextColor(Color.White);
                    break;

                case StatusMessageType.Warning:
                    textStatus.SetBackgroundColor(ColorHelper.Yellow);
                    break;

                case StatusMessageType.Failure:
                    textStatus.SetBackgroundColor(ColorHelper.Red);
                    textStatus.SetTextColor(Color.White);
                    break;
                }

            textStatus.Visibility = ViewStates.Visible;
            // Repeating the message already shown updates the colors but skips the text update and
            // the slide-in animation.
            if (textStatus.Text == message) { return; }
            textStatus.Text = message;
            // The banner starts one banner height lower and slides up into place over 200 ms, and
            // FillAfter keeps it at the end position. A banner not yet laid out has Height 0 and
            // does not move.
            var animate = new Android.Views.Animations.TranslateAnimation(0, 0, textStatus.Height, 0);
            animate.Duration = 200;
            animate.FillAfter = true;
            textStatus.StartAnimation(animate);
            }

        protected void HideStatusMessage()
            {
            var textStatus = FindViewById<TextView>(Resource.Id.textViewStatus);
            if (textStatus != null)
                {
                // Clearing the text makes the next ShowStatusMessage animate again, even with the
                // same message.
                textStatus.Text = string.Empty;
                textStatus.SetBackgroundColor(Color.Transparent);
                textStatus.Visibility = ViewStates.Gone;
                }
            }

        protected void ShowProgressBar(bool show)
            {
            var prog = FindViewById<ProgressBar>(Resource.Id.progressBar);
            if (prog != null)
                {
                // Invisible hides the bar but keeps its space, so the layout does not shift.
                prog.Visibility = show ? ViewStates.Visible : ViewStates.Invisible;
                }
            }

        protected void ReportException(Exception ex)
            {
            var err = ex.Message ?? string.Empty;
            // Adds a final period when missing: "Disk full" becomes "Disk full.". An empty message
            // stays empty.
            if (err != string.Empty && !err.EndsWith(".")) { err += "."; }

            ShowStatusMessage(StatusMessageType.Failure, err);

            var exFile = MyStuffApp.WriteErrorLogFile(ex);

            MessageBox mb = new MessageBox();
            // Runs whatever the dialog result is, and starts a send intent with the log file
            // attached as a stream.
            mb.OnMessageBoxClosed += (sender, mbResult) =>
                {
                var email = new Intent(Intent.ActionSend);
                email.SetType("text/plain");
                email.PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse("file://" + exFile));
                email.PutExtra(Intent.ExtraSubject, "MyStuff Error Log File");
                StartActivity(email);
                };

            // Only the file name, not the full path, appears in the dialog text.
            var filename = Path.GetFileName(exFile);
            err = string.Format("An unexpected internal error occured.\n\nPlease send the file {0} located in the MyStuff folder to support@contacts.example.\n\nThank you!", filename);
            mb.Show(this, err, "Uh oh!", false, MessageBox.Icon.Warning, MessageBox.Buttons.OK);
            }

        #endregion //protected methods
        }
    }
