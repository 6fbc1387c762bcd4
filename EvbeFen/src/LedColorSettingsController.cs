/*
 * Shows an editable list of colors: a title color row, a header, then one row per entry of
 * ColorValues, or a placeholder text row when either array is missing. Tapping a color row opens a
 * color picker, and the chosen color is written straight back into SecondarySource.NormalTitleText
 * or into the ColorValues array, so edits land in objects the caller supplied. selectedPosition
 * carries the tapped row from the click handler to the picker's ColorChanged callback.
 * PrimarySource, SecondarySource, ColorNames and ColorValues must be assigned before ViewDidLoad
 * runs.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using DrareTo;

internal class LedColorSettingsController : HudViewControllerBase
{
	private QuickListItem[] items;

	private int selectedPosition = -1;

	private ListView itemList;

	private DashboardColors primarySource;

	private LedColors secondarySource;

	private string[] colorNames;

	private string[] colorValues;

	protected override int LayoutId => Resource.Layout.list_screen;

	protected override int ToolbarId => Resource.Id.screen_toolbar;

	[Bind(Resource.Id.item_list)]
	protected ListView ItemList
	{
		get => itemList;
		set => itemList = value;
	}

	public DashboardColors PrimarySource
	{
		get => primarySource;
		set => primarySource = value;
	}

	public LedColors SecondarySource
	{
		get => secondarySource;
		set => secondarySource = value;
	}

	public string[] ColorNames
	{
		get => colorNames;
		set => colorNames = value;
	}

	public string[] ColorValues
	{
		get => colorValues;
		set => colorValues = value;
	}

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(130062);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		InsetsExtensions.SetInsetsPadding(ItemList, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
		LoadItems();
		ItemList.ItemClick += OnItemClick;
	}

	private void LoadItems()
	{
		// The secondary title color overrides the primary one; a null secondary value means no
		// override, so the primary value is shown instead.
		string normalTitleText = SecondarySource.NormalTitleText;
		if (normalTitleText == null)
		{
			normalTitleText = PrimarySource.NormalTitleText;
		}
		Color titleColor = DashboardColors2.ParseColor(normalTitleText, ColorDefaults.TitleText);
		List<QuickListItem> list = new List<QuickListItem>();
		// This row is always at position 0, which is the position both click and change handlers
		// treat as the title color.
		list.Add(new QuickListColor(StringTable.GetString(130105), titleColor, null));
		list.Add(new QuickListHeader(StringTable.GetString(130054)));
		// ColorNames is indexed with ColorValues' indices, so it must be at least as long as
		// ColorValues.
		if (ColorNames != null && ColorValues != null)
		{
			for (int index = 0; index < ColorValues.Length; index++)
			{
				Color value = DashboardColors2.ParseColor(ColorValues[index], Color.Black);
				// The tag stores the index into ColorValues, so row position 2 maps to index 0
				// because of the title and header rows above it.
				list.Add(new QuickListColor(ColorNames[index], value, index));
			}
		}
		else
		{
			list.Add(new QuickListText(StringTable.GetString(130087), null));
		}
		items = list.ToArray();
		ItemList.Adapter = new QuickListAdapter(Activity, items);
	}

	private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		selectedPosition = e.Position;
		string current = null;
		Color? initialColor = null;
		if (selectedPosition == 0)
		{
			current = SecondarySource.NormalTitleText;
			// The picker's initial color is the value shown when the secondary override is null:
			// the primary color, else the default.
			initialColor = DashboardColors2.ParseOptionalColor(PrimarySource.NormalTitleText) ?? ColorDefaults.TitleText;
		}
		else
		{
			// The header and placeholder rows are not QuickListColor, so tapping them does
			// nothing.
			QuickListColor quickListColor = items[selectedPosition] as QuickListColor;
			if (quickListColor == null)
			{
				return;
			}
			int index = (int)quickListColor.Tag;
			current = ColorValues[index];
		}
		ColorPickerScreen picker = new ColorPickerScreen
		{
			SelectedColor = DashboardColors2.ParseOptionalColor(current),
			InitialColor = initialColor
		};
		picker.ColorChanged += OnColorChanged;
		NavigationController.PushViewController(picker, true);
	}

	private void OnColorChanged(object sender, Color? result)
	{
		// The list rows are not rebuilt here, so the adapter keeps showing the colors parsed at
		// load time.
		string value = DashboardColors2.FormatOptionalColor(result);
		if (selectedPosition == 0)
		{
			SecondarySource.NormalTitleText = value;
			return;
		}
		QuickListColor quickListColor = items[selectedPosition] as QuickListColor;
		if (quickListColor == null)
		{
			return;
		}
		int index = (int)quickListColor.Tag;
		ColorValues[index] = value;
	}
}
