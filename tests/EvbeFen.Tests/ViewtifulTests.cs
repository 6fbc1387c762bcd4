using System.Collections.Generic;
using Android.Widget;
using Google.Android.Material.Slider;
using AndroidX.AppCompat.App;
using EvbeFen.Android.Viewtiful;
using Xunit;

public class ViewtifulTests
{
    class Screen : ViewController
    {
        readonly string name;
        readonly List<string> log;
        public Screen(string name, List<string> log) { this.name = name; this.log = log; }
        [Bind(7)] public TextView Label { get; set; }
        public override void LoadView() { var frame = new FrameLayout(Activity); frame.AddView(new TextView(Activity) { Id = 7 }); View = frame; }
        public override void Init() { base.Init(); log.Add(name + " Init"); }
        public override void DeInit() { base.DeInit(); log.Add(name + " DeInit"); }
        public override void ViewDidLoad() => log.Add(name + " ViewDidLoad");
        public override void ViewWillAppear(bool animated) => log.Add(name + " WillAppear");
        public override void ViewDidAppear(bool animated) => log.Add(name + " DidAppear");
        public override void ViewWillDisappear(bool animated) => log.Add(name + " WillDisappear");
        public override void ViewDidDisappear(bool animated) => log.Add(name + " DidDisappear");
    }

    [Fact]
    public void NavigationControllerPushAndPopFanOutTheLifecycle()
    {
        var log = new List<string>();
        var root = new Screen("root", log);
        var next = new Screen("next", log);
        var navigation = new NavigationController(root) { Activity = new AppCompatActivity() };
        navigation.InvokeInit();
        navigation.DoLoadView();
        Assert.Equal(new[] { "root Init", "root ViewDidLoad" }, log);
        Assert.Equal(7, root.Label.Id);

        log.Clear();
        navigation.PushViewController(next, false);
        Assert.Equal(new[] { "root WillDisappear", "next Init", "next ViewDidLoad", "next WillAppear", "next DidAppear", "root DidDisappear" }, log);
        Assert.Same(next, navigation.TopViewController);
        Assert.False(root.IsAttachedToActivity);
        Assert.Same(navigation, next.NavigationController);

        log.Clear();
        Assert.Same(next, navigation.PopViewController(false));
        Assert.Equal(new[] { "next WillDisappear", "root ViewDidLoad", "root WillAppear", "root DidAppear", "next DidDisappear", "next DeInit" }, log);
        Assert.Equal(new ViewController[] { root }, navigation.ViewControllers);
        Assert.False(next.IsAlive);
        Assert.Null(next.NavigationController);
        Assert.False(navigation.BackPressed());
    }

    class Picker : IColorPickerView
    {
        public readonly List<float> Values = new List<float>();
        public void OnSliderValueChanged(Slider slider, float value, bool fromUser) => Values.Add(value);
    }

    [Fact]
    public void SliderValueChangesReachTheAttachedView()
    {
        var slider = new Slider(null);
        var picker = new Picker();
        slider.AddValueChangeListener(picker);
        slider.Value = 3;
        slider.Value = 7;
        Assert.Equal(new[] { 3f, 7f }, picker.Values);
    }

    // A controller keeping its label's text in its view state, as the app's screens keep theirs.
    class StatefulScreen : Screen
    {
        string saved;
        public StatefulScreen(string name, List<string> log) : base(name, log) { }
        public override void SaveViewState() { base.SaveViewState(); saved = Label.Text; }
        public override void RestoreViewState() { base.RestoreViewState(); Label.Text = saved; }
    }

    // Setting the stack back to a controller that was covered (a pop-like change) brings back the state it saved when
    // covered, as a pop does.
    [Fact]
    public void SettingTheStackBackToACoveredControllerRestoresItsViewState()
    {
        var log = new List<string>();
        var root = new StatefulScreen("root", log);
        var navigation = new NavigationController(root) { Activity = new AppCompatActivity() };
        navigation.InvokeInit();
        navigation.DoLoadView();
        root.Label.Text = "typed";
        navigation.PushViewController(new Screen("next", log), false);
        navigation.SetViewControllers(new ViewController[] { root }, false);
        Assert.Same(root, navigation.TopViewController);
        Assert.Equal("typed", root.Label.Text);
    }
}
