/*
 * Styling helpers for Android views: they set text and background colors, add a darkened pressed
 * state to image buttons, and underline text.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using System;

namespace MyStuff.Utility
{
    internal static class ButtonHelper
    {
        public static void SetColors(Android.Views.View buttonOrTextView, Color foreColor, Color backColor)
        {
            // Button is tested first because Button derives from TextView; in the other order a
            // button would get only its text color.
            if (buttonOrTextView is Button)
            {
                // first set the text forecolor
                ((Button)buttonOrTextView).SetTextColor(foreColor);

                // now, given the forecolor, set the background color
                buttonOrTextView.Background.SetColorFilter(backColor, PorterDuff.Mode.Multiply);
            }
            else if (buttonOrTextView is TextView)
            {
                // set the text forecolor
                ((TextView)buttonOrTextView).SetTextColor(foreColor);
            }
        }

        public static void AddClickEffect(ImageButton button)
        {
            var normal = button.Background;
            // This copy is made from the constant state and then mutated, so its color filter
            // doesn't spread to the normal background that shares that state.
            var pressed = button.Background.GetConstantState().NewDrawable();
            pressed.Mutate();
            // Black at alpha 50 of 255 is drawn over the drawable's own pixels, which slightly
            // darkens it while pressed.
            pressed.SetColorFilter(Color.Argb(50, 0, 0, 0), PorterDuff.Mode.SrcAtop);

            var sld = new StateListDrawable();
            sld.AddState(new int[] { Android.Resource.Attribute.StatePressed }, pressed);
            // StateListDrawable uses the first matching entry, and the empty state set matches
            // every state, so this entry must be added after the pressed one.
            sld.AddState(new int[] { }, normal);

            button.SetBackgroundDrawable(sld);
        }

        public static void Underline(TextView textView)
        {
            // Assigns the flags rather than adding them, so any other paint flags already set are
            // cleared.
            textView.PaintFlags = PaintFlags.UnderlineText | PaintFlags.AntiAlias;
        }
    }
}
