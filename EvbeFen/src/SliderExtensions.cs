/*
 * Attaches a change listener to a Material Slider by looking up addOnChangeListener on BaseSlider
 * through Java reflection and invoking it with a wrapper. The wrapper forwards each value change
 * to an IColorPickerView. A null view throws ArgumentNullException, and a missing method throws
 * MissingMethodException.
 */
using System;
using System.Linq;
using Google.Android.Material.Slider;
using Java.Lang.Reflect;
using SkiaSharp;
using AndroidX.AppCompat.Widget;
using EvbeFen.Android.Viewtiful;
using Class = Java.Lang.Class;

static class SliderExtensions
{
	public static void AddValueChangeListener(
		this Slider slider,
		IColorPickerView view)
	{
		if (view == null)
		{
			throw new ArgumentNullException(nameof(view));
		}

		// The first declared method with this name is taken, without checking its parameter types.
		Method? method = Class
			.ForName(
				"com.google.android.material.slider.BaseSlider")
			!.GetDeclaredMethods()
			.FirstOrDefault(
				declaredMethod => declaredMethod.Name is
					"addOnChangeListener");
		if (method is null)
		{
			throw new MissingMethodException(
				"com.google.android.material.slider.BaseSlider",
				"addOnChangeListener");
		}

		method.Invoke(
			slider,
			new SliderChangeListener(view));
	}

	sealed class SliderChangeListener : Java.Lang.Object,
		IBaseOnChangeListener
	{
		public SliderChangeListener(
			IColorPickerView view)
		{
			_view = view;
		}

		public void OnValueChange(
			Java.Lang.Object slider,
			float                 value,
			bool                  fromUser)
		{
			// The listener receives the slider as a Java object, so it is cast back to Slider
			// before forwarding.
			_view.OnSliderValueChanged(
				(Slider)slider,
				value,
				fromUser);
		}

		readonly IColorPickerView _view;
	}
}
