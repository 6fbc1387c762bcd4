/*
 * Shows a four-digit PIN keypad with two text labels, an indicator row and an optional action
 * button, and reports the finished code to the hosting PasscodeActivity. The public properties and
 * ResetPin store their values in fields and push them to the widgets only once OnCreateView has
 * looked the widgets up; OnCreateView then applies every stored value. Digit and delete clicks
 * edit enteredCode and redraw the indicators. When the fourth digit arrives, the code goes to
 * ProcessCommand. The stored values go into the saved-state bundle and are read back in OnCreate,
 * so they survive recreation.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using System;

class PinEntryFragment : Fragment
{
    /// <summary>
    /// The indicator array in OnCreateView is sized to four entries on its own, separately from
    /// this constant, so the two have to change together.
    /// </summary>
    private const int PIN_MAX_LENGTH = 4;

    private TextView labelLeftDigit;
    private TextView labelRightDigit;
    private Button[] digitKeyButtons;
    private Button buttonDeleteKey;
    private Button actionPerformButton;
    private CheckBox[] buttonIndicatorLights;

    public string Title
    {
        // Title and Subtitle feed labelLeftDigit and labelRightDigit respectively, despite those
        // widget names.
        get => labelHeader;
        set
        {
            labelHeader = value;
            // Before OnCreateView runs the label is still null, so the value is only stored and
            // gets applied when the view is built.
            if (labelLeftDigit != null)
                UpdateHeaderLabel();
        }
    }

    public string Subtitle
    {
        get => labelAction;
        set
        {
            labelAction = value;
            if (labelRightDigit != null)
                UpdateActionLabel();
        }
    }

    public bool DigitInputEnabled
    {
        get => enterDigitsConstraint;
        set
        {
            enterDigitsConstraint = value;
            if (digitKeyButtons != null)
                UpdateDigitButtonsConstraint();
        }
    }

    public bool ActionButtonHidden
    {
        // Stored inverted, so the field default of false means the action button starts out
        // hidden.
        get => !performButtonConstraint;
        set
        {
            performButtonConstraint = !value;
            if (actionPerformButton != null)
                UpdatePerformButtonConstraint();
        }
    }

    private string enteredCode = "";
    public override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Only a recreated fragment has a bundle; on first creation the field initialisers at the
        // end of the class stay in effect.
        if (savedInstanceState != null)
        {
            enteredCode = savedInstanceState.GetString(STATE_CODE);
            performButtonConstraint = savedInstanceState.GetBoolean(STATE_PERFORM_BUTTON);
            enterDigitsConstraint = savedInstanceState.GetBoolean(STATE_ENTER_DIGITS);
            labelHeader = savedInstanceState.GetString(STATE_TITLE);
            labelAction = savedInstanceState.GetString(STATE_ACTION);
        }
    }
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // Every widget lookup below must come before the Update calls, because those methods
        // dereference the delete and action buttons as well as the labels.
        View view = inflater.Inflate(Resource.Layout.wallet_action, container, false);

        digitKeyButtons = new Button[10];
        digitKeyButtons[0] = view.FindViewById<Button>(Resource.Id.btn_key_0);
        digitKeyButtons[1] = view.FindViewById<Button>(Resource.Id.btn_key_1);
        digitKeyButtons[2] = view.FindViewById<Button>(Resource.Id.btn_key_2);
        digitKeyButtons[3] = view.FindViewById<Button>(Resource.Id.btn_key_3);
        digitKeyButtons[4] = view.FindViewById<Button>(Resource.Id.btn_key_4);
        digitKeyButtons[5] = view.FindViewById<Button>(Resource.Id.btn_key_5);
        digitKeyButtons[6] = view.FindViewById<Button>(Resource.Id.btn_key_6);
        digitKeyButtons[7] = view.FindViewById<Button>(Resource.Id.btn_key_7);
        digitKeyButtons[8] = view.FindViewById<Button>(Resource.Id.btn_key_8);
        digitKeyButtons[9] = view.FindViewById<Button>(Resource.Id.btn_key_9);

        labelLeftDigit = view.FindViewById<TextView>(Resource.Id.label_left);
        labelRightDigit = view.FindViewById<TextView>(Resource.Id.label_right);

        buttonIndicatorLights = new CheckBox[4];
        buttonIndicatorLights[0] = view.FindViewById<CheckBox>(Resource.Id.indicator_light_1);
        buttonIndicatorLights[1] = view.FindViewById<CheckBox>(Resource.Id.indicator_light_2);
        buttonIndicatorLights[2] = view.FindViewById<CheckBox>(Resource.Id.indicator_light_3);
        buttonIndicatorLights[3] = view.FindViewById<CheckBox>(Resource.Id.indicator_light_4);

        buttonDeleteKey = view.FindViewById<Button>(Resource.Id.btn_key_delete);

        actionPerformButton = view.FindViewById<Button>(Resource.Id.perform_button);

        UpdateHeaderLabel();
        UpdateActionLabel();

        UpdateDigitButtonsConstraint();

        UpdateIndicatorLights();

        UpdatePerformButtonConstraint();

        // Handlers are attached after the initial state is applied, so the setup itself raises no
        // clicks.
        Button[] keys = digitKeyButtons;
        for (int i = 0; i < keys.Length; i++)
            keys[i].Click += OnDigitButtonClick;
        buttonDeleteKey.Click += OnDeleteButtonClick;
        actionPerformButton.Click += OnActionButtonClick;
        return view;
    }

    public override void OnSaveInstanceState(Bundle outState)
    {
        base.OnSaveInstanceState(outState);

        // enteredCode
        outState.PutString(STATE_CODE, enteredCode);

        // performButtonConstraint
        outState.PutBoolean(STATE_PERFORM_BUTTON, performButtonConstraint);

        // enterDigitsConstraint
        outState.PutBoolean(STATE_ENTER_DIGITS, enterDigitsConstraint);

        // labelHeader
        outState.PutString(STATE_TITLE, labelHeader);

        // labelAction
        outState.PutString(STATE_ACTION, labelAction);
    }

    /// <summary>
    /// Clearing the code is the only way to accept new digits after four have been entered, because
    /// OnDigitButtonClick ignores presses at the limit.
    /// </summary>
    public void ResetPin()
    {
        enteredCode = "";
        if (buttonIndicatorLights != null)
            UpdateIndicatorLights();
    }

    private void OnDigitButtonClick(object sender, System.EventArgs e)
    {
        Button key = (Button)sender;

        if (enteredCode.Length >= PIN_MAX_LENGTH)
            return;

        // Appends the key's own text, so each keypad button's label is taken to be its digit. For
        // example, "12" plus key 3 gives "123", and three lights are checked.
        enteredCode += ((TextView)key).Text;

        UpdateIndicatorLights();

        // Reaching exactly four, as in "1234", hands the code to the activity once; later presses
        // return early at the length guard above.
        if (enteredCode.Length == PIN_MAX_LENGTH)
            ((PasscodeActivity)Activity).ProcessCommand(this, enteredCode);
    }

    private void OnDeleteButtonClick(object sender, System.EventArgs e)
    {
        if (enteredCode.Length == 0)
            return;

        // Drops the last character, so "123" becomes "12"; an empty code has already returned
        // above.
        enteredCode = enteredCode.Substring(0, enteredCode.Length - 1);
        UpdateIndicatorLights();
    }

    private void OnActionButtonClick(object sender, System.EventArgs e)
    {
        ((PasscodeActivity)Activity).ConfirmPasscode(this);
    }

    private void UpdateHeaderLabel()
    {
        labelLeftDigit.Text = labelHeader;
    }
    private void UpdateActionLabel()
    {
        labelRightDigit.Text = labelAction;
    }
    private void UpdateDigitButtonsConstraint()
    {
        // Besides the keys, this also toggles the delete and action buttons, so disabling input
        // locks the whole panel. Visibility is handled separately.
        foreach (var button in digitKeyButtons)
            button.Enabled = enterDigitsConstraint;
        buttonDeleteKey.Enabled = enterDigitsConstraint;
        actionPerformButton.Enabled = enterDigitsConstraint;
    }
    private void UpdateIndicatorLights()
    {
        int relation = enteredCode.Length;
        // Lights below the code length are checked; with length 2, lights 0 and 1 are on and
        // lights 2 and 3 are off.
        for (int i = 0; i < buttonIndicatorLights.Length; i++)
            buttonIndicatorLights[i].Checked = i < relation;
        UpdateDeleteButtonConstraint();
    }
    private void UpdateDeleteButtonConstraint()
    {
        // Invisible rather than Gone, so the delete key keeps its layout space while the code is
        // empty.
        buttonDeleteKey.Visibility = enteredCode.Length == 0 ? ViewStates.Invisible : ViewStates.Visible;
    }
    private void UpdatePerformButtonConstraint()
    {
        // Gone removes the button from layout entirely when hidden.
        actionPerformButton.Visibility = performButtonConstraint ? ViewStates.Visible : ViewStates.Gone;
    }



    private string labelHeader = "";
    private string labelAction = "";
    private bool enterDigitsConstraint = true;
    private bool performButtonConstraint;

    /// <summary>
    /// Bundle keys used by both OnSaveInstanceState and OnCreate; renaming one breaks restoring
    /// state saved under the old key.
    /// </summary>
    private const string STATE_CODE = "button_code";
    private const string STATE_TITLE = "title";
    private const string STATE_ACTION = "action";
    private const string STATE_ENTER_DIGITS = "enter_digits";
    private const string STATE_PERFORM_BUTTON = "action_button";

}
