using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Views.Accessibility;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using EvbeFen.Android.Viewtiful;
using DrareTo;
using Java.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using static Android.Views.View;
using Encoding = System.Text.Encoding;

/// <summary>
/// The dashboard screen, including its page editing mode.
/// </summary>
internal partial class DashboardController : LocationLoggerBase<BlockWriter>, IDashboardHost
{
	/// <summary>
	/// Removes the views which represent a widget from the layout, and forgets the widget.
	/// </summary>
	/// <param name="entry">
	/// A <see cref="WidgetEntry"/> describing a widget.
	/// </param>
	void RemoveWidgetSlot(WidgetEntry entry)
	{
		// Remove views from content
		DashboardLayout.RemoveView(entry.Joypad);
		// The joypad mapping and the entry are dropped as well, so the widget no longer counts
		// toward its page.
		DashboardLayout.RemoveView(entry.View);

		// Destroy the joypad mapping
		bindingsByJoypad.Remove(entry.Joypad);

		// Remove from the collection of widget data
		widgetEntries.Remove(entry);
	}

	/// <summary>
	/// Rebuilds the page views and places the widgets of all pages.
	/// </summary>
	void RebuildPages()
	{
		var numPages = Dashboard.Pages.Length;

		// Set total content size
		SetPageContainerWidth(numPages);

		// Update the number of page markers
		pageIndicator.NumPages = numPages;

		// Reallocate the UI views for navigation
		PageImages = new Android.Widget.ImageView[numPages];

		for (int pageIndex = 0; pageIndex < numPages; ++pageIndex)
		{
			CreateImageView(pageIndex);
		}

		// Page images are updated only once every image view exists.
		UpdatePageImages();

		// Create dashboard page views.
		gridViews = new DashboardGridView[numPages];

		// Grid views are created before any widget is placed on a page.
		for (int pageIndex = 0; pageIndex < numPages; ++pageIndex)
		{
			// Setup screen UI
			CreateGridView(pageIndex);
		}

		var colors = Dashboard.Colors;

		// Place widgets of all pages
		for (int page = 0; page < numPages; page++)
		{
			foreach (var widget in Dashboard.Pages[page].Widgets)
			{
				CreateWidget(widget, page, colors);
			}
		}
	}

	void BeginEdit()
	{
		// Logging must stop before SetEditMode, which throws if the controller is still running.
		if (Controller.IsRunning)
		{
			StopLogging();
		}

		SetEditMode(true);

		RefreshSystemBars();
	}

	void EndEdit()
	{
		// Leaving edit mode trims the trailing empty pages first, so the saved layout does not
		// include them.
		SetEditMode(false);

		SaveDashboard();
		InitializeParams();
		// Logging resumes only after the layout is saved and the parameters are re-read.
		StartLogging();
	}

	/// <summary>
	/// Sets whether the dashboard edit UI is shown.
	/// </summary>
	/// <param name="select"><c>true</c> to show the edit user interface, else <c>false</c>.</param>
	public void SetEditMode(bool select)
	{
		// Repeating the current mode does nothing, so no second blank page is added and no trim
		// runs.
		if (select == IsCompact)
			return; // already in requested mode

		if (select)
		{
			if (Controller.IsRunning)
			{
				throw new InvalidOperationException(StringTable.GetString(110747));
			}
		}

		IsCompact = select;

		if (select)
		{
			CancelAutoHide();
		}

		// This must be cleared before ApplyEditVisibility, which reads it to decide whether the
		// top toolbar shows.
		isEditing = false;

		// Remove any joypad selection
		if (!select)
		{
			if (SelectedJoypad != null)
			{
				SelectedJoypad.Selected = false;
				SelectedJoypad = null;
			}
		}

		if (select)
			ResetInstrumentWidgets();

		// Entering edit mode appends a blank page to place widgets on; if it stays empty,
		// TrimPages removes it on exit.
		if (select)
		{
			// Extend scrollers to allow adding more pages
			AddPage();
		}
		else
		{
			// Drop empty pages at the end
			TrimPages();
		}

		ApplyEditVisibility(select);

		InvalidateOptionsMenu();
	}

	/// <summary>
	/// Adds a new page to <see cref="gridViews"/> and the page layout.
	/// </summary>
	void AddPage()
	{
		// PageCount grows first because the resizes and the new views below all use the new count.
		PageCount++;

		// Resize display layout
		SetPageContainerWidth(PageCount);
		pageIndicator.NumPages = PageCount;

		Array.Resize(ref PageImages, PageCount);
		CreateImageView(PageCount - 1);

		// Create a UI to display the contents of the new page.
		Array.Resize(ref gridViews, PageCount);
		CreateGridView(PageCount - 1);

		// Update tool pallette data.
		Dashboard.Pages = Dashboard.Pages.Append(new DashboardPage()).ToArray();
	}

	/// <summary>
	/// Removes the empty pages at the end from <see cref="gridViews"/> and the page layout.
	/// </summary>
	void TrimPages()
	{
		// If every page is empty this stays 0, so one page always remains.
		int lastPageIndex = 0;

		// Search for the last non-empty page, right to left
		for (int pageIndex = PageCount - 1; pageIndex >= 0; --pageIndex)
		{
			if (!IsPageEmpty(pageIndex))
			{
				lastPageIndex = pageIndex;
				break;
			}
		}

		// The number of pages we have to display when we've truncated the empty pages.
		int truncatedPageCount = lastPageIndex == -1 ? 1 : lastPageIndex + 1;

		// Remove the views and stored data of the truncated pages
		for (int pageIndex = lastPageIndex + 1; pageIndex < PageCount; pageIndex++)
		{
			RemoveImageView(pageIndex);
			BlockWriter.DeletePage(DashboardName, pageIndex);
			RemoveGridView(pageIndex);
		}

		// Resize display layout
		Array.Resize(ref PageImages, truncatedPageCount);
		Array.Resize(ref gridViews, truncatedPageCount);

		// Update pages
		SetPageContainerWidth(truncatedPageCount);
		pageIndicator.NumPages = truncatedPageCount;
		PageCount = truncatedPageCount;

		// Update tool pallette data.
		Dashboard.Pages = Dashboard.Pages.Take(PageCount).ToArray();
	}

