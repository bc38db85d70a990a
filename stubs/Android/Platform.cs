// Stand-in for Android's graphics, OS, speech, URI, manifest and resource constants: plain
// replacements written from My Stuff's calls.
using System;
using System.IO;
using Android.Content;
using Android.StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string WriteContacts = "android.permission.WRITE_CONTACTS";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string Internet = "android.permission.INTERNET";
        }
    }

    public static class Resource
    {
        public static class Id { public const int Home = 16908332; }
        public static class Layout { public const int SimpleListItem1 = 17367043; public const int SimpleSpinnerDropDownItem = 17367049; }
        public static class Attribute { public const int StatePressed = 16842919; }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        private Color(int argb) { _argb = argb; }

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha << 24 | red << 16 | green << 8 | blue);
        public static Color Rgb(int red, int green, int blue) => Argb(255, red, green, blue);

        /// <summary>#RRGGBB, #AARRGGBB, or a colour name; anything else throws.</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9))
            {
                var value = Convert.ToUInt32(colorString.Substring(1), 16);
                return new Color((int)(colorString.Length == 7 ? value | 0xFF000000 : value));
            }
            // Any known .NET colour name is accepted here, a wider set than the few names
            // Android's parseColor knows.
            var named = System.Drawing.Color.FromName(colorString);
            if (!named.IsKnownColor) { throw new ArgumentException("Unknown color"); }
            return new Color(named.ToArgb());
        }

        public static Color Black => Named(System.Drawing.Color.Black);
        public static Color White => Named(System.Drawing.Color.White);
        public static Color Maroon => Named(System.Drawing.Color.Maroon);
        public static Color LightBlue => Named(System.Drawing.Color.LightBlue);
        public static Color LightGray => Named(System.Drawing.Color.LightGray);
        public static Color Transparent => Named(System.Drawing.Color.Transparent);

        private static Color Named(System.Drawing.Color color) => new Color(color.ToArgb());

        public static explicit operator int(Color color) => color._argb;
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { SrcIn = 5, SrcAtop = 9, Multiply = 13 }
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, UnderlineText = 8 }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path)
        {
            if (!File.Exists(mgr.PathOf(path))) { throw new Java.Lang.Throwable("Font asset not found " + path); }
            return new Typeface();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// Colour filters are dropped in this stub.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public Drawable Mutate() => this;
        /// <summary>
        /// Each call gives a new state, and its NewDrawable gives a plain Drawable, whereas
        /// Android's constant state makes a drawable of the same kind and look.
        /// </summary>
        public ConstantState GetConstantState() => new ConstantState();

        public class ConstantState : Java.Lang.Object
        {
            public Drawable NewDrawable() => new Drawable();
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { }
    }

    public class StateListDrawable : Drawable
    {
        public void AddState(int[] stateSet, Drawable drawable) { }
    }
}

namespace Android.OS
{
    public interface IBinder { }

    public sealed class Bundle : Java.Lang.Object { }

    public static class Build
    {
        public static string Manufacturer => "Android stand-in";
        public static string Model => "stand-in device";
        public static string Product => "standin";
        public static string Device => "standin";

        public static class VERSION
        {
            public static string Codename => "REL";
            public static string Release => "9";
            public static string Sdk => "28";
            public static int SdkInt => 28;
        }
    }

    public static class SystemClock
    {
        public static long UptimeMillis() => StandIn.Device.UptimeMillis;
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(StandIn.Device.ExternalStorage);
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Ends the app in the host; never the host's own process.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid()) { StandIn.Device.EndApp(); }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private Uri(string uri) { Value = uri; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => new Uri(baseUri.ToString().TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment));
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Success = 0, Error = -1 }
    public enum LanguageAvailableResult { Available = 0 }
    public enum QueueMode { Flush = 0, Add = 1 }

    /// <summary>Has no voice: Speak prints the text.</summary>
    public class TextToSpeech : Java.Lang.Object
    {
        /// <summary>
        /// Init always reports Success here, posted to run later on the device, whereas Android
        /// reports Error when the engine fails to start.
        /// </summary>
        public TextToSpeech(Context context, IOnInitListener listener) { Device.Post(() => listener.OnInit(OperationResult.Success)); }

        /// <summary>
        /// Every locale counts as available in this stub, whereas Android reports what the engine
        /// really supports.
        /// </summary>
        public LanguageAvailableResult IsLanguageAvailable(Java.Util.Locale loc) => LanguageAvailableResult.Available;
        public LanguageAvailableResult SetLanguage(Java.Util.Locale loc) => LanguageAvailableResult.Available;

        public OperationResult Speak(string text, QueueMode queueMode, OS.Bundle parameters, string utteranceId)
        {
            Device.Print("speech: " + text);
            return OperationResult.Success;
        }

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }
    }
}
