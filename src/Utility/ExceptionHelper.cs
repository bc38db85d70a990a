/*
 * Adds an extension that joins the messages of an exception and all its inner exceptions, one per
 * line, skipping empty messages.
 */
using System;

namespace MyStuff.Utility
{
    internal static class ExceptionHelper
    {
        // recurse the inner exceptions to get the full text of an exception
        public static string GetFullMessage(this Exception ex)
        {   
            string message = string.Empty;
            
            while (ex != null)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    message += Environment.NewLine + ex.Message;
                }
                ex = ex.InnerException;
            }

            message = message.Trim();
            // For "Load failed" with an inner "Disk full." the result is "Load failed", a newline,
            // then "Disk full.", and no period is added. If no message is found, the result is
            // ".".
            if (!message.EndsWith("."))
                message += ".";

            return message.Trim();
        }
    }
}
