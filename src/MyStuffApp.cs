/*
 * Sets up process-wide behaviour when the app starts: a static application context, a certificate
 * validation callback for .NET networking, and handlers for uncaught exceptions. Managed unhandled
 * exceptions are written by WriteErrorLogFile to a text log on external storage. They are then
 * marked handled and announced with a toast that names the file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Java.IO;
using Math = Java.Lang.Math;

namespace MyStuff
{
    [Application]
    internal class MyStuffApp : Android.App.Application
    {
        #region Construction

        /// <summary>
        /// Both constructors publish the instance through AppContext; the IntPtr form is the one
        /// the runtime uses when it builds the managed object for an existing Java instance.
        /// </summary>
        public MyStuffApp()
        {
            AppContext = this;
        }

        public MyStuffApp(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            AppContext = this;
        }

        #endregion

        /// <summary>
        /// Static, so any class can reach the application context without a Context of its own; it
        /// stays null until the application object is constructed.
        /// </summary>
        public static Context AppContext { get; private set; }

        public static string AppTitle => "My Stuff";

        public static Color BackgroundColor => Color.ParseColor("#B58B4D");

        public override void OnCreate()
        {
            base.OnCreate();

            Initialize();
        }

        private void Initialize()
        {
            // Accepts a server certificate only when the platform reported no SSL policy errors;
            // this handler is added alongside any already registered.
            ServicePointManager.ServerCertificateValidationCallback += (o, cert, chain, errors) =>
            {
                return errors == SslPolicyErrors.None;
            };

            AndroidEnvironment.UnhandledExceptionRaiser += HandleUncaughtException;
            // The new Java-level handler is given the previous default handler when it is
            // installed.
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new Utility.UncaughtExceptionHandler(Java.Lang.Thread.DefaultUncaughtExceptionHandler);
        }

        private void HandleUncaughtException(object sender, RaiseThrowableEventArgs e)
        {
            // Save the error to a log file
            string errorFile = WriteErrorLogFile(e.Exception);

            // Finish up
            e.Handled = true;

            // Handled is set before the toast, so the runtime treats the exception as handled, and
            // the toast shows the full path returned by WriteErrorLogFile.
            string message = $"{AppTitle} encountered an error. Please view the {AppTitle} error log file {errorFile}.";

            Toast.MakeText(ApplicationContext, message, ToastLength.Long).Show();
        }

        /// <summary>
        /// Public and static so other code can write a log without going through the handler; it
        /// returns the path of the file written.
        /// </summary>
        public static string WriteErrorLogFile(System.Exception ex)
        {
            const string email = "support@errors.example";

            // This time appears in the header, while the filename below reads the clock again.
            DateTime dtNow = DateTime.Now;

            string strError = string.Format("{0} Android Error Log generated at {1} {2}", AppTitle, dtNow.ToShortDateString(), dtNow.ToLongTimeString());
            strError += $"\nPlease email this file to {email}.  Thank you!";
            strError += "\n\n";

            strError += "---- Start of error log ----\n";

            strError += "\nSoftware Version";
            strError += "\n================";
            strError += "\nMyStuff " + Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
            strError += "\n";
            strError += "\nPlatform";
            strError += "\n========";
            strError += "\nComputer: " + string.Format("{0} {1} {2}", Android.OS.Build.Manufacturer, Android.OS.Build.Product, Android.OS.Build.Model);
            strError += "\nOS: " + string.Format("Android {0} Release {1} SDK {2}", Android.OS.Build.VERSION.Codename, Android.OS.Build.VERSION.Release, Android.OS.Build.VERSION.Sdk);
            // Uptime is time since boot excluding deep sleep, so 90061000 ms prints as 1.01:01:01
            // (days.hours:minutes:seconds).
            strError += "\nUptime: " + TimeSpan.FromMilliseconds(SystemClock.UptimeMillis()).ToString();
            strError += "\n";
            strError += "\nError";
            strError += "\n=====";
            strError += "\n" + Utility.ExceptionHelper.GetFullMessage(ex);
            strError += "\n";
            strError += "\nStack Trace";
            strError += "\n===========";
            strError += "\n" + ex.StackTrace;
            strError += "\n";
            strError += "\n---- End of error log ----";
            strError += "\n";

            // Get the app's folder on the device's external storage
            Java.IO.File externalStorageDir = Android.OS.Environment.ExternalStorageDirectory;
            // Logs go in a MyStuff folder under the external storage root, and GetFullPath
            // normalises the combined path.
            string strFilename = System.IO.Path.Combine(externalStorageDir.AbsolutePath, "MyStuff");
            strFilename = System.IO.Path.GetFullPath(strFilename);

            // Get the filename
            strFilename = System.IO.Path.Combine(strFilename, string.Format("MyStuffError_{0}.txt", System.DateTime.Now.ToString("yyyy-MM-dd-HHmmss")));

            // Write out the file
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(strFilename)))
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(strFilename));
            // The directory is created first because WriteAllText does not create folders; a file
            // with the same second-resolution name is overwritten.
            System.IO.File.WriteAllText(strFilename, strError);

            return strFilename;
        }
    }
}
