/*
 * Converts between hex colour text and Android Color values. FromHex strips an optional '#', reads
 * red, green and blue from the first three digit pairs, and reads alpha from a fourth pair when
 * present, otherwise using opaque 255. ToHex formats the channels through resource-held format
 * strings. Every other method forwards unchanged to one of these two.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Runtime;

internal static class HexColorConverter
{
	public static Color FromHex(string hex, Color fallback)
	{
		// Only null falls back; text of any length other than six or eight, after a leading '#' as
		// the other generation writes it, throws.
		if (hex == null)
			return fallback;
		if (hex.StartsWith("#"))
			hex = hex.Substring(1);
		// The length check runs after the '#' is removed, so "#FF8000" counts as six digits.
		// Right-length text with non-hex digits still throws, from byte.Parse.
		if (hex.Length != 6 && hex.Length != 8)
			throw new ArgumentException(ResourceText.GetString(854784), ResourceText.GetString(854246));
		byte red;
		red = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
		byte green;
		green = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
		byte blue;
		blue = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
		byte alpha;
		// For example, "FF800080" gives alpha 0x80 = 128, while "FF8000" gives 255.
		alpha = hex.Length == 8 ? byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber) : (byte)255;
		return new Color(red, green, blue, alpha);
	}
	public static string ToHex(Color color)
	{
		// Only a colour with alpha below 255 gets the four-value format; opaque colours are
		// formatted from red, green and blue alone.
		if (color.A != 255)
			return string.Format(ResourceText.GetString(854232), color.R, color.G, color.B, color.A);
		return string.Format(ResourceText.GetString(854211), color.R, color.G, color.B);
	}

	// The other names the colour screens call these two by.
	public static Color ParseColor(string hex, Color fallback) => FromHex(hex, fallback);
	public static Color ParseColour(string hex, Color fallback) => FromHex(hex, fallback);
	public static Color ColorStringToColor(string hex, Color fallback) => FromHex(hex, fallback);
	public static Color ConvertStringToColor(string hex, Color fallback) => FromHex(hex, fallback);
	public static Color GetColour(string hex, Color fallback) => FromHex(hex, fallback);
	public static Color ConvertHex(string hex, Color fallback) => FromHex(hex, fallback);
	public static Color ToColor(string hex, Color fallback) => FromHex(hex, fallback);
	public static Color ToAndroidColor(string hex, Color fallback) => FromHex(hex, fallback);
	public static Color ClampColour(string hex, Color fallback) => FromHex(hex, fallback);
	public static Color ShadeColor(string hex, Color fallback) => FromHex(hex, fallback);
	public static string ColorToString(Color color) => ToHex(color);
	public static string StringFromColor(Color color) => ToHex(color);
	public static string ConvertColorToString(Color color) => ToHex(color);
	public static string ToHexString(Color color) => ToHex(color);
	public static string ToRGBHex(Color color) => ToHex(color);
}
