using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Widget;
using EvbeFen;
using EvbeFen.Android;

[Activity(Label = "Warning")]
internal class WarningActivity : PresenterActivity
{
	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		SetContentView(Resource.Layout.EvoDashboardWarning);

		SetActionBar(FindViewById<Toolbar>(Resource.Id.ui_toolbar_microdash));

		ISpanned msg;

		// The single-argument FromHtml is deprecated from API 24. ModeLegacy keeps the same
		// parsing on newer devices. The feature hub puts the message under ResourceText 850700.
		if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
			msg = Html.FromHtml(Intent.GetStringExtra(ResourceText.GetString(850700)), FromHtmlOptions.ModeLegacy);
		else
			msg = Html.FromHtml(Intent.GetStringExtra(ResourceText.GetString(850700)));

		// Spannable keeps the HTML styling spans on the text.
		FindViewById<TextView>(Resource.Id.tv_warning).SetText(msg, TextView.BufferType.Spannable);

		FindViewById<Button>(Resource.Id.btn_ok).Click += EvoDashboardWarningActivity_Click;
	}

	void EvoDashboardWarningActivity_Click(object sender, System.EventArgs e)
	{
		Finish();
	}
}
