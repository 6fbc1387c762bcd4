/*
 * Runs a sign-up form that collects a card number, email, two password entries and four consent
 * checkboxes, then exchanges them for an access token. ViewDidLoad fills the checkbox labels from
 * HTML strings and wires every field and checkbox to CheckInputState, which enables the submit
 * button only while all inputs are filled and checked. Clicking the button starts FinalisePayment,
 * which validates locally, locks the form behind a loading hud, calls the API, saves email and
 * token to settings and raises SubmitCompleted on success.
 */
using System;
using Android.Views;
using Android.Widget;
using CheckBox = Android.Widget.CheckBox;
using EditText = Android.Widget.EditText;
using View = Android.Views.View;
using EvbeFen.Android.Viewtiful;
using System.Threading;
using System.Threading.Tasks;

class SignUpScreen : HudViewControllerBase
{
	/// <summary>
	/// Read only in Init, so setting HideTitle after Init has run leaves the title unchanged.
	/// </summary>
	private bool hideTitle;

	public bool HideTitle { get => hideTitle; set => hideTitle = value; }

	/// <summary>
	/// Raised with null event args only after the token is saved; failed submissions never raise
	/// it.
	/// </summary>
	public event EventHandler SubmitCompleted;

	protected override int LayoutId => Resource.Layout.sign_up_screen;
	protected override int ToolbarId => Resource.Id.screen_toolbar;

	[Bind(Resource.Id.content_view)] Android.Views.View frameCardEntryNewAccount { get; set; }

	[Bind(Resource.Id.edit_card_entry_card_number)] EditText editCardEntryCardNumber { get; set; }
	[Bind(Resource.Id.edit_card_entry_email)] EditText editCardEntryEmail { get; set; }
	[Bind(Resource.Id.edit_card_entry_password)] EditText editCardEntryPassword { get; set; }
	[Bind(Resource.Id.edit_card_entry_password_retype)] EditText editCardEntryPasswordRetype { get; set; }
	[Bind(Resource.Id.check_card_entry_t_o_s)] CheckBox checkCardEntryTOS { get; set; }
	[Bind(Resource.Id.check_card_entry_privacy)] CheckBox checkCardEntryPrivacy { get; set; }
	[Bind(Resource.Id.check_card_entry_marketing)] CheckBox checkCardEntryMarketing { get; set; }
	[Bind(Resource.Id.check_card_entry_consent)] CheckBox checkCardEntryConsent { get; set; }
	[Bind(Resource.Id.save_button)] Button buttonCardEntryPay { get; set; }

	public override void Init()
	{
		base.Init();
		if (HideTitle)
		{
			Title = "";
		}
		else
		{
			Title = StringTable.GetString(94727);
		}
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(frameCardEntryNewAccount, ViewFlags.Root
			| ViewFlags.Focus
			| ViewFlags.Selectable);

		PopulateSignUpTOS();
		editCardEntryCardNumber.TextChanged += OnInputTextChanged;
		editCardEntryEmail.TextChanged += OnInputTextChanged;
		editCardEntryPassword.TextChanged += OnInputTextChanged;
		editCardEntryPasswordRetype.TextChanged += OnInputTextChanged;
		(checkCardEntryTOS).CheckedChange += OnCheckStateChanged;
		(checkCardEntryPrivacy).CheckedChange += OnCheckStateChanged;
		(checkCardEntryMarketing).CheckedChange += OnCheckStateChanged;
		(checkCardEntryConsent).CheckedChange += OnCheckStateChanged;
		// Run once after the handlers are wired so the button starts disabled when the fields are
		// empty, instead of waiting for the first edit.
		CheckInputState();
		// Each click starts a new FinalisePayment run; during a request, repeat clicks are
		// prevented because SetFormEnabled(false) disables the button.
		buttonCardEntryPay.Click += (s, e) => TaskExtensions.Forget(FinalisePayment());
	}

	private void PopulateSignUpTOS()
	{
		SetHtmlLabel(checkCardEntryTOS, StringTable.GetString(94763));
		SetHtmlLabel(checkCardEntryPrivacy, StringTable.GetString(94345));
		SetHtmlLabel(checkCardEntryMarketing, StringTable.GetString(94671));
		SetHtmlLabel(checkCardEntryConsent, StringTable.GetString(94939));
	}

