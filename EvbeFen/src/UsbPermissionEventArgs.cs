/*
 * Carries the outcome of a USB permission request: the device it concerned and whether access was
 * granted.
 */
using Android.Hardware.Usb;
using System;

class UsbPermissionEventArgs : EventArgs
{
  readonly UsbDevice usbDevice;
  readonly bool granted;

  public UsbDevice Device
  {
    get { return usbDevice; }
  }

  public bool Granted
  {
    get { return granted; }
  }

  public UsbPermissionEventArgs(UsbDevice usbDevice, bool granted)
  {
    this.usbDevice = usbDevice;
    this.granted = granted;
  }
}
