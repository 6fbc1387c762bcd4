/*
 * Wraps a UsbDeviceSession as a serial transport with a background reader. Open opens the session
 * and starts a thread that reads into a reused 16384-byte buffer and raises DataReceived with a
 * right-sized copy of each chunk. Close sets stop, waits for that thread and only then closes the
 * session. A read error ends the thread and, unless a close was under way, raises ConnectionFailed
 * through Dispatcher.Post.
 */
using Android.Hardware.Usb;
using System;
using System.IO;
using System.Threading;

class UsbSerialConnection : Transport2
{
  readonly UsbDeviceSession core;
  Thread inputThread;
  bool stop;

  event EventHandler<DataReceivedEventArgs> serialPortHandler;
  public override event EventHandler<DataReceivedEventArgs> DataReceived
  {
    add
    {
      EventHandler<DataReceivedEventArgs> handler2;
      EventHandler<DataReceivedEventArgs> handler = serialPortHandler;
      do
      {
        handler2 = handler;
        // A mismatch from CompareExchange means another thread swapped the delegate, so the
        // combine is retried against the newer value.
        handler = System.Threading.Interlocked.CompareExchange(ref serialPortHandler, (EventHandler<DataReceivedEventArgs>)System.Delegate.Combine(handler2, value), handler);
      } while (handler != handler2);
    }
    remove
    {
      EventHandler<DataReceivedEventArgs> handler2;
      EventHandler<DataReceivedEventArgs> handler = serialPortHandler;
      do
      {
        handler2 = handler;
        handler = System.Threading.Interlocked.CompareExchange(ref serialPortHandler, (EventHandler<DataReceivedEventArgs>)System.Delegate.Remove(handler2, value), handler);
      } while (handler != handler2);
    }
  }

  event EventHandler serialError;
  public event EventHandler ConnectionFailed
  {
    add
    {
      EventHandler handler2;
      EventHandler handler = serialError;
      do
      {
        handler2 = handler;
        handler = System.Threading.Interlocked.CompareExchange(ref serialError, (EventHandler)System.Delegate.Combine(handler2, value), handler);
      } while (handler != handler2);
    }
    remove
    {
      EventHandler handler2;
      EventHandler handler = serialError;
      do
      {
        handler2 = handler;
        handler = System.Threading.Interlocked.CompareExchange(ref serialError, (EventHandler)System.Delegate.Remove(handler2, value), handler);
      } while (handler != handler2);
    }
  }

  public override int Timeout
  {
    get
    {
      return core.ReadTimeout;
    }
    set
    {
      core.ReadTimeout = value;
    }
  }

  public override bool IsConnected
  {
    get
    {
      return core.IsOpen;
    }
  }

  public UsbSerialConnection(UsbManager usbManager, UsbDevice usbDevice)
  {
    core = new UsbDeviceSession(usbManager, usbDevice);
  }

  public override void Open()
  {
    core.Open();
    inputThread = new Thread(InputThreadExecute);
    inputThread.Name = "DrareTo.Binary Input Thread";
    // Reset before Start because a previous Close left it true; otherwise the new thread would
    // exit at once.
    stop = false;
    inputThread.Start();
  }

  public override void Close()
  {
    stop = true;
    inputThread.Join();        // wait until the input thread is finished
    // Closed only after the reader has stopped, so no read runs against a closed session.
    core.Close();
    inputThread = null;
  }

  public override void Write2(byte[] buffer, int offset, int count)
  {
    try
    {
      core.Write(buffer, offset, count);
    }
    catch (Java.IO.IOException e)
    {
      // Only the message is carried over; the Java exception is not kept as the inner exception.
      throw new System.IO.IOException(e.Message);
    }
  }

  private void InputThreadExecute()
  {
    byte[] rcvbuffer = null;
    var buffer = new byte[16384];

    try
    {
      while (!stop)
      {
        int len = core.Read(buffer, 0, buffer.Length);

        // A read that timed out with nothing (zero) is tried again until Close sets stop; a
        // failed read throws.
        if (len <= 0)
          continue;

        if (serialPortHandler != null)
        {
          // A fresh array of exactly len bytes, for example 5 for a 5-byte read, lets subscribers
          // keep it while buffer is overwritten by the next read.
          rcvbuffer = new byte[len];

          Array.Copy(buffer, rcvbuffer, len);

          // Handlers run on the input thread, so a slow handler delays the next read.
          serialPortHandler(this, new DataReceivedEventArgs(rcvbuffer));
        }
      }
    }
    catch (Exception)
    {
      // An exception after Close set stop is treated as part of shutdown and is not reported.
      if (stop == false)
      {
        var handler = serialError;
        if (handler != null)
        {
          Dispatcher.Post(() => {
                            handler(this, null);
                          }
          );
        }
      }
    }
  }
}
