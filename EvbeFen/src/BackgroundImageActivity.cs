/*
 * Lets the user choose between one background image for a whole dashboard or one per page, pick
 * images from the device and remove them. The activity hosts a private presenter that reads the
 * static Dashboard and BackgroundPath, so both must be set before the screen is created; they are
 * cleared when it is finally destroyed. The mode buttons change Dashboard.BackgroundMode and then
 * refresh the button colors, the page row and the image. The page buttons set currentIndex, which
 * chooses the indexed file in per-page mode. Images are stored as PNG bytes through
 * DashboardFileStore, either at BackgroundPath itself or per page index.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.XmlFiles;
using AndroidResult = Android.App.Result;

[Activity(Label = "Background image")]
internal class BackgroundImageActivity : PresenterActivity
{
	protected override Type PresenterType => typeof(BackgroundImageFragment);

	/// <summary>
	/// Edited in place: the mode buttons write BackgroundMode straight onto this object. Every
	/// helper reads BackgroundMode or Pages, so it must not be null while the presenter is alive.
	/// </summary>
	public static XmlDashboardFile Dashboard { get; set; }
	public static string BackgroundPath { get; set; }

	private class BackgroundImageFragment : ActivityHostBase<BackgroundImageActivity>
	{
		private Button singleButton { get; set; }
		private Button eachPageButton { get; set; }
		private HorizontalScrollView horizontalScrollView { get; set; }
		private Button addButton { get; set; }
		private Button removeButton { get; set; }
		private ImageView imageView { get; set; }
		private TextView noImageText { get; set; }

		/// <summary>
		/// Zero-based page index, starting at 0, so the first page is selected on entry. It is kept
		/// when the mode changes and only affects file access in ForEachPage mode.
		/// </summary>
		private int currentIndex;
		/// <summary>
		/// Holds one button per dashboard page, at its page index, so SetColorForCurrentIndex can
		/// highlight a page by position.
		/// </summary>
		private Button[] buttons;

		protected override void OnCreateWithState(Bundle savedInstanceState)
		{
			base.OnCreateWithState(savedInstanceState);
			// The layout must be inflated before any FindViewById below, or those lookups find
			// nothing.
			Activity.SetContentView(Resource.Layout.background_image_activity);
			Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));
			singleButton = Activity.FindViewById<Button>(Resource.Id.SingleImageButton);
			eachPageButton = Activity.FindViewById<Button>(Resource.Id.EachPageButton);
			horizontalScrollView = Activity.FindViewById<HorizontalScrollView>(Resource.Id.PageButtonsScroll);
			addButton = Activity.FindViewById<Button>(Resource.Id.AddImageButton);
			removeButton = Activity.FindViewById<Button>(Resource.Id.RemoveImageButton);
			imageView = Activity.FindViewById<ImageView>(Resource.Id.BackgroundImageView);
			noImageText = Activity.FindViewById<TextView>(Resource.Id.NoImageText);
			SetColor();
			// Must run before SetColorForCurrentIndex, which loops over the buttons array created
			// here.
			SetPageListButtons();
			ShowPageList();
			SetColorForCurrentIndex(currentIndex);
			ShowImage();
			singleButton.Click += ClickSingle;
			eachPageButton.Click += ClickEachPage;
			addButton.Click += ClickAdd;
			removeButton.Click += ClickRemove;
		}

		/// <summary>
		/// Canceled and a result without data are filtered out, and so is a pick that does not decode
		/// as an image. The request code is not checked because this screen starts only one kind of
		/// request.
		/// </summary>
		protected override void OnActivityResult(int requestCode, AndroidResult result, Intent data)
		{
			if (result == AndroidResult.Canceled || data?.Data == null)
			{
				return;
			}
			// A pick that cannot be decoded yields a null bitmap and is ignored below, leaving the
			// stored file untouched.
			var bitmap = BitmapFactory.DecodeStream(Activity.ContentResolver.OpenInputStream(data.Data));
			if (bitmap == null)
			{
				return;
			}
			imageView.SetImageBitmap(bitmap);
			imageView.Visibility = ViewStates.Visible;
			noImageText.Visibility = ViewStates.Invisible;
			removeButton.Enabled = true;
			using (MemoryStream stream = new MemoryStream())
			{
				// The image is stored as PNG so ShowImage can decode the same bytes with
				// BitmapFactory later.
				bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
				byte[] bytes = stream.ToArray();
				if (Dashboard.BackgroundMode == XmlDashboardBackgroundMode.Single)
				{
					DashboardFileStore.WriteDashboardBytes(BackgroundPath, bytes);
				}
				else
				{
					DashboardFileStore.WriteIndexedFileBytes(BackgroundPath, bytes, currentIndex);
				}
			}
		}

		protected override void OnFinalDestroy()
		{
			// Clearing the static state stops one dashboard's data from leaking into the next
			// launch.
			Dashboard = null;
			BackgroundPath = null;
			base.OnFinalDestroy();
		}

		private void SetPageListButtons()
		{
			// A dashboard with zero pages produces an empty row with no buttons.
			int buttonCount = Dashboard.Pages.Length;
			buttons = new Button[buttonCount];
			LinearLayout linearLayout = new LinearLayout(Activity)
			{
				LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent),
				Orientation = Orientation.Horizontal
			};
			for (int i = 0; i < buttonCount; i++)
			{
				// Tag holds the page index as a boxed int, which ClickPage unboxes to set
				// currentIndex.
				var button = new Button(Activity)
				{
					LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent),
					Tag = i
				};
				// The labels are one-based, so the button for index 0 reads "1".
				button.Text = $"{1 + i}";
				buttons[i] = button;
				button.Click += ClickPage;
				linearLayout.AddView(button);
			}
			horizontalScrollView.AddView(linearLayout);
		}

		private void SetColor()
		{
			var selectedColor = ResultColors.SuccessColor;
			var mode = Dashboard.BackgroundMode;
			var deselectedColor = Color.LightGray;
			if (mode == XmlDashboardBackgroundMode.Single)
			{
				singleButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(selectedColor);
				singleButton.SetTextColor(Color.White);
				eachPageButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(deselectedColor);
				eachPageButton.SetTextColor(Color.Black);
				return;
			}
			// A mode other than Single or ForEachPage leaves both tints as they were.
			if (mode != XmlDashboardBackgroundMode.ForEachPage)
			{
				return;
			}
			singleButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(deselectedColor);
			singleButton.SetTextColor(Color.Black);
			eachPageButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(selectedColor);
			eachPageButton.SetTextColor(Color.White);
		}

		private void ShowPageList()
		{
			if (Dashboard.BackgroundMode == XmlDashboardBackgroundMode.ForEachPage)
			{
				horizontalScrollView.Visibility = ViewStates.Visible;
				return;
			}
			horizontalScrollView.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// For example, with 4 pages and index 2, the third button gets the success tint and white
		/// text, and the other three get light gray with black text.
		/// </summary>
		private void SetColorForCurrentIndex(int index)
		{
			var selectedColor = ResultColors.SuccessColor;
			var deselectedColor = Color.LightGray;
			for (int i = 0; i < buttons.Length; i++)
			{
				var button = (TextView)buttons[i];
				bool selected = index == i;
				button.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(selected ? selectedColor : deselectedColor);
				button.SetTextColor(selected ? Color.White : Color.Black);
			}
		}

		private void ShowImage()
		{
			byte[] bytes;
			if (Dashboard.BackgroundMode == XmlDashboardBackgroundMode.Single)
			{
				bytes = DashboardFileStore.ReadDashboardBytes(BackgroundPath);
			}
			else
			{
				bytes = DashboardFileStore.ReadIndexedFileBytes(BackgroundPath, currentIndex);
			}
			// Null bytes mean no stored file. In that case the image is hidden, the placeholder
			// text is shown and Remove is disabled.
			imageView.SetImageBitmap(bytes != null ? BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length) : null);
			imageView.Visibility = bytes != null ? ViewStates.Visible : ViewStates.Invisible;
			noImageText.Visibility = bytes != null ? ViewStates.Invisible : ViewStates.Visible;
			removeButton.Enabled = bytes != null;
		}

		private void ClickSingle(object sender, EventArgs args)
		{
			// Files stored for the other mode are not deleted; switching only changes which file
			// ShowImage reads.
			Dashboard.BackgroundMode = XmlDashboardBackgroundMode.Single;
			SetColor();
			ShowPageList();
			ShowImage();
		}

		private void ClickEachPage(object sender, EventArgs args)
		{
			Dashboard.BackgroundMode = XmlDashboardBackgroundMode.ForEachPage;
			SetColor();
			ShowPageList();
			ShowImage();
		}

		private void ClickPage(object sender, EventArgs args)
		{
			Button pageButton = (Button)sender;
			// Casts back the boxed int Tag set in SetPageListButtons.
			currentIndex = (int)pageButton.Tag;
			SetColorForCurrentIndex(currentIndex);
			ShowImage();
		}

		private void ClickAdd(object sender, EventArgs args)
		{
			// Starts a pick for any image type. The result comes back to OnActivityResult, which
			// does not check request code 0.
			var myIntent = new Intent(Intent.ActionPick);
			myIntent.SetType("image/*");
			var intent = Intent.CreateChooser(myIntent, "Please select...");
			Activity.StartActivityOnce(myIntent, 0);
		}

		private void ClickRemove(object sender, EventArgs args)
		{
			// The file is deleted only from the Yes handler; No closes the dialog without changes.
			AlertDialog.Builder builder = new AlertDialog.Builder(Activity).SetMessage("Remove the image?").SetPositiveButton("Yes", RemoveConfirmed);
			builder.SetNegativeButton("No", (dialogSender, e) => { }).Create().Show();
		}

		private void RemoveConfirmed(object sender, DialogClickEventArgs e)
		{
			imageView.SetImageBitmap(null);
			imageView.Visibility = ViewStates.Invisible;
			noImageText.Visibility = ViewStates.Visible;
			removeButton.Enabled = false;
			// Deletes the same target that ShowImage reads for the current mode and index, so the
			// cleared view stays consistent with storage.
			if (Dashboard.BackgroundMode == XmlDashboardBackgroundMode.Single)
			{
				DashboardFileStore.DeleteDashboardFile(BackgroundPath);
				return;
			}
			DashboardFileStore.DeleteIndexedFile(BackgroundPath, currentIndex);
		}
	}
}
