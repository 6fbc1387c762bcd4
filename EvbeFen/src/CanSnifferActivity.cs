/*
 * Captures CAN traffic to a file in the cache directory through a shared data logger, counts the
 * records written, and lets the user share the file. The nested presenter looks up its views on
 * create; on a fresh start it also fills the inputs from the logger's settings and subscribes to
 * the logger's record event. A repeating timer, alive only between resume and pause, copies a
 * counter that the event increments into a label. The toggle button checks the inputs, writes them
 * into the logger, and starts or stops logging. UpdateControls then recomputes button text,
 * enabled states and the file label from isCapturing, captureFilePath and recordCount.
 */
using System;
using Android.App;
using System.Globalization;
using System.IO;
using Android.OS;
using Android.Widget;
using Android.Views;

[Activity(Label = "CAN sniffer")]
internal class CanSnifferActivity : PresenterActivity
{
	protected override Type PresenterType => typeof(SnifferScreen);

	private class SnifferScreen : ActivityHostBase<CanSnifferActivity>
	{
		private HandlerTimer captureTimer;

		private bool isCapturing;

		private int recordCount;

		private string captureFilePath;

		private EditText bufferSizeText;

		private EditText requestIdText;

		private EditText responseIdText;

		private Button toggleButton;

		private TextView fileLabel;

		private TextView countLabel;

		private Button shareButton;

		private DataLogger logger;

		protected override void OnCreateWithState(Bundle savedState)
		{
			base.OnCreateWithState(savedState);
			Activity.SetContentView(Resource.Layout.can_sniffer);
			Activity.SetActionBar(Activity.FindViewById<Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));
			bufferSizeText = Activity.FindViewById<EditText>(Resource.Id.CanSnifferBufferSize);
			requestIdText = Activity.FindViewById<EditText>(Resource.Id.CanSnifferRequestId);
			responseIdText = Activity.FindViewById<EditText>(Resource.Id.CanSnifferResponseId);
			toggleButton = Activity.FindViewById<Button>(Resource.Id.CanSnifferToggle);
			fileLabel = Activity.FindViewById<TextView>(Resource.Id.CanSnifferFile);
			countLabel = Activity.FindViewById<TextView>(Resource.Id.CanSnifferCount);
			shareButton = Activity.FindViewById<Button>(Resource.Id.CanSnifferShare);
			if (Activity.IsFreshStart)
			{
				logger = (DataLogger)LoggingPreferencesManager.Instance.Device;
				bufferSizeText.Text = logger.BufferSize.ToString();
				// One of two ID formats is picked by EnableFilter, which StartCapture sets from
				// the length of the typed ID.
				string format = logger.EnableFilter ? ResourceText.GetString(860584) : ResourceText.GetString(860599);
				responseIdText.Text = logger.ResponseId.ToString(format);
				requestIdText.Text = logger.RequestId.ToString(format);
				logger.RecordWritten += OnRecordWritten;
			}
			UpdateControls();
			shareButton.Click += OnShareClick;
			UpdateRecordCount();
			toggleButton.Click += OnToggleClick;
		}

		protected override void OnResumed()
		{
			base.OnResumed();
			// The label is refreshed every 0.2 seconds, and only while the screen is resumed.
			captureTimer = HandlerTimer.StartRepeating(TimeSpan.FromSeconds(0.2), OnTimerTick);
		}

		protected override void OnPaused()
		{
			captureTimer.Cancel();
			captureTimer = null;
			base.OnPaused();
		}

		protected override void OnDestroyed()
		{
			// A destroy that does not finish the activity leaves the subscription and the capture
			// file in place.
			if (Activity.IsFinishing)
			{
				logger.RecordWritten -= OnRecordWritten;
				DeleteCaptureFile();
			}
			base.OnDestroyed();
		}

		private void OnRecordWritten(object sender, EventArgs e)
		{
			// Only the counter changes here; the timer tick shows the new value.
			recordCount++;
		}

		private void OnToggleClick(object sender, EventArgs e)
		{
			try
			{
				if (!isCapturing)
				{
					StartCapture();
				}
				else
				{
					StopCapture();
				}
			}
			catch (Exception ex)
			{
				// Because every check in StartCapture runs before the logger is touched, a
				// rejected input leaves the capture state unchanged.
				ShowError(ex.Message);
			}
		}

