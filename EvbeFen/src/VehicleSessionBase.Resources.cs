/*
 * Collects calibration IDs and ROM images from catalog modules over protocol sessions, manages one
 * loaded device resource, decides when a refresh is due, and deflates and encodes buffered save
 * data. Both read methods connect, run the module's optional probe handler, read, then run its
 * optional read handler and disconnect even on failure. LoadResource requires that no Device is
 * held and Unload requires that one is. BeginSave and EndSave toggle IsLoading around a reused
 * memory buffer, which CompressData reads from the start.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Collections.Generic;

using EvbeFen.App;

internal abstract partial class VehicleSessionBase <TSettings> where TSettings : SettingsBase
{
	private ContentSynchronizer resourceKey = new ContentSynchronizer(Dispatcher.ResourceDirectory, Dispatcher.Version);

	protected void ReadCalibrationIds()
	{
		Dictionary<EcuDefinition, string> calibrationIds = new Dictionary<EcuDefinition, string> ();

		EcuDefinition[] modules = Catalog.Modules;

		for (int i = 0; i < modules.Length; ++i)
		{
			EcuDefinition module = modules [i];
			if (!module.RequiresSeedKey)
				continue;

			ProtocolSession session = CreateRequest (module);

			CalibrationIdReader reader = new CalibrationIdReader (session, module.EcuType) { SuppressErrors = true };

			// A cached ID skips connecting to the module entirely.
			string calibrationId = reader.LookupCachedId (module.CalibrationIdFormat);
			if (calibrationId != null)
			{
				// Add throws if Catalog.Modules lists the same module twice.
				calibrationIds.Add (module, calibrationId);
				continue;
			}

			session.Connect ();
			try
			{
				ProtocolInterpreter probe = module.ProbeHandler;
				if (probe != null)
					probe.Interpret (session);

				try
				{
					calibrationId = reader.GetAsString (module.CalibrationIdFormat);
					calibrationIds.Add (module, calibrationId);
				}
				finally
				{
					// Runs in a finally block so the read handler still runs when reading the ID
					// throws.
					ProtocolInterpreter read = module.ReadHandler;
					if (read != null)
						read.Interpret (session);
				}
			}
			finally
			{
				session.Disconnect ();
			}
		}

		// Assigned only after the loop finishes, so an exception from any module leaves the
		// previous CalibrationIds unchanged.
		CalibrationIds = calibrationIds;
	}

	protected void ReadImages()
	{
		Dictionary<EcuDefinition, ImageDescriptor> records = new Dictionary<EcuDefinition, ImageDescriptor> ();

		EcuDefinition[] modules = Catalog.Modules;

		for (int i = 0; i < modules.Length; ++i)
		{
			EcuDefinition module = modules [i];
			if (!module.RequiresVinMatch)
				continue;

			ProtocolSession session = CreateRequest (module);
			RomPatcher patcher = new RomPatcher (module, session);

			session.Connect ();
			try
			{
				ProtocolInterpreter probe = module.ProbeHandler;
				if (probe != null)
					probe.Interpret (session);

				try
				{
					// Indexer assignment, so a repeated module overwrites its earlier record
					// instead of throwing.
					records [module] = patcher.ReadImage ();
				}
				finally
				{
					ProtocolInterpreter read = module.ReadHandler;
					if (read != null)
						read.Interpret (session);
				}
			}
			finally
			{
				session.Disconnect ();
			}
		}

		Records = records;

		// ActiveRecord becomes ImageDescriptor.Empty when Catalog.Ecm is null or no image was read
		// for it.
		EcuDefinition ecm = Catalog.Ecm;
		ImageDescriptor ecmRecord;
		if (ecm != null && records.TryGetValue (ecm, out ecmRecord))
		{
			ActiveRecord = ecmRecord;
			return;
		}

		ActiveRecord = ImageDescriptor.Empty;
	}

	public Activatable LoadResource(string name)
	{
		Activatable result = null;

		Trace.TraceInformation (ResourceText.GetString (8930) + name);

		EnsureInitialised ();

		// This check is outside the try, so loading while a device exists throws to the caller
		// rather than returning null.
		if (HasDevice)
			throw new Exception (ResourceText.GetString (8915));

		try
		{
			Activatable resource = Activatable.Create (name, Transport, Catalog);

			OnResourceLoaded (resource);

			resource.Enable ();

			Device = resource;
			result = resource;
		}
		catch (Exception ex)
		{
			// A failure in creating, the loaded hook or enabling is logged and returns null with
			// Device cleared.
			Trace.TraceError (ResourceText.GetString (8857) + ex.Message);

			Device = null;
			result = null;
		}

		return result;
	}

	public void Unload()
	{
		Trace.TraceInformation (ResourceText.GetString (8847));

		if (!HasDevice)
			throw new Exception (ResourceText.GetString (8826));

		// Only an active device is disabled before being dropped.
		if (Device.IsActive)
			Device.Disable ();

		Device = null;
	}

	private bool IsStale
	{
		get
		{
			// MinValue means no update has been recorded.
			if (Settings.LastResourceUpdate == DateTime.MinValue)
				return true;

			DateTime now = DateTime.Now;

			// A timestamp in the future counts as stale.
			if (Settings.LastResourceUpdate > now)
				return true;

			TimeSpan age = now.Subtract (Settings.LastResourceUpdate);

			// Strictly more than seven days: 7.5 days old is stale, exactly 7.0 is not.
			return age.TotalDays > 7d;
		}
	}

	private void RefreshIfStale()
	{
		if (IsStale)
			TaskExtensions.Forget (CheckForUpdateAndLogAsync ());
	}

	public virtual bool CanHandle(string name)
	{
		return false;
	}

	protected void RaiseResourceChanged(NotificationEventArgs args)
	{
		// Copying to a local makes the null check and the call use the same delegate.
		EventHandler<NotificationEventArgs> del = changedHandler;
		if (del == null)
			return;
		del (this, args);
	}

	protected virtual void OnInitialized()
	{
	}

	protected virtual void OnResourceLoaded(Activatable resource)
	{
	}

	public void BeginSave()
	{
		if (IsLoading)
			throw new InvalidOperationException (ResourceText.GetString (8811));

		if (buffer == null)
			buffer = new MemoryStream ();

		// The reused buffer is truncated so content from an earlier save is discarded.
		buffer.SetLength (0L);

		IsLoading = true;

		Trace.TraceInformation (ResourceText.GetString (8789));
	}

	public void EndSave()
	{
		if (!IsLoading)
			throw new InvalidOperationException (ResourceText.GetString (8773));

		IsLoading = false;

		Trace.TraceInformation (ResourceText.GetString (8747));
	}

	public byte[] CompressData()
	{
		// Returns null rather than an empty array when nothing has changed.
		if (!IsDirty)
			return null;

		byte[] data;
		using (MemoryStream output = new MemoryStream ())
		{
			// leaveOpen keeps output usable after the deflate stream is disposed, and disposing it
			// flushes the final block before ToArray.
			using (DeflateStream deflate = new DeflateStream (output, CompressionMode.Compress, true))
			{
				// Rewinds so the whole buffer is compressed wherever writes left the position.
				buffer.Position = 0L;
				buffer.CopyTo (deflate);
			}

			data = output.ToArray ();
		}

		// Runs on the deflated bytes, so it encodes the compressed form rather than the raw buffer.
		data = TableCipher.Encode (data);

		return data;
	}
}
