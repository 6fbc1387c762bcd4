/*
 * Lets the user type a 16-character code, groups it into fours with a separator as they type, and
 * raises Submitted with the separator-free code. Each text change runs FormatCode, which rewrites
 * the field when the grouping differs. That rewrite fires the change handler again, and the second
 * pass finds nothing to change and refreshes the submit button.
 */
using System;
using System.Text;
using EvbeFen.Android.Viewtiful;
using DrareTo.Droid;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

class CodeEntryController : HudViewControllerBase
{
	private const int CodeLength = 16;

	/// <summary>
	/// 16 characters plus one separator between each group of four.
	/// </summary>
	private static readonly int FormattedCodeLength = CodeLength + 3 * StringTable.GetString(118182).Length;

	[Bind(Resource.Id.acgfdyrnvjyd)] private Android.Views.View ContentRoot { get; set; }

	[Bind(Resource.Id.acgfdyrnvjye)] private Android.Widget.EditText CodeEditText { get; set; }

	[Bind(Resource.Id.acgfdyrnvjyf)] private Android.Widget.Button SubmitButton { get; set; }

	public event EventHandler<string> Submitted;

	protected override int LayoutId => Resource.Layout.acgfdyrnvjyg;

	protected override int ToolbarId => Resource.Id.ToolbarEditWid;

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		InsetsExtensions.SetInsetsPadding(ContentRoot, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
		CodeEditText.EditorAction += OnEditorAction;
		CodeEditText.AfterTextChanged += OnAfterTextChanged;
		// Caps input at the formatted length, so separators count toward the limit.
		IInputFilter[] filters = new IInputFilter[] { new InputFilterLengthFilter(FormattedCodeLength) };
		Title = StringTable.GetString(118083);
		UpdateSubmitButton();
		SubmitButton.Click += OnSubmitClick;
		CodeEditText.SetFilters(filters);
	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
		if (IsMovingToParentViewController)
		{
			InputMethodManager inputMethodManager = (InputMethodManager)ApplicationContext.GetSystemService(StringTable.GetString(118128));
			CodeEditText.RequestFocus();
			inputMethodManager.ShowSoftInput(CodeEditText, ShowFlags.Implicit);
		}
	}

	private void UpdateSubmitButton()
	{
		// Counts characters with separators stripped, so the button stays disabled until exactly
		// 16 code characters are present; 8 typed characters give 8.
		SubmitButton.Enabled = GetCode().Length == CodeLength;
	}

	private void OnAfterTextChanged(object sender, AfterTextChangedEventArgs e)
	{
		// A true result means the text was rewritten, and the nested change event has already
		// updated the button.
		if (FormatCode())
		{
			return;
		}
		UpdateSubmitButton();
	}

	private void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
	{
		if (e.ActionId == ImeAction.Done)
		{
			if (SubmitButton.Enabled)
			{
				// Goes through the click path, so the Done action and the button submit the same
				// way.
				SubmitButton.PerformClick();
			}
		}
	}

	private bool FormatCode()
	{
		string code = GetCode();
		StringBuilder builder = new StringBuilder();
		for (int index = 0; index < code.Length; index++)
		{
			// Inserts the separator before every fourth character after the first, e.g. index 4, 8
			// and 12.
			if (index > 0 && index % 4 == 0)
			{
				builder.Append(StringTable.GetString(118182));
			}
			builder.Append(code[index]);
		}
		// Stripped text is regrouped, so 8 characters become two groups of four. If that already
		// matches the field, nothing is rewritten, which ends the re-entrant pass.
		if (builder.ToString() == CodeEditText.Text)
		{
			return false;
		}
		string previousText = CodeEditText.Text;
		int selectionStart = CodeEditText.SelectionStart;
		int selectionEnd = CodeEditText.SelectionEnd;
		CodeEditText.Text = builder.ToString();
		// Keeps the cursor at the end only when it was a bare caret at the end before
		// reformatting, so typing continues after an inserted separator.
		if (selectionStart == previousText.Length && selectionStart == selectionEnd)
		{
			CodeEditText.SetSelection(CodeEditText.Text.Length);
		}
		return true;
	}

	private void OnSubmitClick(object sender, System.EventArgs e)
	{
		string code = GetCode();
		// The local copy means a handler removed after the null check cannot cause a null call.
		EventHandler<string> handler = Submitted;
		if (handler == null)
		{
			return;
		}
		handler(this, code);
	}

	private string GetCode()
	{
		// Removes every separator, including any the user typed themselves.
		return CodeEditText.Text.Replace(StringTable.GetString(118182), "");
	}
}
