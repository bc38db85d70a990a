/*
 * Provides the app's named colors: Grey is the platform light grey, and the semantic colors are
 * parsed from hex strings on every access through ParseColor.
 */
using Android.Graphics;

namespace MyStuff.Utility
{
    // Color guidelines: http://developer.android.com/guide/practices/ui_guidelines/color_themes.html

    internal static class ColorHelper
    {
        // neutral colors
        public static Color Grey { get { return Color.LightGray; } }

        // semantic colors
        public static Color Red { get { return ParseColor("#E0462D"); } }
        public static Color Yellow { get { return ParseColor("#F7BF2A"); } }
        public static Color Green { get { return ParseColor("#429e2e"); } }

        /// <summary>
        /// Wraps Color.ParseColor, which throws for a string it cannot parse.
        /// </summary>
        public static Color ParseColor(string htmlColor)
        {
            return Color.ParseColor(htmlColor);
        }
    }
}
