using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using EvbeFen.Android.Viewtiful;
using Xunit;

[Collection("Android device")]
public class GenerationAStartTests
{
    [Fact]
    public void ApplicationHostStartsAndMainActivityShowsTheTunerChoiceOnTheFirstRun()
    {
        Looper.PrepareMainLooper();
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        SettingsManager.Instance.Settings.IsFirstRun = true;
        // Started as the launcher does, but not marked the launch activity, which the other generation's tests take.
        app.StartActivity(new Intent(app, typeof(DrareTo.MainActivity)));
        while (Looper.MainLooper.RunPending() > 0) { }
        var start = Assert.IsType<DrareTo.MainActivity>(ActivityThread.Current.Top);
        var navigation = Assert.IsType<NavigationController>(start.ViewController);
        Assert.IsType<MenuController>(navigation.TopViewController);
        Assert.False(SettingsManager.Instance.Settings.IsFirstRun);
        start.Finish();
        while (Looper.MainLooper.RunPending() > 0) { }
    }

    [Fact]
    public void EveryRegisteredVehicleIsMadeByItsNameAndItsStepChainAddsEachModuleOnce()
    {
        string[] names = EcuProvider.GetNames();
        Assert.NotEmpty(names);
        Assert.All(names, name => Assert.NotNull(EcuProvider.Create(name)));
        // The command groups add their modules through step chains started by drawn values.
        Assert.Equal(32, new MenuBuilder().Entries.Length);
        Assert.Equal(18, new EditCommandGroup().Entries.Select(e => e.GetType()).Distinct().Count());
        Assert.IsType<TcmProfile>(new FileCommandGroup().TcmEntry);
    }
}
