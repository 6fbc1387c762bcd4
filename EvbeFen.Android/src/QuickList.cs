using System;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace EvbeFen.Android
{
    public static class QuickList
    {
        /// <summary>
        /// Uses a theme attribute's drawable as the overscroll footer, with a fixed grey fallback
        /// when the theme lacks it.
        /// </summary>
        public static void ConfigureGrouped(ListView listView)
        {
            ColorDrawable colorDrawable = new ColorDrawable(new global::Android.Graphics.Color(224, 224, 224));
            listView.OverscrollFooter = GetDrawableFromAttribute(listView.Context.Theme, 16843284, colorDrawable);
        }
        
        /// <summary>
        /// Resolves the attribute, then loads its drawable; the default applies only when
        /// resolution fails.
        /// </summary>
        private static Drawable GetDrawableFromAttribute(Resources.Theme theme, int resId, Drawable defaultDrawable)
        {
            if (theme == null)
                throw new ArgumentNullException("theme");
            TypedValue outValue = new TypedValue();
            // Passing true resolves references, so ResourceId names the final resource.
            if (!theme.ResolveAttribute(resId, outValue, true))
            {
                if (defaultDrawable != null)
                    return defaultDrawable;
                // With no default, an unresolved attribute throws instead of returning null.
                throw new ArgumentException("Attribute not found", "resId");
            }
            return theme.Resources.GetDrawable(outValue.ResourceId, theme);
        }
    }
}
