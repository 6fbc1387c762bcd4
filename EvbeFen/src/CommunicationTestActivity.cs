/*
 * Runs a communication stress test from a button press on an Android screen, showing progress
 * while it runs and then a pass or fail result. The nested host class finds its views once in
 * OnCreateWithState and switches them between three stages: input, running and result. OnSaveState
 * writes each view's visibility and the last outcome into the bundle, and recreation reads them
 * back under the same keys. Only a passing run records the tested versions through
 * LoggingPreferencesManager.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DrareTo.Droid;
using Task = System.Threading.Tasks.Task;

[Activity(Label = "Communication test")]
internal class CommunicationTestActivity : PresenterActivity
{
	protected override Type PresenterType => typeof(CommunicationTestFragment);

	private class CommunicationTestFragment : ActivityHostBase<CommunicationTestActivity>
	{
		ViewGroup layoutInputFields;
		TextView laebelInputInfo;
		ProgressBar progressBar;
		TextView progressText;
		Button buttonStartProgram;
		ViewGroup layoutResult;
		ImageView resultImage;
		TextView resultText;

		/// <summary>
		/// Outcome of the last finished run. It is saved because the result image and text are set
		/// in code rather than stored in the bundle, so recreation rebuilds them from this flag.
		/// </summary>
		bool success;

		protected override void OnCreateWithState(Bundle savedInstanceState)
		{
			base.OnCreateWithState(savedInstanceState);

			Activity.SetContentView(Resource.Layout.activity_communication_test);

			layoutInputFields = Activity.FindViewById<LinearLayout>(Resource.Id.layout_restart_vm);
			laebelInputInfo = Activity.FindViewById<TextView>(Resource.Id.Laebel_version_line0);
			progressBar = Activity.FindViewById<ProgressBar>(Resource.Id.progress_bar);
			progressText = Activity.FindViewById<TextView>(Resource.Id.progress_text);
			buttonStartProgram = Activity.FindViewById<Button>(Resource.Id.button_start_program);
			layoutResult = Activity.FindViewById<LinearLayout>(Resource.Id.layout_result);
			resultImage = Activity.FindViewById<ImageView>(Resource.Id.result_image);
			resultText = Activity.FindViewById<TextView>(Resource.Id.result_text);
			buttonStartProgram.Click += OnClickStartProgram;
			Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));

			// On a fresh start only the input area is visible. The start button's visibility is
			// not set here, so it keeps whatever the layout gives it.
			if (Activity.IsFreshStart)
			{
				layoutInputFields.Visibility = ViewStates.Visible;
				laebelInputInfo.Visibility = ViewStates.Invisible;
				progressBar.Visibility = ViewStates.Invisible;
				progressText.Visibility = ViewStates.Invisible;
				layoutResult.Visibility = ViewStates.Invisible;
			}
			else
			{
				// Restored flags come in pairs with the keys written in OnSaveState; renaming a
				// key on one side makes it read false, which hides that view after recreation.
				layoutInputFields.Visibility = savedInstanceState.GetBoolean("InfoLayout") ? ViewStates.Visible : ViewStates.Invisible;
				laebelInputInfo.Visibility = savedInstanceState.GetBoolean("LabelInfo") ? ViewStates.Visible : ViewStates.Invisible;
				progressBar.Visibility = savedInstanceState.GetBoolean("ProgressBar") ? ViewStates.Visible : ViewStates.Invisible;
				progressText.Visibility = savedInstanceState.GetBoolean("ProgressText") ? ViewStates.Visible : ViewStates.Invisible;
				buttonStartProgram.Visibility = savedInstanceState.GetBoolean("ButtonStart") ? ViewStates.Visible : ViewStates.Invisible;
				layoutResult.Visibility = (savedInstanceState.GetBoolean("ResultLayout") ? ViewStates.Visible : ViewStates.Invisible);

				// Only visibility was saved for the result views, so their image and text are
				// rebuilt here from the restored outcome.
				success = savedInstanceState.GetBoolean("Success");
				InitializeSuccessImage(success);
			}
		}

		protected override void OnSaveState(Bundle outState)
		{
			base.OnSaveState(outState);

			outState.PutBoolean("InfoLayout", layoutInputFields.Visibility == ViewStates.Visible);
			outState.PutBoolean("LabelInfo", laebelInputInfo.Visibility == ViewStates.Visible);
			outState.PutBoolean("ProgressBar", progressBar.Visibility == ViewStates.Visible);
			outState.PutBoolean("ProgressText", progressText.Visibility == ViewStates.Visible);
			outState.PutBoolean("ButtonStart", buttonStartProgram.Visibility == ViewStates.Visible);
			outState.PutBoolean("ResultLayout", layoutResult.Visibility == ViewStates.Visible);
			outState.PutBoolean("Success", success);
		}

		void OnClickStartProgram(object sender, EventArgs e)
		{
			// The task is discarded rather than awaited. Exceptions thrown by RunAsync are caught
			// inside StartTest, where they become an error dialog.
			TaskExtensions.Forget(StartTest());
		}

		async Task StartTest()
		{
			// The view switch happens before the first await so progress shows at once. Hiding the
			// button keeps a second run from starting while one is active.
			IsBusy = true;
			laebelInputInfo.Visibility = ViewStates.Visible;
			progressBar.Visibility = ViewStates.Visible;
			progressText.Visibility = ViewStates.Visible;
			buttonStartProgram.Visibility = ViewStates.Invisible;
			// Keeps the screen awake during the test. The flag is cleared after the try/catch, so
			// both the result path and the error path release it.
			Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
			var stressTest = LoggingPreferencesManager.Instance.CreateStressTest();

			try
			{
				// Progress<int> posts its callbacks to the context captured when it is created, so
				// UpdateProgrssBar runs where it may touch the view.
				var result = await stressTest.RunAsync(new Progress<int>(UpdateProgrssBar));
				InitializeSuccessImage(result);
				// A failing run still reaches the result layout, showing the error image, but does
				// not update the last tested versions.
				if (result)
				{
					LoggingPreferencesManager.Instance.UpdateLastTestedVersions();
				}
				success = result;
				layoutInputFields.Visibility = ViewStates.Invisible;
				layoutResult.Visibility = ViewStates.Visible;
			}
			catch (Exception ex)
			{
				// Returns the screen to its pre-run state so the test can be retried. The result
				// layout stays hidden and success keeps its previous value.
				buttonStartProgram.Visibility = ViewStates.Visible;
				progressBar.Visibility = ViewStates.Invisible;
				laebelInputInfo.Visibility = ViewStates.Invisible;
				progressText.Visibility = ViewStates.Invisible;
				new AlertDialog.Builder(Activity)
						.SetTitle(StringResources.Error)
						.SetMessage(ex.Message)
						.Create()
						.Show();
			}

			Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
			IsBusy = false;
		}

		void UpdateProgrssBar(int progress)
		{
			progressBar.Progress = progress;
		}

		void InitializeSuccessImage(bool success)
		{
			// true shows the checkbox icon with the success text; false shows the close icon with
			// the error text.
			if (success)
			{
				resultImage.SetImageResource(Resource.Drawable.checkbox_circle_blank_icon);
				resultText.Text = StringResources.CommunicationTestSuccessful;
			}
			else
			{
				resultImage.SetImageResource(Resource.Drawable.close_circle_icon);
				resultText.Text = StringResources.CommunicationTestError;
			}
		}
	}
}
