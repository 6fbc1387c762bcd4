namespace EvbeFen.Android
{
    /// <summary>
    /// Called once for each adapter a BLE scan finds.
    /// </summary>
    public delegate void BleScanCallback(BleDevice device);
}
