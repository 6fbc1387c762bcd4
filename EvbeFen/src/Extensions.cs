/*
 * Extension helpers fall into two groups. One re-binds a single visible ListView row through its
 * adapter. The others resolve theme attributes to colors or pixel dimensions through shared core
 * methods, which return a supplied default or throw ArgumentException when the attribute does not
 * resolve.
 */
using System;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android;
using Android.Widget;

/// <summary>
/// List view extensions.
/// </summary>
static class ListViewExtensions
{
	public static void RefreshListItem(this ListView listView, int position)
	{
		var first = listView.FirstVisiblePosition;
		var last = listView.LastVisiblePosition;
		// Rows outside the visible range have no child view, so there is nothing to refresh.
		if (position < first || position > last) return;
		// Child indexes count from the first visible row, not from the start of the adapter.
		var child = listView.GetChildAt(position - first);
		// The existing row is passed as convertView and the returned view is discarded, so the row
		// changes only if the adapter updates the view it was given.
		listView.Adapter.GetView(position, child, listView);
	}
}

/// <summary>
/// Theme attribute resolution extensions.
/// </summary>
static class ThemeResolver
{
	/// <summary>
	/// Resolves the color value.
	/// </summary>
	/// <returns>The resolved color.</returns>
	/// <param name="theme">Theme.</param>
	/// <param name="resId">Resource ID.</param>
	public static Android.Graphics.Color ResolveColor(this Resources.Theme theme, int resId)
	{
		// Passing no default means an unresolved attribute throws instead of falling back.
		return ResolveColorCore(theme, resId, null);
	}
	
	public static Android.Graphics.Color ResolveColorOrDefault(this Resources.Theme theme, int resId, Android.Graphics.Color defaultColor)
	{
		return ResolveColorCore(theme, resId, new Android.Graphics.Color?(defaultColor));
	}
	
	static Android.Graphics.Color ResolveColorCore(Resources.Theme theme, int resId, Android.Graphics.Color? defaultColor)
	{
		if (theme == null)
			throw new ArgumentNullException("theme");

		var typedValue = new TypedValue();
		// Passing true for resolveRefs makes the attribute follow references to their final value.
		if (!theme.ResolveAttribute(resId, typedValue, /*resolveRefs:*/true))
		{
			if (defaultColor != null)
				return (Android.Graphics.Color)defaultColor;
			throw new ArgumentException(null, "resId");
		}

		// An inline color literal keeps its ARGB value in Data; any other type is treated as a
		// reference to a color resource, which is loaded by its ResourceId.
		if (typedValue.Type >= DataType.FirstColorInt && typedValue.Type <= DataType.LastColorInt)
		{
			return new Android.Graphics.Color(typedValue.Data);
		}
		else if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
		{
			#pragma warning disable CA1416
				return theme.Resources.GetColor(typedValue.ResourceId, theme);
			#pragma warning restore CA1416
		}
		else
		{
			#pragma warning disable CS0618
				return theme.Resources.GetColor(typedValue.ResourceId);
			#pragma warning restore CS0618
		}
	}
	
	public static float ResolveDimension(this Resources.Theme theme, int resId)
	{
		return ResolveDimensionCore(theme, resId, null);
	}
	
	public static float ResolveDimensionOrDefault(this Resources.Theme theme, int resId, float defaultValue)
	{
		return ResolveDimensionCore(theme, resId, new float?(defaultValue));
	}
	
	static float ResolveDimensionCore(Resources.Theme theme, int resId, float? defaultValue)
	{
		if (theme == null)
			throw new ArgumentNullException("theme");

		var typedValue = new TypedValue();
		if (!theme.ResolveAttribute(resId, typedValue, /*resolveRefs:*/true))
		{
			if (defaultValue != null)
				return (float)defaultValue;
			throw new ArgumentException(null, "resId");
		}

		if (typedValue.Type == DataType.Dimension)
		{
			// An inline dimension is converted to pixels using the display metrics; any other type
			// is loaded as a dimension resource by its ResourceId.
			return typedValue.GetDimension(theme.Resources.DisplayMetrics);
		}
		return theme.Resources.GetDimension(typedValue.ResourceId);
	}
}
