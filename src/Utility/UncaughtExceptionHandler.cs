/*
 * Implements the Java uncaught exception handler. For each uncaught exception it writes a text
 * report to a timestamped file in a Flightly folder under external storage, then passes the thread
 * and throwable on to the wrapped default handler. The report holds device build details, the full
 * message chain from GetFullMessage and the stack trace. Any failure while writing the report is
 * swallowed, so the default handler still runs.
 */
using Android.OS;
using Java.Lang;
using System;
using System.Collections.Generic;

namespace MyStuff.Utility
{
    // for debugging purposes, this helper class reroutes the uncaught exception
    // to write a log file on the SD card
    internal class UncaughtExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        /// <summary>
        /// Supplied at construction and called unconditionally after every report, so it must not
        /// be null.
        /// </summary>
        private Java.Lang.Thread.IUncaughtExceptionHandler _defaultHandler;
        private Thread _thread;
        /// <summary>
        /// The thread and throwable are kept in fields so the default handler call after the try
        /// can pass them on.
        /// </summary>
        private Throwable _throwable;

        public UncaughtExceptionHandler(Java.Lang.Thread.IUncaughtExceptionHandler defaultHandler)
        {
            _defaultHandler = defaultHandler;
        }

        public void UncaughtException(Thread t, Throwable e)
        {
            try
            {
                _thread = t;
                _throwable = e;

                var sdPath = Android.OS.Environment.ExternalStorageDirectory;
                var path = System.IO.Path.Combine(sdPath.AbsolutePath, "Flightly");
                // The timestamp is precise only to the second, so two crashes in the same second
                // share a name and the later report overwrites the earlier.
                var file = System.IO.Path.Combine(path, $"FlightlyError_{System.DateTime.Now.ToString("yyyy-MM-dd-HHmmss")}.txt");

                var deviceInfo = string.Empty;
                deviceInfo += "OS version: " + Build.VERSION.Release + "\n";
                deviceInfo += "API level: " + Build.VERSION.SdkInt.ToString() + "\n";
                deviceInfo += "Manufacturer: " + Build.Manufacturer + "\n";
                deviceInfo += "Device: " + Build.Device + "\n";
                deviceInfo += "Model: " + Build.Model + "\n";
                deviceInfo += "Product: " + Build.Product + "\n\n";

                // Gives a .NET Exception for the Java throwable, so GetFullMessage and StackTrace
                // can be used on it.
                var ex = Throwable.ToException(e);
                
                var now=System.DateTime.Now;
                string msg = $"Flightly Error Report, created {now.ToShortDateString()} {now.ToShortTimeString()}\n" +
                    $"Please email this file to support@mystuff.example.  Thanks!\n\n";
                msg += "Device Information\n";
                msg += "------------------\n";
                msg += deviceInfo;
                msg += "Message\n";
                msg += "-------\n";
                msg += ex.GetFullMessage() + "\n";
                msg += "Stack trace\n";
                msg += "-----------\n";
                msg += ex.StackTrace;
                msg += "\n\n(End of error report)";

                //  create folder if it doesn't exist
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);

                // File.WriteAllText doesn't create missing folders, which is why the directory
                // check comes first; it replaces any existing file with the same name.
                System.IO.File.WriteAllText(file, msg);
            }
            catch { }

            // call the default exception handler (terminates the app)
            _defaultHandler.UncaughtException(_thread, _throwable);
        }

        private void MessageBox_OnMessageBoxClosed(object sender, MessageBox.Result e)
        {
            var msgbox = (MessageBox)sender;
            msgbox.OnMessageBoxClosed -= MessageBox_OnMessageBoxClosed;

            // call the default exception handler (terminates the app)
            _defaultHandler.UncaughtException(_thread, _throwable);
        }
    }
}
