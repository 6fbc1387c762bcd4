/*
 * Draws a key/value list as a PNG image 480 pixels wide with SkiaSharp and returns the encoded
 * bytes. The image height comes from the row count. The background, one bar per row and a bottom
 * bar are drawn first, and two columns of text go on top. The bitmaps come from embedded assembly
 * resources, whose names are found by StringTable lookups.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Lang;
using SkiaSharp;

internal class TableImageRenderer
{
    public byte[] RenderTableImage(NameValueCollection dict, string deviceNameString)
    {
        // Size of the item displayed in the list
        var itemCount = (dict.Count + 2);
        var listItemSpacing = 32;

        var itemCellHeight = (float)listItemSpacing;
        var itemLead       = 25; // inset of the top row

        var listTopInset = 104;

        var listBottomInset = 96;

        // With 3 entries the height is 104 + 5 × 32 + 96 = 360 pixels.
        var height = listTopInset + ( (itemCount) * listItemSpacing) + listBottomInset;

        const int width = 480;
        var imgInfo = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);

        using (var surface = SKSurface.Create(imgInfo))
        {
            var canvas = surface.Canvas;
            // A Clear with no color leaves the canvas transparent, so unpainted areas come out
            // transparent in the PNG.
            canvas.Clear();

            using (SKBitmap backgroundBitmap = LoadBitmapResource(StringTable.GetString(140124)))
            {
                DrawBitmap(canvas, backgroundBitmap, 0, 0);
            }

            // Get the top and bottom graphic

            using (SKBitmap topBarBitmap = LoadBitmapResource(StringTable.GetString(140162)))
            {
                for (var i = 0; i < itemCount; i++)
                {
                    // The same bar bitmap is stamped once per row, spaced 32 pixels apart from y =
                    // 104.
                    DrawBitmap(canvas, topBarBitmap, 0, listTopInset + (i * listItemSpacing));
                }
            }

            using (SKBitmap bottomBarBitmap = LoadBitmapResource(StringTable.GetString(140250)))
            {
                // The bottom bar begins right below the last row. With 5 rows it sits at 104 + 160
                // = 264.
                DrawBitmap(canvas, bottomBarBitmap, 0, listTopInset + (itemCount * listItemSpacing));
            }

            using (var labelPaint = new SKPaint())
            using (var entryPaint = new SKPaint())
            {
                labelPaint.TextSize = 26;
                labelPaint.IsAntialias = true;
                labelPaint.Typeface = SKTypeface.FromFamilyName("Arial");
                labelPaint.Color = SKColors.LightGray;

                entryPaint.TextSize = labelPaint.TextSize;
                entryPaint.IsAntialias = labelPaint.IsAntialias;
                entryPaint.Color = SKColors.White;
                entryPaint.Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);

                for (var j = 0; j < itemCount; j++)
                {
                    // DrawText treats y as the text baseline, so the 25 pixel lead puts the text
                    // inside its 32 pixel row. Row 0 has its baseline at 129.
                    var rowY = listTopInset + (j * listItemSpacing) + itemLead;

                    string rowTitle = "";
                    string rowValue = "";

                    if (j < dict.Count)
                    {
                        rowTitle = dict.GetKey(j);
                        rowValue = dict[j];
                    }

                    // This check comes after the dict lookup, so the last row always shows the
                    // device name. With an empty collection, row 0 is blank and row 1 holds the
                    // name.
                    if (j == itemCount - 1)
                    {
                        rowTitle = "Selected PID";
                        rowValue = deviceNameString;
                    }

                    canvas.DrawText(rowTitle, 30, rowY, labelPaint);
                    // Values start 180 pixels right of the labels, at x = 210. Longer labels run
                    // into the value column because nothing clips them.
                    canvas.DrawText(rowValue, 30 + 180, rowY, entryPaint);
                }
            }

            // http://mono.github.io/SkiaSharp/docs/images/save-image/
            using (var snapShot = surface.Snapshot())
            using (var data = snapShot.Encode(SKEncodedImageFormat.Png, 100))
            using (var memstr = new MemoryStream())
            {
                // The PNG data is copied into a managed array, so the returned bytes stay valid
                // after the Skia objects are disposed.
                data.SaveTo(memstr);

                var dataWrite = memstr.ToArray();

                return dataWrite;
            }
        }
    }

    /// <summary>
    /// Looks up the resource by name in the executing assembly's manifest and decodes it into a
    /// bitmap.
    /// </summary>
    private static SKBitmap LoadBitmapResource(string resource)
    {
        // Skia page
        // https://stackoverflow.com/questions/37237384/how-to-load-assets-from-xamarin-android-to-skiasharp
        var assembly = Assembly.GetExecutingAssembly();

        var stream = assembly.GetManifestResourceStream(resource);

        using (var managedStream = new SKManagedStream(stream))
        {
            return SKBitmap.Decode(managedStream);
        }
    }

    static void DrawBitmap(SKCanvas canvas, SKBitmap bitmap, int x, int y)
    {
        // The target rectangle matches the bitmap's own size, so each bitmap is drawn unscaled
        // with its top-left corner at (x, y).
        canvas.DrawBitmap(bitmap, SKRect.Create(x, y, bitmap.Width, bitmap.Height));
    }
}
