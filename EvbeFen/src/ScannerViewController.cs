/*
 * Scans QR codes with the back camera and reports each decoded text through the ScanResultReceived
 * event. The camera starts when the activity starts, after the camera permission is checked or
 * requested, and it stops when the activity stops. The CameraX provider binds a preview and an
 * analysis use case to the activity; the nested analyzer decodes each frame's first plane with
 * ZXing and calls back into the controller on the main thread. One status area, with a text and a
 * button, replaces the preview when the permission is denied or the camera fails to start.
 */
using System;
using System.Linq;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using AndroidX.Camera.Core;
using AndroidX.Camera.Lifecycle;
using AndroidX.Camera.View;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using ZXing.Android;

internal class ScannerViewController : ViewController
{
    /// <summary>
    /// Hands each analysis frame to a ZXing reader limited to QR codes and forwards any decoded
    /// text to the owning controller.
    /// </summary>
    class ImageAnalyzer : Java.Lang.Object, ImageAnalysis.IAnalyzer
    {
        readonly ScannerViewController controller;
        readonly BarcodeReader reader;

        public ImageAnalyzer(ScannerViewController navcontroller)
        {
            controller = navcontroller;
            reader = new BarcodeReader();
            reader.Options.PossibleFormats = new ZXing.BarcodeFormat[] { ZXing.BarcodeFormat.QR_CODE };
        }

        /// <summary>
        /// The frame is closed after the try block, so it is released even when decoding throws;
        /// CameraX sends no further frames to the analyzer until the current one is closed. Decode
        /// errors are swallowed, so a frame without a code simply yields nothing.
        /// </summary>
        public void Analyze(IImageProxy image)
        {
            try
            {
                // In YUV_420_888 output, plane 0 holds luminance, which is all that
                // PlanarYUVLuminanceSource reads for a full-frame crop at offset 0,0.
                Java.Nio.ByteBuffer buffer = image.GetPlanes()[0].Buffer;
                byte[] bytes = new byte[buffer.Capacity()];
                buffer.Get(bytes);

                int width = image.Width;
                int height = image.Height;

                ZXing.PlanarYUVLuminanceSource source = new ZXing.PlanarYUVLuminanceSource(bytes, width, height, 0, 0, width, height, false);

                ZXing.Result result = reader.Decode(source);
                // This fires once for every frame that decodes, so the same text can arrive many
                // times while a code stays in view.
                if (result != null)
                    controller.RaiseScanResultReceived(result.Text);
            }
            catch { }
            image.Close();
        }
    }

    /// <summary>
    /// Static, so all instances share one request code, which PermissionsResultReceived matches
    /// against.
    /// </summary>
    static readonly int RequestCameraPermission = AllocateRequestCode();
    ProcessCameraProvider cameraProcessProvider;

    public ScannerViewController()
    {
        Title = StringTable.GetString(81678);
    }

    private FrameLayout previewHolder;
    private PreviewView previewView;
    public event EventHandler<string> ScanResultReceived;
    private LinearLayout buttonHolder;
    private TextView textview;

    private Google.Android.Material.Button.MaterialButton button;


    public override void LoadView()
    {
        var view = new LinearLayout(Activity)
        {
            Orientation = Orientation.Vertical
        };

        var appBarLayout = new Google.Android.Material.AppBar.AppBarLayout(Activity)
        {
            LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
        };
        appBarLayout.FitsSystemWindows = true;

        int toolbarHeight = (int)ThemeResolver.ResolveDimension(Theme, EvbeFen.Android.Resource.Attribute.actionBarSize);
        var toolbar = new Google.Android.Material.AppBar.MaterialToolbar(Activity)
        {
            LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, toolbarHeight)
        };


        previewHolder = new FrameLayout(Activity)
        {
            LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
        };



        // The preview and the status area start hidden and share one FrameLayout. The later code
        // shows one of them at a time.
        previewView = new PreviewView(Activity)
        {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
            Visibility = ViewStates.Gone
        };


        buttonHolder = new LinearLayout(Activity)
        {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
            Orientation = Orientation.Vertical,
            Visibility = ViewStates.Gone
        };
        buttonHolder.SetGravity(GravityFlags.Center);

