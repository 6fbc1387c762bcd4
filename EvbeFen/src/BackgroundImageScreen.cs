/*
 * Lets the user choose, preview and clear a background image for a dashboard, kept either as one
 * shared image or as one image per page. ViewDidLoad sets up the controls from
 * Settings.BackgroundMode, builds one numbered button per page and shows whatever image is stored
 * for the current mode and page. Picking an image starts a chooser activity, and
 * ActivityResultReceived decodes, previews and saves the result as PNG through BlockWriter. The
 * mode toggle, page buttons and clear dialog change Settings.BackgroundMode or selectedPage and
 * then reload the preview from storage. The image is stored under StorageKey, with a page index
 * added in per-page mode.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;
using Google.Android.Material.Button;
using Java.Lang;
using AlertDialog = Android.App.AlertDialog;
using Button = Android.Widget.Button;
using View = Android.Views.View;

internal class BackgroundImageScreen : HudViewControllerBase
{
    /// <summary>
    /// Static, so the request code is allocated once for the type and shared by every instance of
    /// this screen.
    /// </summary>
    private static int pickImageRequestCode = ViewController.AllocateRequestCode();

    /// <summary>
    /// Zero-based index of the page whose image is shown and edited; it starts at 0, so the first
    /// page is selected when the screen opens.
    /// </summary>
    private int selectedPage;

    private Button[] pageButtons;

    private View contentView;

    private MaterialButtonToggleGroup modeToggleGroup;

    private Button singleModeButton;

    private Button perPageModeButton;

    private HorizontalScrollView pageScrollView;

    private Button chooseImageButton;

    private Button clearImageButton;

    private ImageView previewImageView;

    private TextView noImageTextView;

    private DashboardFile settings;

    private string storageKey;

    protected override int LayoutId => Resource.Layout.background_image_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    private View ContentView
    {
        get
        {
            return contentView;
        }

        set
        {
            contentView = value;
        }
    }

    [Bind(Resource.Id.background_color_type)]
    private MaterialButtonToggleGroup ModeToggleGroup
    {
        get
        {
            return modeToggleGroup;
        }

        set
        {
            modeToggleGroup = value;
        }
    }

    [Bind(Resource.Id.single_mode_button)]
    private Button SingleModeButton
    {
        get
        {
            return singleModeButton;
        }

        set
        {
            singleModeButton = value;
        }
    }

    [Bind(Resource.Id.per_page_mode_button)]
    private Button PerPageModeButton
    {
        get
        {
            return perPageModeButton;
        }

        set
        {
            perPageModeButton = value;
        }
    }

    [Bind(Resource.Id.page_scroll_view)]
    private HorizontalScrollView PageScrollView
    {
        get
        {
            return pageScrollView;
        }

        set
        {
            pageScrollView = value;
        }
    }

    [Bind(Resource.Id.choose_image_button)]
    private Button ChooseImageButton
    {
        get
        {
            return chooseImageButton;
        }

        set
        {
            chooseImageButton = value;
        }
    }

    [Bind(Resource.Id.clear_image_button)]
    private Button ClearImageButton
    {
        get
        {
            return clearImageButton;
        }

        set
        {
            clearImageButton = value;
        }
    }

    [Bind(Resource.Id.preview_image_view)]
    private ImageView PreviewImageView
    {
        get
        {
            return previewImageView;
        }

        set
        {
            previewImageView = value;
        }
    }

    [Bind(Resource.Id.no_image_text_view)]
    private TextView NoImageTextView
    {
        get
        {
            return noImageTextView;
        }

        set
        {
            noImageTextView = value;
        }
    }

    /// <summary>
    /// Must be assigned before ViewDidLoad runs, because loading the view reads BackgroundMode and
    /// Pages from it.
    /// </summary>
    public DashboardFile Settings
    {
        get
        {
            return settings;
        }

        set
        {
            settings = value;
        }
    }

    /// <summary>
    /// Key passed to every BlockWriter load, save and delete call, so it decides which stored image
    /// or images this screen works on.
    /// </summary>
    public string StorageKey
    {
        get
        {
            return storageKey;
        }

        set
        {
            storageKey = value;
        }
    }

    public override void Init()
    {
        base.Init();
        Title = StringTable.GetString(128293);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(ContentView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        // Any mode other than Single checks the per-page button.
        if (Settings.BackgroundMode == BackgroundMode.Single)
        {
            ModeToggleGroup.Check(Resource.Id.single_mode_button);
        }
        else
        {
            ModeToggleGroup.Check(Resource.Id.per_page_mode_button);
        }

        // BuildPageButtons must run before HighlightPageButton, which walks the pageButtons array
        // it creates. Click handlers are attached only once the initial state is on screen.
        BuildPageButtons();
        UpdatePageSelectorVisibility();
        HighlightPageButton(selectedPage);
        ShowStoredImage();
        SingleModeButton.Click += OnSingleModeClick;
        PerPageModeButton.Click += OnPerPageModeClick;
        ChooseImageButton.Click += OnChooseImageClick;
        ClearImageButton.Click += OnClearImageClick;
    }

    /// <summary>
    /// Does not look at requestCode, so any non-cancelled result that reaches this screen is
    /// treated as a picked image.
    /// </summary>
    protected override void ActivityResultReceived(int requestCode, global::Android.App.Result resultCode, Intent data)
    {
        base.ActivityResultReceived(requestCode, resultCode, data);
        if (resultCode == Android.App.Result.Canceled)
        {
            return;
        }

        Android.Graphics.Bitmap bitmap = null;
        // The bitmap stays null if there is no data, no URI, no resolver, no stream or an
        // undecodable stream, and all of these end in the same error message.
        global::Android.Net.Uri uri = data != null ? data.Data : null;
        if (uri != null)
        {
            global::Android.Content.ContentResolver resolver = base.Activity.ContentResolver;
            if (resolver != null)
            {
                System.IO.Stream stream = resolver.OpenInputStream(data.Data);
                if (stream != null)
                {
                    bitmap = BitmapFactory.DecodeStream(stream);
                }
            }
        }

        if (bitmap == null)
        {
            ShowMessage(StringTable.GetString(128387));
            return;
        }

        // Rejects bitmaps whose decoded pixel data exceeds 104857600 bytes (100 × 1024 × 1024).
        // For example, a 4000 × 3000 image at 4 bytes per pixel is 48,000,000 bytes and is
        // accepted.
        if (bitmap.ByteCount > 104857600)
        {
            ShowMessage(StringTable.GetString(128481));
            return;
        }

        PreviewImageView.SetImageBitmap(bitmap);
        PreviewImageView.Visibility = ViewStates.Visible;
        NoImageTextView.Visibility = ViewStates.Invisible;
        ClearImageButton.Enabled = true;
        // The preview already shows the new bitmap, and here it is encoded as lossless PNG so that
        // reloading it through ShowStoredImage gives the same pixels.
        using (MemoryStream memoryStream = new MemoryStream())
        {
            bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, memoryStream);
            byte[] imageBytes = memoryStream.ToArray();
            // Saves to the shared slot in Single mode and otherwise to the slot of the selected
            // page, matching the slot ShowStoredImage reads in each mode.
            if (Settings.BackgroundMode == BackgroundMode.Single)
            {
                BlockWriter.SaveImage(StorageKey, imageBytes);
            }
            else
            {
                BlockWriter.SavePageImage(StorageKey, imageBytes, selectedPage);
            }
        }
    }

    private void BuildPageButtons()
    {
        // With zero pages the array and row are empty, so no page can be picked and selectedPage
        // stays 0.
        int pageCount = Settings.Pages.Length;
        pageButtons = new Button[pageCount];
        // -2 and -1 are Android's WRAP_CONTENT and MATCH_PARENT, so the row is as wide as its
        // buttons and fills the scroll view's height, letting it scroll sideways.
        LinearLayout buttonRow = new LinearLayout(Activity)
        {
            LayoutParameters = new FrameLayout.LayoutParams(-2, -1),
            Orientation = Orientation.Horizontal
        };
        for (int page = 0; page < pageCount; page++)
        {
            // The zero-based page index goes in Tag so the shared click handler can tell which
            // page was tapped.
            Button pageButton = new Button(Activity)
            {
                LayoutParameters = new LinearLayout.LayoutParams(-2, -2),
                Tag = page
            };
            // Labels are one-based: the button for index 2 reads "3".
            pageButton.Text = (page + 1).ToString();
            pageButton.Click += OnPageButtonClick;
            pageButtons[page] = pageButton;
            buttonRow.AddView(pageButton);
        }

        PageScrollView.AddView(buttonRow);
    }

    private void UpdatePageSelectorVisibility()
    {
        // The page row is only shown in ForEachPage mode; Gone also removes it from the layout.
        if (Settings.BackgroundMode == BackgroundMode.ForEachPage)
        {
            PageScrollView.Visibility = ViewStates.Visible;
        }
        else
        {
            PageScrollView.Visibility = ViewStates.Gone;
        }
    }

    private void HighlightPageButton(int page)
    {
        Android.Graphics.Color normalColor = Android.Graphics.Color.LightGray;
        Android.Graphics.Color selectedColor = StatusColors.SuccessColor;
        // Repaints every button, so the previously selected one goes back to gray with black text.
        for (int index = 0; index < pageButtons.Length; index++)
        {
            Button pageButton = pageButtons[index];
            bool isSelected = page == index;
            pageButton.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(isSelected ? selectedColor : normalColor);
            pageButton.SetTextColor(isSelected ? Android.Graphics.Color.White : Android.Graphics.Color.Black);
        }
    }

    private void ShowStoredImage()
    {
        // Picks the storage slot the same way OnClearConfirmed does; a null result means nothing
        // is stored there.
        byte[] imageBytes = Settings.BackgroundMode == BackgroundMode.ForEachPage
                ? BlockWriter.LoadPageImage(StorageKey, selectedPage)
                : BlockWriter.LoadImage(StorageKey);
        if (imageBytes != null)
        {
            PreviewImageView.SetImageBitmap(BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length));
        }
        else
        {
            PreviewImageView.SetImageBitmap(null);
        }

        // Exactly one of the preview and the placeholder text is visible, and clearing is only
        // possible when an image exists.
        PreviewImageView.Visibility = imageBytes != null ? ViewStates.Visible : ViewStates.Invisible;
        NoImageTextView.Visibility = imageBytes != null ? ViewStates.Invisible : ViewStates.Visible;
        ClearImageButton.Enabled = imageBytes != null;
    }

    private void OnSingleModeClick(object sender, EventArgs e)
    {
        // Switching mode only changes the in-memory setting and reloads the preview; images stored
        // under the other mode are kept.
        Settings.BackgroundMode = BackgroundMode.Single;
        UpdatePageSelectorVisibility();
        ShowStoredImage();
    }

    private void OnPerPageModeClick(object sender, EventArgs e)
    {
        Settings.BackgroundMode = BackgroundMode.ForEachPage;
        UpdatePageSelectorVisibility();
        ShowStoredImage();
    }

    private void OnPageButtonClick(object sender, EventArgs e)
    {
        Button pageButton = (Button)sender;
        // Reverses the Tag set in BuildPageButtons; the highlight and preview then follow the new
        // page.
        selectedPage = (int)pageButton.Tag;
        HighlightPageButton(selectedPage);
        ShowStoredImage();
    }

    private void OnChooseImageClick(object sender, EventArgs e)
    {
        Intent pickIntent = new Intent(StringTable.GetString(128102));
        pickIntent.SetType(StringTable.GetString(128182));
        Intent chooserIntent = Intent.CreateChooser(pickIntent, StringTable.GetString(129807));
        // The result comes back to ActivityResultReceived, which decodes and saves the image.
        StartActivityForResult(chooserIntent, pickImageRequestCode);
    }

    private void OnClearImageClick(object sender, EventArgs e)
    {
        // Deletion waits for confirmation; the negative button has an empty handler, so it only
        // closes the dialog.
        AlertDialog.Builder builder = new AlertDialog.Builder(Activity).SetMessage(StringTable.GetString(129851))
                .SetPositiveButton(StringTable.GetString(129980), OnClearConfirmed)
                .SetNegativeButton(StringTable.GetString(130021), delegate (object dialogSender, DialogClickEventArgs dialogArgs)
                { });
        builder.Create().Show();
    }

    private void OnClearConfirmed(object sender, DialogClickEventArgs e)
    {
        PreviewImageView.SetImageBitmap(null);
        PreviewImageView.Visibility = ViewStates.Invisible;
        NoImageTextView.Visibility = ViewStates.Visible;
        ClearImageButton.Enabled = false;
        // Deletes only the slot for the current mode, so clearing a page in per-page mode leaves
        // the shared image and other pages' images stored.
        if (Settings.BackgroundMode == BackgroundMode.ForEachPage)
        {
            BlockWriter.DeletePageImage(StorageKey, selectedPage);
        }
        else
        {
            BlockWriter.DeleteImage(StorageKey);
        }
    }
}