		private void OnShareClick(object sender, EventArgs e)
		{
			try
			{
				FileShareHelper.ShareFileAtPath(Activity, ResourceText.GetString(860589), ResourceText.GetString(860564), captureFilePath);
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}

		private void StartCapture()
		{
			if (!int.TryParse(bufferSizeText.Text, out var bufferSize))
			{
				throw new Exception(ResourceText.GetString(860556));
			}
			// Both IDs must be the same length, either 3 or 8 hex digits; 8 digits turn the filter
			// on.
			if (requestIdText.Text.Length != responseIdText.Text.Length)
			{
				throw new Exception(ResourceText.GetString(860543));
			}
			if (requestIdText.Text.Length != 8 && requestIdText.Text.Length != 3)
			{
				throw new Exception(ResourceText.GetString(860428));
			}
			if (responseIdText.Text.Length != 8 && responseIdText.Text.Length != 3)
			{
				throw new Exception(ResourceText.GetString(861883));
			}
			bool enableFilter = requestIdText.Text.Length == 8;
			if (!uint.TryParse(requestIdText.Text, NumberStyles.HexNumber, null, out var result))
			{
				throw new Exception(ResourceText.GetString(861803));
			}
			if (!uint.TryParse(responseIdText.Text, NumberStyles.HexNumber, null, out var result2))
			{
				throw new Exception(ResourceText.GetString(861768));
			}
			// The response ID may only use bits that are also set in the request ID. For example,
			// request 7FF with response 7E8 gives 7E8 and passes, but request 7E0 with response
			// 7E8 gives 7E0 and is rejected.
			if ((result2 & result) != result2)
			{
				throw new Exception(ResourceText.GetString(861738));
			}
			// Clearing the count and the old file first keeps the share button tied to the new
			// capture only.
			ResetRecordCount();
			DeleteCaptureFile();
			logger.BufferSize = bufferSize;
			logger.EnableFilter = enableFilter;
			logger.RequestId = result;
			logger.ResponseId = result2;
			string text = CreateCaptureFilePath();
			logger.StartLogging(text);
			// The path is stored only after StartLogging returns. If it throws, captureFilePath
			// stays null, so nothing is offered for sharing or deleted later.
			captureFilePath = text;
			isCapturing = true;
			UpdateControls();
		}

		private void StopCapture()
		{
			try
			{
				// The finally block leaves the capturing state even if StopLogging throws; the
				// exception still reaches OnToggleClick and is shown there.
				logger.StopLogging();
			}
			finally
			{
				isCapturing = false;
				UpdateControls();
			}
		}

		private void OnTimerTick(HandlerTimer timer)
		{
			UpdateRecordCount();
		}

		private string CreateCaptureFilePath()
		{
			DateTime now = DateTime.Now;
			// The file name is the current local time in a resource pattern plus a resource
			// suffix.
			string path = now.ToString(ResourceText.GetString(862157)) + ResourceText.GetString(862129);
			return Path.Combine(Dispatcher.CacheDirectory, path);
		}

		private void DeleteCaptureFile()
		{
			if (captureFilePath != null)
			{
				File.Delete(captureFilePath);
				// Setting the path to null makes a repeated call do nothing, and makes the label
				// and share button show that no file exists.
				captureFilePath = null;
			}
		}

		private void ResetRecordCount()
		{
			recordCount = 0;
		}

		private void UpdateControls()
		{
			toggleButton.Text = isCapturing ? ResourceText.GetString(862116) : ResourceText.GetString(862132);
			requestIdText.Enabled = !isCapturing;
			responseIdText.Enabled = !isCapturing;
			bufferSizeText.Enabled = !isCapturing;
			fileLabel.Text = ResourceText.GetString(862101) + ((captureFilePath == null) ? ResourceText.GetString(862094) : Path.GetFileName(captureFilePath));
			// Sharing is allowed only when capture has stopped, a file exists, and at least one
			// record was written.
			shareButton.Enabled = !isCapturing && captureFilePath != null && recordCount > 0;
			if (isCapturing)
			{
				Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
			}
			else
			{
				Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
			}
			IsBusy = isCapturing;
		}

		private void UpdateRecordCount()
		{
			countLabel.Text = string.Format(ResourceText.GetString(862082), recordCount);
		}

		private void ShowError(string message)
		{
			new AlertDialog.Builder(Activity).SetTitle(ResourceText.GetString(862078)).SetMessage(message).Create()
				.Show();
		}
	}
}
