/*
 * Shows one dealer's details and products as a tappable list, and hands address, phone, email and
 * website rows off to map, dialer, mail and browser apps. A caller sets the dealer and an optional
 * logo through the static properties before starting the activity. OnCreate builds the list from
 * them, and they are cleared only once the activity is finishing. Each row's tag string decides
 * which action a tap starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;

[Activity(Label = "Dealer details")]
class DealerDetailsActivity : PresenterActivity
{
	/// <summary>
	/// Static so a dealer set before launch is still there when the activity is recreated;
	/// createQuickList reads it and needs it to be non-null.
	/// </summary>
	static EvbeFen.WebApi.DealerLocator.Dealer _dealer;
	static Bitmap _dealerLogo;

	ListView _listView;
	/// <summary>
	/// The same array is passed to the adapter, so a click position indexes straight into it.
	/// </summary>
	QuickListItem[] _quickListItems;

	public static EvbeFen.WebApi.DealerLocator.Dealer CurrentDealer
	{
		get { return _dealer; }
		set { _dealer = value; }
	}

	public static Bitmap DealerLogo
	{
		get { return _dealerLogo; }
		set { _dealerLogo = value; }
	}

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		// When the launch is redirected, all layout and list setup is skipped.
		if (IsLaunchRedirected)
			return;

		SetContentView(Resource.Layout.dealer_details);

		_listView = FindViewById<ListView>(Resource.Id.ListItems);
		_listView.ItemClick += listView_ItemClick;

		SetActionBar(FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));

		createQuickList();
	}

	protected override void OnDestroy()
	{
		// Cleared only on a real finish, not on a destroy from a configuration change, so a
		// recreated instance can still rebuild the list.
		if (IsFinishing)
		{
			CurrentDealer = null;
			DealerLogo = null;
		}
		base.OnDestroy();
	}

	void createQuickList()
	{
		var dealer = CurrentDealer;
		var items = new List<QuickListItem>();

		items.Add(new QuickListHeader("Details"));

		if (DealerLogo != null)
			items.Add(new QuickListLogo(DealerLogo));

		items.Add(new QuickListNameValue("Name", dealer.Name));
		items.Add(new QuickListNameValue("Dealer type", dealer.CustomerType));
		// The last argument is the tag that listView_ItemClick matches; the name and dealer type
		// rows get no tag.
		items.Add(new QuickListNameValue("Address", dealer.Address.ToPostalString(), "Address"));
		if (dealer.PhoneNumber != null)
			items.Add(new QuickListNameValue("Phone number", dealer.PhoneNumber, "Phone number"));
		if (dealer.EmailAddress != null)
			items.Add(new QuickListNameValue("Email address", dealer.EmailAddress, "Email address"));
		if (dealer.Website != null)
			items.Add(new QuickListNameValue("Website", dealer.Website, "Website"));

		items.Add(new QuickListHeader("Products"));

		var products = dealer.Products;
		for (var productIndex = 0; productIndex < products.Length; productIndex++)
		{
			var product = products[productIndex];
			items.Add(new QuickListText(product.Description));
		}

		_quickListItems = items.ToArray();
		_listView.Adapter = new QuickListAdapter(this, _quickListItems);
	}

	void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// These strings must equal the tags given in createQuickList; any other tag falls through
		// with no action.
		string tag = (string)_quickListItems[e.Position].Tag;

		if (tag == "Phone number")
			callDealer();
		else if (tag == "Address")
			openInMap();
		else if (tag == "Email address")
			sendEmail();
		else if (tag == "Website")
			openWebsite();
	}

	void callDealer()
	{
		var dealer = _dealer;
		var intent = new Intent(Intent.ActionDial);
		intent.SetData(Android.Net.Uri.FromParts("tel", dealer.PhoneNumber, null));
		tryStartActivity(intent);
	}

	void openInMap()
	{
		var dealer = _dealer;
		// With latitude 51.5, longitude -0.12 and name "A B", this gives
		// geo:51.5,-0.12?z=14&q=51.5,-0.12(A%20B); invariant culture keeps the decimal point from
		// turning into a comma.
		var uri = string.Format(CultureInfo.InvariantCulture, "geo:{0},{1}?z=14&q={0},{1}({2})",dealer.Address.Latitude,dealer.Address.Longitude, System.Uri.EscapeUriString(dealer.Name));
		var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
		tryStartActivity(intent);
	}

	void sendEmail()
	{
		var dealer = _dealer;
		// The mailto URI has no address; the recipient goes in ExtraEmail as "Name <address>".
		var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", "", null));
		intent.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { dealer.Name + " <" + dealer.EmailAddress + ">" });
		tryStartActivity(intent);
	}

	void openWebsite()
	{
		var dealer = _dealer;
		var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(dealer.Website));
		tryStartActivity(intent);
	}

	void tryStartActivity(Android.Content.Intent intent)
	{
		// If no installed app can handle the intent, nothing is launched.
		if (intent.ResolveActivity(PackageManager) != null)
			StartActivityOnce(intent);
	}
}
