/*
 * Carries an operation's outcome as event arguments: Success starts true, and SetException sets it
 * false and keeps the exception. Error turns that exception's message into trimmed text ending in
 * a period, or an empty string when none is set.
 */
using System;

namespace MyStuff
{
  public class MyStuffServiceResponse<T> : EventArgs
  {
    public MyStuffServiceResponse()
    {
      Success = true;
    }

    public bool Success { get; private set; }

    public Exception Exception { get; private set; }

    public string Error
    {
      get
      {
        string error = Exception == null ? string.Empty : Exception.Message;

        if (error != string.Empty)
        {
          error = error.Trim();

          if (!error.EndsWith("."))
          {
            error += ".";
          }
        }

        return error;
      }
    }

    public T Result { get; set; }

    public void SetException(Exception ex)
    {
      Success = false;
      Exception = ex;
    }
  }
}