	private void SetHtmlLabel(CheckBox checkBox, string html)
	{
		// API 24 added the FromHtml overload that takes flags, where 0 selects legacy mode; older
		// devices use the single-argument form.
		if (( int ) Android.OS.Build.VERSION.SdkInt >= 24)
		{
			checkBox.TextFormatted = Android.Text.Html.FromHtml(html, 0);
		}
		else
		{
			checkBox.TextFormatted = Android.Text.Html.FromHtml(html);
		}

		// LinkMovementMethod makes links inside the label tappable instead of the whole label only
		// toggling the checkbox.
		checkBox.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
	}

	private async Task FinalisePayment()
	{
		var cardNumberString = editCardEntryCardNumber.Text;
		var email = editCardEntryEmail.Text;
		var password = editCardEntryPassword.Text;
		var samePassword = editCardEntryPasswordRetype.Text;
		try
		{
			// The MailAddress constructor serves only as a parser: it throws on malformed, empty
			// or null input, and the bare catch turns that into the invalid-email message. A
			// minimal address such as a@b passes.
			var _ = new System.Net.Mail.MailAddress(email);
		}
		catch
		{
			ShowMessage(StringTable.GetString(96066));
			return;
		}

		// Checks run in the order email, length, match, and the first failure shows one message
		// and returns with the form still enabled; a 7-character password stops here even if both
		// entries match.
		if (password.Length < 8)
		{
			ShowMessage(StringTable.GetString(96105));
			return;
		}

		if (samePassword != password)
		{
			ShowMessage(StringTable.GetString(96186));
			return;
		}
		// Inputs and the back action are locked before the await so the data cannot be edited or
		// resubmitted mid-request.
		SetFormEnabled(false);
		ShowLoading();
		IsBackBlocked = true;
		bool success = false;
		try
		{
			var token = await new ApiClient3().refreshTokenApi(cardNumberString, email, password, default(CancellationToken));

			SettingsManager.Instance.Settings.Account.Email = email;
			SettingsManager.Instance.Settings.Account.AccessToken = token;

			SettingsManager.Instance.Settings.Save();
			success = true;
		}
		catch (Exception ex)
		{
			// Network failures and API errors get their own messages; only unexpected exceptions
			// are also passed to Diagnostics2.ReportException.
			if (ex is System.Net.WebException)
			{
				ShowMessage(StringTable.GetString(96200));
			}
			else if (ex is ApiException)
			{
				ShowMessage(ex.Message);
			}
			else
			{
				ShowMessage(StringTable.GetString(95799));

				Diagnostics2.ReportException(ex);
			}
			System.Diagnostics.Trace.TraceError(StringTable.GetString(95826) + ex.Message);
			// Only the failure path re-enables the form; after success it stays disabled.
			SetFormEnabled(true);
		}
		// Reached after both success and a handled failure, so the hud and back block are always
		// cleared here.
		HideHud();
		IsBackBlocked = false;

		if (success)
		{
			// Form Completed
			var handler = SubmitCompleted;
			if (handler == null) return;
			handler(this, null);
		}
	}

	private void SetFormEnabled(bool isEnabled)
	{
		editCardEntryCardNumber.Enabled = isEnabled;
		editCardEntryEmail.Enabled = isEnabled;
		editCardEntryPassword.Enabled = isEnabled;
		editCardEntryPasswordRetype.Enabled = isEnabled;
		checkCardEntryTOS.Enabled = isEnabled;
		checkCardEntryPrivacy.Enabled = isEnabled;
		checkCardEntryMarketing.Enabled = isEnabled;
		checkCardEntryConsent.Enabled = isEnabled;
		buttonCardEntryPay.Enabled = isEnabled;
	}

	private void OnInputTextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
	{
		CheckInputState();
	}
	private void OnCheckStateChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
	{
		CheckInputState();
	}

	private void CheckInputState()
	{

		// Every text field must be non-empty and all four boxes checked, the marketing box
		// included; each text or checked change recomputes this.
		buttonCardEntryPay.Enabled =
			editCardEntryCardNumber.Text != "" &&
			editCardEntryEmail.Text != "" &&
			editCardEntryPassword.Text != "" &&
			editCardEntryPasswordRetype.Text != "" &&
			checkCardEntryTOS.Checked &&
			checkCardEntryPrivacy.Checked &&
			checkCardEntryMarketing.Checked &&
			checkCardEntryConsent.Checked;
	}
}
