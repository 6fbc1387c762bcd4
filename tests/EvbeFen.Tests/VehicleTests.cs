using System;
using Android.App;
using Android.Runtime;
using Xunit;

// The vehicle and its ECUs' information on the stand-in vehicle interface (.ci/run starts it with its
// sample vehicle, whose engine answers at 7E0/7E8).
[Collection("Android device")]
public class VehicleTests
{
    // Generation A's state manager loads a vehicle chosen by its catalogue name and reads the ECM's VIN and
    // each ECU's calibration id, which its report lists; a name the catalogue does not hold is refused.
    [Fact]
    public async System.Threading.Tasks.Task ChosenVehicleLoadsWithTheVinAndCalibrationIdsItsEcusReport()
    {
        Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("EVBEFEN_ADAPTER")), "EVBEFEN_ADAPTER is not set: run the tests through .ci/run");
        ActivityThread.Current.Bind(new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
        var manager = SettingsManager.Instance;
        manager.Transport = new DeviceConnector(new Activity(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Assert.True(await manager.ValidateAsync(null, name => name.StartsWith("BT:"), System.Threading.CancellationToken.None));
        try
        {
            await Assert.ThrowsAsync<ArgumentException>(() => manager.SelectVehicleAsync("P0420", null, System.Threading.CancellationToken.None));
            await manager.SelectVehicleAsync(StringTable.GetString(43576), null, System.Threading.CancellationToken.None);
            Assert.IsType<EcuCalibrationProvider>(manager.CurrentVehicle);
            Assert.Equal("JF1ZD8H61PG000417", manager.ReadValue);
            Assert.Equal("A2WL510N", manager.ItemNames[manager.CurrentVehicle.EcmEntry]);
            // The vehicle report the info page shares: the VIN as its reason, each seed-key module's id.
            string report = ReportBuilder.BuildReport(manager.CurrentVehicle, manager.ReadValue, manager.ItemNames, manager.ItemStates);
            Assert.Contains("Reason: JF1ZD8H61PG000417", report);
            Assert.Contains("ECM" + Environment.NewLine + "Protocol: A2WL510N" + Environment.NewLine + "Unlocked: No", report);
        }
        finally
        {
            manager.Disconnect();
        }
    }
}
