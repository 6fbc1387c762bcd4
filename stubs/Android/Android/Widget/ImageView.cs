// Stand-in of Android.Widget.ImageView: remembers what it shows; nothing is drawn.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int ImageResource { get; private set; }
        public Android.Graphics.Bitmap ImageBitmap { get; private set; }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public ScaleType CurrentScaleType { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; ImageBitmap = null; Drawable = null; }
        public void SetImageBitmap(Android.Graphics.Bitmap bm) { ImageBitmap = bm; ImageResource = 0; Drawable = null; }
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) { Drawable = drawable; ImageResource = 0; ImageBitmap = null; }
        public void SetScaleType(ScaleType scaleType) => CurrentScaleType = scaleType;
        public Android.Graphics.Color? ColorFilter { get; private set; }
        public void SetColorFilter(Android.Graphics.Color color) => ColorFilter = color;

        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType(string name) { this.name = name; }
            readonly string name;
            public static readonly ScaleType Center = new ScaleType("CENTER"), CenterCrop = new ScaleType("CENTER_CROP"),
                CenterInside = new ScaleType("CENTER_INSIDE"), FitCenter = new ScaleType("FIT_CENTER"), FitXy = new ScaleType("FIT_XY");
            public override string ToString() => name;
        }
    }
}