	/// <summary>
	/// Resizes the content area of the user interface.
	/// </summary>
	/// <param name="numScreens">
	/// The new number of screens to display.
	/// </param>
	void SetPageContainerWidth(int numScreens)
	{
		// The container is one screen width per page, so 3 pages on a 1080-pixel-wide screen make
		// it 3240 pixels wide.
		DashboardLayout.LayoutParameters = new FrameLayout.LayoutParams(screenBounds.Width() * numScreens, ViewGroup.LayoutParams.MatchParent);
	}

	/// <summary>
	/// Determines whether the specified page has any widgets.
	/// </summary>
	/// <param name="page">The page to consider.</param>
	/// <returns><c>true</c> if the specified page has no widgets; otherwise, <c>false</c>.</returns>
	bool IsPageEmpty(int page)
	{
		// Emptiness is judged from widgetEntries, so a removed widget must also leave that list
		// for its page to count as empty.
		return !widgetEntries.Exists((p) => p.PageIndex == page);
	}

	/// <summary>
	/// Scrolls the dashboard to the specified page.
	/// </summary>
	/// <param name="pageIndex">The page index.</param>
	void ScrollToPage(int pageIndex)
	{
		// Each page is one screen width, so page 2 on a 1080-pixel-wide screen scrolls to 2160.
		pageScroller.ScrollX = screenBounds.Width() * pageIndex;
		pageIndicator.PageIndex = pageIndex;
	}

	/// <summary>
	/// Shows or hides the editing user interface.
	/// </summary>
	/// <param name="isSupported">
	/// If <c>true</c>, then the editing user interface is shown, else it is hidden.
	/// </param>
	void ApplyEditVisibility(bool isSupported)
	{
		foreach (var gridView in gridViews)
		{
			gridView.Visibility = isSupported ? ViewStates.Visible : ViewStates.Invisible;
		}

		foreach (var data in widgetEntries)
		{
			data.Joypad.Visibility = isSupported ? ViewStates.Visible : ViewStates.Invisible;
		}

		if (isSupported)
		{
			// Enable all buttons while editing
			foreach (var data in widgetEntries)
			{
				var buttonView = data.View as DashboardButtonWidgetView;
				if (buttonView != null)
				{
					buttonView.Enabled = true;
				}
			}
		}
		else
		{
			RefreshButtonWidgets();
		}

		topToolbar.Visibility = isSupported || isEditing ? ViewStates.Visible : ViewStates.Invisible;
		bottomToolbar.Visibility = isSupported ? ViewStates.Visible : ViewStates.Invisible;

		// Show page markers if we're displaying more than 1 page, or while editing.
		pageIndicator.Visibility = pageIndicator.NumPages > 1 || isSupported ? ViewStates.Visible : ViewStates.Invisible;

		var pageIndicatorParams = new FrameLayout.LayoutParams(pageIndicator.LayoutParameters);

		// Place into new bounds
		pageIndicatorParams.SetMargins(
			left: 0,
			top: 0,
			right: 0,
			// Keep clear of the bottom toolbar
			bottom: isSupported ? bottomToolbar.Height : 0
		);

		// Set page indicator anchor point
		pageIndicatorParams.Gravity = GravityFlags.Bottom;
		pageIndicator.LayoutParameters = pageIndicatorParams;
	}

	void OpenWidgetPicker(object sender, EventArgs e)
	{
		var menu = new MainMenuController() { Session = Dashboard.Colors };
		menu.Dismissed += OnWidgetPicked;
		NavigationController.PushViewController(menu, true);
	}

	void OnDoneClicked(object sender, EventArgs e)
	{
		OpenJoypadEditor();
	}

	void ShowConfirmDialog(object sender, EventArgs e)
	{
		var builder = new AlertDialog.Builder(Activity);
		builder.SetMessage(StringTable.GetString(112402))
			.SetPositiveButton(StringTable.GetString(112497), OnDialogClicked)
			.SetNegativeButton(StringTable.GetString(112490), (s, args) => { })
			.Create()
			.Show();
	}

	void OnWidgetPicked(object sender, PositionedWidget widget)
	{
		PositionWidget(widget);
		NavigationController.PopToViewController(this, true);
	}

	/// <summary>
	/// Adds a new widget to the current page of the dashboard.
	/// </summary>
	/// <param name="widget">
	/// A <see cref="PositionedWidget"/> instance describing the widget to display.
	/// </param>
	void AddWidgetToCurrentPage(PositionedWidget widget)
	{
		if (widget == null)
			throw new ArgumentNullException(StringTable.GetString(112524));

		// The widget goes on whichever page the scroller is showing.
		var pageIndex = pageScroller.PageIndex;

		var selectedPage = Dashboard.Pages[pageIndex];

		// Add to the dashboard cache of widgets.
		selectedPage.Widgets = selectedPage.Widgets.Append(widget).ToArray();
	}
}
