// Stand-in for the Java and Xamarin runtime types that My Stuff calls (Mono.Android's Java.* and
// Android.Runtime). Not Xamarin's code: a plain replacement written from the app's calls.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    /// <summary>Names the app's Resource class; the stand-in reads resource ids from it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Reset() { UnhandledExceptionRaiser = null; }

        /// <summary>True when a raiser handler marked the exception handled.</summary>
        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            try { UnhandledExceptionRaiser?.Invoke(null, args); }
            catch (Exception) { return false; }
            return args.Handled;
        }
    }
}

namespace Java.Lang
{
    public class Object
    {
        internal object Value;

        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public static implicit operator Object(string value) => value == null ? null : new Object { Value = value };
        public static implicit operator Object(int value) => new Integer(value);
        public static explicit operator int(Object value) => (int)value.Value;

        /// <summary>
        /// Without a value this gives the type's short name, whereas Java's Object.toString gives
        /// the class name and a hash code.
        /// </summary>
        public override string ToString() => Value?.ToString() ?? GetType().Name;
    }

    public sealed class Integer : Object
    {
        public Integer(int value) { Value = value; }
        public static Integer ValueOf(int value) => new Integer(value);
    }

    public interface ICharSequence { }

    /// <summary>Named by MyStuffApp's using alias.</summary>
    public static class Math { }

    public class Throwable : Exception
    {
        private readonly Exception _managed;

        public Throwable(string message) : base(message) { }
        private Throwable(Exception managed) : base(managed.Message, managed) { _managed = managed; }

        public static Throwable FromException(Exception e) => e as Throwable ?? new Throwable(e);
        public static Exception ToException(Throwable e) => e._managed ?? e;
    }

    public class Thread : Object
    {
        private static readonly Thread Main = new Thread();

        public interface IUncaughtExceptionHandler
        {
            void UncaughtException(Thread t, Throwable e);
        }

        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

        /// <summary>
        /// This stub always returns the same Thread object, whatever thread calls, whereas Java
        /// returns the calling thread.
        /// </summary>
        public static Thread CurrentThread() => Main;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language, string country) { Value = language + "_" + country; }
    }
}
