/*
 * Edits a map item on an ECU through a background dispatcher. Starting builds a RomPatchReader,
 * opens the connection, reads the map size and raises ItemChanged with it before Start2 runs;
 * stopping reverses these steps and drops the reader. SelectItem queues a width change for the
 * dispatcher, and OnBeforeRun re-reads the size each pass, posting ItemChanged to the main thread
 * when it differs from the cached dimensions or IsActive2 is false.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;

#nullable disable
internal class ItemEditor : BackgroundDispatcher
{
    private RomPatchReader reader;
    private Dimensions dimensions;
    private readonly ProtocolHandler2 protocolHandler;
    private readonly EcuInfo2 ecuInfo;
    private EventHandler<Dimensions> itemChanged;

    private ProtocolHandler2 ProtocolHandler => this.protocolHandler;

    private EcuInfo2 EcuInfo => this.ecuInfo;

    public event EventHandler<Dimensions> ItemChanged
    {
      add
      {
        // Lock-free subscribe: the new handler is combined with the one read, and the loop retries
        // if another thread replaced the field before CompareExchange stored the result.
        EventHandler<Dimensions> eventHandler = this.itemChanged;
        EventHandler<Dimensions> comparand;
        do
        {
          comparand = eventHandler;
          eventHandler = Interlocked.CompareExchange<EventHandler<Dimensions>>(ref this.itemChanged, (EventHandler<Dimensions>) Delegate.Combine((Delegate) comparand, (Delegate) value), comparand);
        }
        while (eventHandler != comparand);
      }
      remove
      {
        EventHandler<Dimensions> eventHandler = this.itemChanged;
        EventHandler<Dimensions> comparand;
        do
        {
          comparand = eventHandler;
          eventHandler = Interlocked.CompareExchange<EventHandler<Dimensions>>(ref this.itemChanged, (EventHandler<Dimensions>) Delegate.Remove((Delegate) comparand, (Delegate) value), comparand);
        }
        while (eventHandler != comparand);
      }
    }

    public ItemEditor(IEcuSession session, EcuProvider provider)
      : base(session, provider)
    {
      this.ecuInfo = provider.EcmEntry;
      this.protocolHandler = this.CreateRequest(this.EcuInfo);
    }

    protected override void OnStart()
    {
      base.OnStart();
      this.reader = new RomPatchReader(this.EcuInfo, this.ProtocolHandler);
      this.OpenConnection(this.EcuInfo, this.ProtocolHandler);
      this.dimensions = this.reader.GetMapSize();
      // Copying to a local keeps the null check and the call on the same delegate even if a
      // handler unsubscribes in between.
      EventHandler<Dimensions> itemChanged = this.itemChanged;
      if (itemChanged != null)
        itemChanged((object) this, this.dimensions);
      this.Start2();
    }

    protected override void OnStop()
    {
      this.Stop2();
      base.OnStop();
      this.CloseConnection(this.EcuInfo, this.ProtocolHandler);
      this.reader = (RomPatchReader) null;
    }

    public Dimensions GetDimensions() => this.dimensions;

    public void SelectItem(int index)
    {
      if (!this.IsActive)
        throw new InvalidOperationException("Device isn't connected");
      this.EnqueueUnique((Action) (() =>
      {
        // The width is written through the reader first, then the cached dimensions take the same
        // value.
        this.reader.SetWidth(index);
        this.dimensions.Width = index;
      }), "Break");
    }

    protected override void OnBeforeRun()
    {
      Dimensions dimensions = this.reader.GetMapSize();
      // The event is skipped only when the size is unchanged and IsActive2 is true; with IsActive2
      // false, every pass raises ItemChanged again.
      if (dimensions.Equals((object) this.dimensions) && this.IsActive2)
        return;
      this.dimensions = dimensions;
      AppHost.RunOnMainThread((Action) (() =>
      {
        EventHandler<Dimensions> itemChanged = this.itemChanged;
        if ((itemChanged != null ? 1 : 0) == 0)
          return;
        // Uses the local read in this pass, not the field, so each posted event carries the size
        // from that pass.
        itemChanged((object) this, dimensions);
      }));
    }
}
