using System;
using Android.Views;
using Android.Widget;

using Viewtiful = EvbeFen.Android.Viewtiful;

internal class PinEntryScreen : HudViewControllerBase
{
	public event EventHandler<string> PinEntered;
	public event EventHandler Cancelled;

	protected override int LayoutId => Resource.Layout.pin_entry_screen;

	string code = "";
	string strLabel = "";
	string strError = "";
	bool blnEnabled = true;
	bool blnCancelVisible;

	[Viewtiful.Bind(Resource.Id.content_view)]
	View pinNumberContainer { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_label)]
	TextView labelTextView { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_error)]
	TextView errorTextView { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_0)]
	Button button_pin_zero { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_1)]
	Button button_pin_one { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_2)]
	Button button_pin_two { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_3)]
	Button button_pin_three { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_4)]
	Button button_pin_four { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_5)]
	Button button_pin_five { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_6)]
	Button button_pin_six { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_7)]
	Button button_pin_seven { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_8)]
	Button button_pin_eight { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_key_9)]
	Button button_pin_nine { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_clear)]
	Button button_pin_clear { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_back)]
	Button button_back { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_digit_1)]
	CheckBox checkBoxDigit1 { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_digit_2)]
	CheckBox checkBoxDigit2 { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_digit_3)]
	CheckBox checkBoxDigit3 { get; set; }
	[Viewtiful.Bind(Resource.Id.pin_digit_4)]
	CheckBox checkBoxDigit4 { get; set; }

	Button[] buttons;
	CheckBox[] checkBoxes;

	public string PromptText
	{
		get => strLabel;
		set
		{
			strLabel = value;
			if (null != labelTextView)
				SetLabelText();
		}
	}

	public string StatusText
	{
		get => strError;
		set
		{
			strError = value;
			if (null != errorTextView)
				SetErrorText();
		}
	}

	public bool DigitsEnabled
	{
		get => blnEnabled;
		set
		{
			blnEnabled = value;
			if (null != buttons)
			{
				SetEnabledOfButtons();
			}
		}
	}

	private const int NumDigitsInPin = 4;

	public bool IsCancelVisible
	{
		get => blnCancelVisible;
		set
		{
			blnCancelVisible = value;
			if (null != button_back)
			{
				SetVisibilityOfBackButton();
			}
		}
	}

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(105445);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		pinNumberContainer.SetInsetsPadding(ViewFlags.Focusable | ViewFlags.Clickable | ViewFlags.Selectable);

		buttons = new[] { button_pin_one, button_pin_two, button_pin_three, button_pin_four, button_pin_five, button_pin_six, button_pin_seven, button_pin_eight, button_pin_nine, button_pin_zero };
		checkBoxes = new[] { checkBoxDigit1, checkBoxDigit2, checkBoxDigit3, checkBoxDigit4 };

		SetLabelText();
		SetErrorText();
		SetEnabledOfButtons();
		SetValueOfNumberBoxes();
		SetVisibilityOfBackButton();

		for (var i = 0; i < buttons.Length; i++)
		{
			var button = buttons[i];
			button.Click += OnPinButtonClick;
		}

		button_pin_clear.Click += Pin_ClearPressed;
		button_back.Click += Pin_BackPressed;
	}

	public void ClearPin()
	{
		code = "";
		if (null != checkBoxes)
		{
			SetValueOfNumberBoxes();
		}
	}

	void OnPinButtonClick(object sender, EventArgs data)
	{
		var button = (Button)sender;
		if (code.Length >= NumDigitsInPin)
		{
			return;
		}
		code = code + ((TextView)button).Text;
		SetValueOfNumberBoxes();
		if (NumDigitsInPin == code.Length)
		{
			var onComplete = PinEntered;
			if (null == onComplete)
			{
				return;
			}
			onComplete(this, code);
		}
	}

	void Pin_ClearPressed(object sender, EventArgs e)
	{
		if (0 == code.Length)
		{
			return;
		}
		code = code.Substring(0, code.Length - 1);
		SetValueOfNumberBoxes();
	}

	void Pin_BackPressed(object sender, EventArgs e)
	{
		var onBack = Cancelled;
		if (null == onBack)
		{
			return;
		}
		onBack(this, null);
	}

	void SetLabelText()
	{
		labelTextView.Text = strLabel;
	}

	void SetErrorText()
	{
		errorTextView.Text = strError;
	}

	void SetEnabledOfButtons()
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			Button button = buttons[i];
			button.Enabled = blnEnabled;
		}
		button_pin_clear.Enabled = blnEnabled;
		button_back.Enabled = blnEnabled;
	}

	void SetValueOfNumberBoxes()
	{
		int codeLength = code.Length;
		checkBoxes[0].Checked = codeLength >= 1;
		checkBoxes[1].Checked = codeLength >= 2;
		checkBoxes[2].Checked = codeLength >= 3;
		checkBoxes[3].Checked = codeLength >= 4;

		button_pin_clear.Visibility = 0 != codeLength ? ViewStates.Visible : ViewStates.Invisible;
	}

	void SetVisibilityOfBackButton()
	{
		button_back.Visibility = blnCancelVisible ? ViewStates.Visible : ViewStates.Gone;
	}
}
