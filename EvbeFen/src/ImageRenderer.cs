/*
 * Renders a list of name-value pairs plus a status line into a PNG and returns its bytes. The
 * image is built from three embedded bitmaps: a top border, one body strip per row, and a bottom
 * border. It then writes two columns of text, with names in light-gray regular type and values in
 * white bold type. The row count, and so the image height, grows with the number of pairs, while
 * the width stays at 480 px.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using SkiaSharp;

internal class ImageRenderer
{
    public byte[] RenderPng(NameValueCollection values, string statusText)
    {
        // The rows run from 0 to Count+1: pairs fill rows 0 to Count-1, row Count stays blank as a
        // spacer, and the status goes in the last row, Count+1.
        int idxValueToHighlight = values.Count + 1;

        const int columnWidth1 = 180;
        const int width = 480;

        int count = values.Count + 2;
        // The height is a 104 px top border, plus 32 px per row, plus 96 px for the bottom border;
        // with 3 pairs that gives 5 rows and 104+160+96 = 360 px.
        int height = 104 + 32 * count + 96;

        using var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
        var canvas = surface.Canvas;

        canvas.Clear();

        using (var topBorderBmp = LoadResourceBitmap(ResourceText.GetString(869218)))
        {
            DrawBitmapAt(canvas, topBorderBmp, 0, 0);
        }

        using (var bodyBmp = LoadResourceBitmap(ResourceText.GetString(869183)))
        {
            // One 32 px body strip is tiled for each row, so every text row sits on its own strip.
            for (var b = 0; b < count; b++)
            {
                DrawBitmapAt(canvas, bodyBmp, 0, 104 + b * 32);
            }
        }

        using (var bottomBorderBmp = LoadResourceBitmap(ResourceText.GetString(869143)))
        {
            // The bottom border starts right after the last strip, in the 96 px the height keeps
            // for it.
            DrawBitmapAt(canvas, bottomBorderBmp, 0, 104 + count * 32);
        }

        using var paint1 = new SKPaint();
        using var paint2 = new SKPaint();
        paint1.TextSize = 26.0f; // Set text size in pixels
        paint2.TextSize = paint1.TextSize;

        paint1.Typeface = SKTypeface.FromFamilyName(
            familyName: ResourceText.GetString(868576), 	// family
            weight: SKFontStyleWeight.Normal, 	// weight 400, normal
            width: SKFontStyleWidth.Normal, 	// width 5, medium
            slant: SKFontStyleSlant.Upright); 	// upright

        paint1.IsAntialias = true;
        paint1.Color = SKColors.LightGray;

        paint2.Typeface = SKTypeface.FromFamilyName(
            familyName: ResourceText.GetString(868576), 	// family
            weight: SKFontStyleWeight.Bold, 	// weight 700, bold
            width: SKFontStyleWidth.Normal, 	// width 5, medium
            slant: SKFontStyleSlant.Upright); 	// upright

        paint2.IsAntialias = true;
        paint2.Color = SKColors.White;

        // The first baseline sits 25 px into the first strip, which starts at y=104.
        const int topOffset = 129;
        const int lineSpacing = 32;

        const int columnOffset1 = 30;
        // Values start at x=210, 180 px right of the name column.
        int columnOffset2 = columnOffset1 + columnWidth1;

        for (int b = 0; b < count; b++)
        {
            string linePlateText;
            string lineValueText;

            if (b < values.Count)
            {
                // Regular name-value data
                linePlateText = values.GetKey(b);
                lineValueText = values[b];
            }
            else if (b == idxValueToHighlight)
            {
                // Status line
                linePlateText = ResourceText.GetString(868573);
                lineValueText = statusText;
            }
            else
            {
                // This branch is reached only for the spacer row at index Count.
                linePlateText = "";
                lineValueText = "";
            }

            int y = topOffset + b * lineSpacing;

            canvas.DrawText(linePlateText, columnOffset1, y, paint1);
            canvas.DrawText(lineValueText, columnOffset2, y, paint2);
        }

        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        using var stream = new MemoryStream();
        data.SaveTo(stream);

        // Returns the encoded PNG file bytes for the whole surface.
        return stream.ToArray();
    }

    private static SKBitmap LoadResourceBitmap(string resourceName)
    {
        using var stream = new SKManagedStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName));
        return SKBitmap.Decode(stream);
    }

    private static void DrawBitmapAt(SKCanvas canvas, SKBitmap bitmap, int x, int y)
    {
        // The bitmap is drawn at its own pixel size, with no scaling.
        canvas.DrawBitmap(bitmap, SKRect.Create(x, y, bitmap.Width, bitmap.Height));
    }
}
