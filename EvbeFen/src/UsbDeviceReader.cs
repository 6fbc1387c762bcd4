/*
 * Adapts a USB bulk channel to the transport interface. Writes go straight to the channel. Open
 * starts a background thread that reads chunks and raises DataReceived with a copy of each one.
 * Close sets the stop flag and closes the channel, then joins the thread. A read failure that
 * happens before Close raises StreamError on the main thread.
 */
using System;
using System.IO;
using System.Threading;

class UsbDeviceReader : Transport2
{
	readonly UsbBulkChannel _UsbInterfaceManaged;
	Thread _readThread;
	bool _stopped;

	public override event EventHandler<DataReceivedEventArgs> DataReceived;
	public event EventHandler StreamError;

	public override int Timeout
	{
		get { return _UsbInterfaceManaged.WriteTimeout; }
		set { _UsbInterfaceManaged.WriteTimeout = value; }
	}

	public override bool IsConnected
	{
		get { return _UsbInterfaceManaged.IsOpen; }
	}

	public UsbDeviceReader(Android.Hardware.Usb.UsbManager manager, Android.Hardware.Usb.UsbDevice device)
	{
		_UsbInterfaceManaged = new UsbBulkChannel(manager, device);
	}

	public override void Open()
	{
		_UsbInterfaceManaged.Open();
		_readThread = new Thread(ReadLoop);
		// The flag is reset before Start, so a reader created after an earlier Close does not exit
		// at once.
		_stopped = false;
		_readThread.Start();
		_readThread.Name = StringTable.GetString(75856);
	}

	public override void Close()
	{
		_stopped = true;
		_UsbInterfaceManaged.Close();
		_readThread.Join();
		_readThread = null;
	}

	public override void Write2(byte[] buffer, int offset, int length)
	{
		try
		{
			_UsbInterfaceManaged.Write(buffer, offset, length);
		}
		catch (Java.IO.IOException ex)
		{
			// Only the message of the Java exception is kept.
			throw new IOException(ex.Message);
		}
	}

	void ReadLoop()
	{
		try
		{
			var temp = new byte[16 * 1024];
			while (!_stopped)
			{
				var bytesReAdable = _UsbInterfaceManaged.Read(temp, 0, temp.Length);
				// A zero or negative count ends the loop without raising StreamError.
				if (bytesReAdable <= 0)
					break;
				if (DataReceived != null)
				{
					var received = new byte[bytesReAdable];
					// The buffer is reused by the next Read, so handlers get their own copy.
					Array.Copy(temp, received, bytesReAdable);
					DataReceived(this, new DataReceivedEventArgs(received));
				}
			}
		}
		catch (Exception)
		{
			// Exceptions thrown after Close are expected and are not reported.
			if (!_stopped)
			{
				// The handler is captured so that the delegate run later is the one that was
				// checked for null.
				var streamError = StreamError;
				if (streamError != null)
					AppHost.RunOnMainThread(() => streamError(this, null));
			}
		}
	}
}
