/*
 * Builds a detail list for one dealer and turns taps on some rows into Android intents.
 * ViewDidLoad fills the list once from Customer and the optional Logo, keeping the array the
 * adapter shows so a tapped position maps back to its item. ItemClick reads that item's tag and
 * dispatches to one of four openers, each of which builds an intent from Customer and passes it to
 * OpenIntent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using DrareTo.Droid;

class CustomerDetailsView : HudViewControllerBase
{
	/// <summary>
	/// Holds the rows in the adapter's order; ItemClick indexes it by row position.
	/// </summary>
	private QuickListItem[] quickListItems;

	protected override int LayoutId
	{
		get { return Resource.Layout.list_screen; }
	}

	protected override int ToolbarId
	{
		get { return Resource.Id.screen_toolbar; }
	}

	[Bind(Resource.Id.item_list)]
	private ListView ListView { get; set; }

	public Dealer Customer { get; set; }

	public Bitmap Logo { get; set; }

	public override void Init()
	{
		base.Init();

		Title = Resources.GetString(Resource.String.Company);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		// The rows must exist before the click handler is attached, since the handler indexes this
		// array.
		LoadCompanyDetailsListItems();

		ListView.ItemClick += ItemClick;

		InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);
	}

	/// <summary>
	/// Customer, its Address and its Products must be non-null before this runs. A logo shifts
	/// every row down by one: with a logo the name row is position 1, without it position 0.
	/// </summary>
	private void LoadCompanyDetailsListItems()
	{
		var customer = Customer;
		var quickListItems = new List<QuickListItem>();

		if (Logo != null)
		{
			quickListItems.Add(new QuickListLogo(Logo));
		}

		quickListItems.Add(new QuickListNameValue(Resources.GetString(Resource.String.Company_Name), customer.Name, null));
		quickListItems.Add(new QuickListNameValue(Resources.GetString(Resource.String.Company_Type), customer.CustomerType, null));
		quickListItems.Add(new QuickListNameValue(Resources.GetString(Resource.String.Company_Address), customer.Address.FormatAddress(), Resources.GetString(Resource.String.Company_Address)));

		// Phone, email and website rows appear only for non-null values. An empty Products array
		// leaves the description header as the last row.
		if (customer.PhoneNumber != null)
		{
			quickListItems.Add(new QuickListNameValue(Resources.GetString(Resource.String.Company_PhoneNumber), customer.PhoneNumber, Resources.GetString(Resource.String.Company_PhoneNumber)));
		}

		if (customer.EmailAddress != null)
		{
			quickListItems.Add(new QuickListNameValue(Resources.GetString(Resource.String.Company_EmailAddress), customer.EmailAddress, Resources.GetString(Resource.String.Company_EmailAddress)));
		}

		if (customer.Website != null)
		{
			quickListItems.Add(new QuickListNameValue(Resources.GetString(Resource.String.Company_Website), customer.Website, Resources.GetString(Resource.String.Company_Website)));
		}

		quickListItems.Add(new QuickListHeader(Resources.GetString(Resource.String.Company_Description)));

		var products = customer.Products;
		for (int i = 0; i < products.Length; i++)
		{
			var product = products[i];
			quickListItems.Add(new QuickListText(product.Description, null));
		}

		this.quickListItems = quickListItems.ToArray();

		ListView.Adapter = new QuickListAdapter(Activity, this.quickListItems);
	}

	private void ItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// A null tag, or one matching no case, falls to the default case and does nothing.
		string tag = (string)quickListItems[e.Position].Tag;

		switch (tag)
		{
			case "Address":
			OpenInMaps();
			break;

			case "Telephone":
			OpenInPhone();
			break;

			case "Email":
			OpenInEmail();
			break;

			case "Website":
			OpenInBrowser();
			break;

			default:
			break;
		}
	}

	private void OpenInMaps()
	{
		var customer = Customer;

		// InvariantCulture keeps a dot as the decimal separator: latitude 52.1, longitude 4.3 and
		// name "A B" give "geo:52.1,4.3?q=52.1,4.3 (A%20B)".
		string uriString = string.Format(CultureInfo.InvariantCulture, "geo:{0},{1}?q={0},{1} ({2})", customer.Address.Latitude, customer.Address.Longitude, Uri.EscapeUriString(customer.Name));
		var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uriString));

		OpenIntent(intent);
	}

	private void OpenInPhone()
	{
		var customer = Customer;
		var intent = new Intent(Intent.ActionDial, Android.Net.Uri.FromParts("tel", customer.PhoneNumber, null));

		OpenIntent(intent);
	}

	private void OpenInEmail()
	{
		var customer = Customer;
		// The mailto URI carries no address. The recipient goes in ExtraEmail as "Name <address>".
		var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", "", null));
		intent.PutExtra(Intent.ExtraEmail, new string[] { customer.Name + " <" + customer.EmailAddress + ">" });

		OpenIntent(intent);
	}

	private void OpenInBrowser()
	{
		var customer = Customer;
		var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(customer.Website));

		OpenIntent(intent);
	}

	private void OpenIntent(Intent intent)
	{
		// If no installed app handles the intent, the exception is caught and only a warning is
		// traced, so the screen stays open.
		try
		{
			StartActivity(intent);
		}
		catch (ActivityNotFoundException)
		{
			Trace.TraceWarning(string.Format("Cannot handle intent {0}", intent));
		}
	}
}