        textview = new TextView(Activity)
        {
            LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent),
            Gravity = GravityFlags.Center
        };
        textview.SetTextColor(Android.Graphics.Color.Gray);


        button = new Google.Android.Material.Button.MaterialButton(Activity);
        // -2 is WRAP_CONTENT for both dimensions. The 50 margin is in raw pixels.
        button.LayoutParameters = new FrameLayout.LayoutParams(-2, -2)
        {
            TopMargin = 50,
        };


        previewHolder.AddView(previewView);
        previewHolder.AddView(buttonHolder);
        buttonHolder.AddView(textview);
        buttonHolder.AddView(button);

        appBarLayout.AddView(toolbar);
        view.AddView(appBarLayout);
        view.AddView(previewHolder);


        View = view;
        Toolbar = toolbar;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();


        button.Click += Button_Click;



        // Set up view layout settings to properly work with device's insets and
        // system UI settings.
        InsetsExtensions.SetWindowInsetsListener(View, new ApplyWindowInsetsCompat(OnResultApplyWindowInsets));
        // Insets are applied once at the root. The listener below pads the toolbar and the status
        // area by hand.
        InsetsExtensions.SetInsetsPadding(buttonHolder, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
    }

    public override void CompatActivityOnStart()
    {
        base.CompatActivityOnStart();
        InitializeCameraSource();
    }

    public override void CompatActivityOnStop()
    {
        // Unbinding comes before the base call. It mirrors the start path, where the base call
        // runs before the camera starts.
        StopCameraSource();
        base.CompatActivityOnStop();
    }
    private WindowInsetsCompat OnResultApplyWindowInsets(View view, WindowInsetsCompat input)
    {
        // For example, an 80 px cutout on the left pads the toolbar and the status area 80 px on
        // that side. Only the status area also takes the bottom inset.
        int type = WindowInsetsCompat.Type.SystemBars() | WindowInsetsCompat.Type.DisplayCutout();

        Insets safeInsetRect = input.GetInsets(type);
        Toolbar.SetPadding(safeInsetRect.Left, 0, safeInsetRect.Right, 0);
        buttonHolder.SetPadding(safeInsetRect.Left, 0, safeInsetRect.Right, safeInsetRect.Bottom);

        // Returning Consumed stops the insets from reaching child views, so no child pads itself a
        // second time.
        return WindowInsetsCompat.Consumed;
    }


    protected override void PermissionsResultReceived(int requestCode, string[] permissions, Permission[] grantResults)
    {
        if (requestCode == RequestCameraPermission)
        {
            // An empty grantResults array passes All, so that case also launches the camera.
            if (grantResults.All(grantResult => grantResult == Permission.Granted))
                LaunchCamera();
            else
                NoCameraPermissions();
        }
    }

    void InitializeCameraSource()
    {
        if (CheckSelfPermission(StringTable.GetString(81723)) == Permission.Granted)
            LaunchCamera();
        else
            RequestPermissions(new[] { StringTable.GetString(81723) }, RequestCameraPermission);
    }

    void LaunchCamera()
    {
        buttonHolder.Visibility = ViewStates.Gone;

        var cameraProviderFuture = ProcessCameraProvider.GetInstance(ApplicationContext);

        // The listener runs on the main executor after the provider future completes, so Get
        // returns without blocking and the views can be touched here.
        cameraProviderFuture.AddListener(new Java.Lang.Runnable(() =>
        {
            var cameraProvider = (ProcessCameraProvider)cameraProviderFuture.Get();

            // If the controller was detached while waiting, nothing is bound.
            if (!IsAttachedToActivity)
                return;

            try
            {
                var preview = new Preview.Builder().Build();
                var imageAnalyzer = new ImageAnalysis.Builder()
                    .SetOutputImageFormat(ImageAnalysis.OutputImageFormatYuv420888)
                    .SetBackpressureStrategy(ImageAnalysis.StrategyKeepOnlyLatest)
                    .Build();
                preview.SetSurfaceProvider(previewView.SurfaceProvider);

                var cameraSelector = CameraSelector.DefaultBackCamera;
                if (!cameraProvider.HasCamera(cameraSelector))
                    throw new Exception(StringTable.GetString(81482));

                imageAnalyzer.SetAnalyzer(ContextCompat.GetMainExecutor(ApplicationContext), new ImageAnalyzer(this));
                // Unbinding first lets a repeated launch, such as a second start or a late
                // permission grant, replace earlier use cases instead of adding to them.
                cameraProvider.UnbindAll();
                cameraProvider.BindToLifecycle((AndroidX.Lifecycle.ILifecycleOwner)Activity, cameraSelector, preview, imageAnalyzer);

                // The provider is stored only after a successful bind. StopCameraSource uses it as
                // the sign that there is something to unbind.
                cameraProcessProvider = cameraProvider;

                previewView.Visibility = ViewStates.Visible;
            }
            catch (Exception exc)
            {
                // On failure, including the no-back-camera case, the exception message is shown in
                // place of the preview, with the button hidden.
                cameraProvider.UnbindAll();
                SetStatusText(exc.Message);
            }

        }), ContextCompat.GetMainExecutor(ApplicationContext));
    }

    /// <summary>
    /// Shows the status area with a message and the button, which leads outside the app through
    /// Button_Click.
    /// </summary>
    void NoCameraPermissions()
    {
        textview.Text = StringTable.GetString(81756);
        button.Text = StringTable.GetString(81849);
        button.Visibility = ViewStates.Visible;
        previewView.Visibility = ViewStates.Gone;
        buttonHolder.Visibility = ViewStates.Visible;
    }

    void SetStatusText(string text)
    {
        textview.Text = text;
        buttonHolder.Visibility = ViewStates.Visible;
        previewView.Visibility = ViewStates.Gone;
        button.Visibility = ViewStates.Gone;
    }

    void StopCameraSource()
    {
        // Without a bound provider, as after a failed launch or a second stop, this returns
        // without doing anything.
        if (cameraProcessProvider == null)
            return;

        previewView.Visibility = ViewStates.Gone;
        cameraProcessProvider.UnbindAll();
        cameraProcessProvider = null;
    }


    private void Button_Click(object sender, EventArgs e)
    {
        // Builds a URI from a table string as the scheme and this package's name, then starts an
        // activity with an intent whose action is another table string.
        Android.Net.Uri uri = Android.Net.Uri.FromParts(StringTable.GetString(81434), ApplicationContext.PackageName, null);
        var settingsIntent = new Android.Content.Intent(StringTable.GetString(81426), uri);
        StartActivity(settingsIntent);
    }


    void RaiseScanResultReceived(string message)
    {
        // The handler is copied to a local first, so a subscriber removed between the check and
        // the call cannot make the call hit null.
        var handler = ScanResultReceived;
        if (handler == null)
            return;
        handler(this, message);
    }


}
