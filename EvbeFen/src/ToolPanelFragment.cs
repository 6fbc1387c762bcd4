/*
 * Keeps a tool panel's button text and enabled state, status text and panel selection in fields,
 * and copies them to the views whenever those views exist. The setters may run before OnCreateView
 * or after the views are gone, so the fields are the real state. OnCreateView restores the fields
 * from the Bundle when one is given and reapplies them to the new views. OnSaveInstanceState
 * writes the same four values under the same keys.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Exception = System.Exception;
using Fragment = AndroidX.Fragment.App.Fragment;

internal class ToolPanelFragment : Fragment
{
	/// <summary>
	/// Empty defaults mean a first creation with no saved state shows blank button and status text.
	/// </summary>
	private System.String _buttonText = "";

	private Android.Widget.Button _button;

	private System.String _statusText = "";

	private Android.Widget.TextView _statusTextView;

	private Android.Views.View _firstLayout;

	private Android.Views.View _contentLayout;

	private Android.Views.View _thirdLayout;

	private Android.Views.View _messageLayout;

	private System.Boolean _buttonEnabled;

	/// <summary>
	/// 1 to 4 select which single panel is shown, and any other value hides all four. The default
	/// of 0 therefore starts with every panel hidden.
	/// </summary>
	private System.Int32 _viewState;

	public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
	{
		var view = inflater.Inflate(Resource.Layout.TuningFileDetailLayout, container, false);
		_button = view.FindViewById<Button>(Resource.Id.btnClose);
		_statusTextView = view.FindViewById<TextView>(Resource.Id.c73a25);
		_firstLayout = view.FindViewById(Resource.Id.c73a12);
		_contentLayout = view.FindViewById(Resource.Id.layoutContent);
		_thirdLayout = view.FindViewById(Resource.Id.c73a27);
		_messageLayout = view.FindViewById(Resource.Id.layoutMessage);
		_button.Click += OnButtonClick;
		// The Bundle is non-null only when the fragment is being recreated, so fresh fields are
		// overwritten only in that case.
		if (savedInstanceState != null)
		{
			_buttonText = savedInstanceState.GetString(ResourceText.GetString(852724));
			_buttonEnabled = savedInstanceState.GetBoolean(ResourceText.GetString(859398));
			_statusText = savedInstanceState.GetString(ResourceText.GetString(859409));
			_viewState = savedInstanceState.GetInt(ResourceText.GetString(859402));
		}

		// Applies restored values, or values stored by setter calls made before the views existed.
		UpdateButton(_buttonText, _buttonEnabled);
		SetStatusText(_statusText);
		ApplyViewState(_viewState);
		return view;
	}

	public override void OnSaveInstanceState(Bundle outState)
	{
		base.OnSaveInstanceState(outState);
		// These keys must match those read in OnCreateView, or the values are lost on recreation.
		outState.PutString(ResourceText.GetString(852724), _buttonText);
		outState.PutBoolean(ResourceText.GetString(859398), _buttonEnabled);
		outState.PutString(ResourceText.GetString(859409), _statusText);
		outState.PutInt(ResourceText.GetString(859402), _viewState);
	}

	public void UpdateButton(String text, Boolean enabled)
	{
		_buttonText = text;
		_buttonEnabled = enabled;
		// The button is null before OnCreateView; the values stay in the fields and are applied
		// there.
		if (_button != null)
		{
			_button.Text = (text);
			_button.Enabled = enabled;
		}
	}

	public void SetStatusText(String text)
	{
		_statusText = text;
		if (_statusTextView != null)
		{
			_statusTextView.Text = (text);
		}
	}

	public void ApplyViewState(System.Int32 viewState)
	{
		_viewState = viewState;
		// All four layouts are assigned together in OnCreateView, so checking one tells whether
		// the views exist.
		if (_firstLayout != null)
		{
			// Example: 3 shows only _thirdLayout, while 0 or 5 hide all four. Invisible still
			// keeps the space of the hidden panels in the layout.
			switch (viewState)
			{
				case 1:
					_firstLayout.Visibility = ViewStates.Visible;
					_contentLayout.Visibility = ViewStates.Invisible;
					_thirdLayout.Visibility = ViewStates.Invisible;
					_messageLayout.Visibility = ViewStates.Invisible;
					break;
				case 2:
					_firstLayout.Visibility = ViewStates.Invisible;
					_contentLayout.Visibility = ViewStates.Visible;
					_thirdLayout.Visibility = ViewStates.Invisible;
					_messageLayout.Visibility = ViewStates.Invisible;
					break;
				case 3:
					_firstLayout.Visibility = ViewStates.Invisible;
					_contentLayout.Visibility = ViewStates.Invisible;
					_thirdLayout.Visibility = ViewStates.Visible;
					_messageLayout.Visibility = ViewStates.Invisible;
					break;
				case 4:
					_firstLayout.Visibility = ViewStates.Invisible;
					_contentLayout.Visibility = ViewStates.Invisible;
					_thirdLayout.Visibility = ViewStates.Invisible;
					_messageLayout.Visibility = ViewStates.Visible;
					break;
				default:
					_firstLayout.Visibility = ViewStates.Invisible;
					_contentLayout.Visibility = ViewStates.Invisible;
					_thirdLayout.Visibility = ViewStates.Invisible;
					_messageLayout.Visibility = ViewStates.Invisible;
					break;
			}
		}
	}

	/// <summary>
	/// The cast expects the host activity to be TpmsToolActivity. Any other host throws
	/// InvalidCastException.
	/// </summary>
	private void OnButtonClick(System.Object sender, System.EventArgs e)
	{
		((TpmsToolActivity) Activity).StopMonitoring();
	}
}
