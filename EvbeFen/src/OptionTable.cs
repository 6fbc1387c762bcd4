/*
 * Presents a table of command entries as the channels of a value source, keeping one value per
 * entry that is read through a RomPatchReader. Starting requires Entries to be set; it opens the
 * connection, takes an initial snapshot and raises it. After that, each OnBeforeRun rereads all
 * values and raises an update on the main thread only when something differs. Channel numbers are
 * entry indexes.
 */
using System;
using System.Linq;

internal class OptionTable : ValueSourceBase
{
	private RomPatchReader reader;

	private uint[] values;

	private CommandSpec[] entries;

	private int EntryCount => Entries.Length;

	public CommandSpec[] Entries
	{
		get
		{
			return entries;
		}
		set
		{
			entries = value;
		}
	}

	public OptionTable(IEcuSession session, EcuProvider provider)
		: base(session, provider)
	{
	}

	protected override void OnStart()
	{
		base.OnStart();
		// EntryCount dereferences Entries, so this check must come before any read.
		if (Entries == null)
		{
			throw new InvalidOperationException(StringTable.GetString(34377));
		}
		OpenConnection(Secondary, Primary);
		reader = new RomPatchReader(Secondary, Primary);
		// The snapshot is stored before Start2, giving OnBeforeRun a baseline to compare against.
		values = reader.ReadValues(EntryCount);
		Start2();
		RaiseValuesChanged(values);
	}

	protected override void OnStop()
	{
		// Polling stops before the reader is cleared, so OnBeforeRun never runs against a null
		// reader.
		Stop2();
		base.OnStop();
		reader = null;
		CloseConnection(Secondary, Primary);
	}

	public override byte[] ReadBytes()
	{
		// Channel IDs are just the entry indexes, so three entries give {0, 1, 2}.
		return Enumerable.Range(0, EntryCount).Select((int index) => (byte)index).ToArray();
	}

	public override uint[] ReadValues()
	{
		return values;
	}

	public override void ResetChannel(byte channel)
	{
		if (!IsActive)
		{
			throw new InvalidOperationException(StringTable.GetString(34459));
		}
		// Channels at or beyond EntryCount are silently ignored.
		if (channel < EntryCount)
		{
			EnqueueUnique(delegate
			{
				reader.ResetValue(channel);
			}, StringTable.GetString(34557));
		}
	}

	public override string GetLabel(byte channel)
	{
		if (channel < EntryCount)
		{
			return Entries[channel].Name;
		}
		return StringTable.GetString(34546);
	}

	public override bool IsEnabled(byte channel)
	{
		if (channel < EntryCount)
		{
			return Entries[channel].Kind.HasFlag(StatusFlags2.Active);
		}
		return false;
	}

	public override string[] GetLabels(byte channel, uint value)
	{
		string[] a = null;
		if (channel < EntryCount)
		{
			a = Entries[channel].Arguments;
		}
		// Out-of-range channels pass null arguments to SelectLabels.
		return ValueSourceBase.SelectLabels(value, a);
	}

	protected override void OnBeforeRun()
	{
		uint[] array = reader.ReadValues(EntryCount);
		// An identical read changes nothing and raises nothing.
		if (!Enumerable.SequenceEqual(array, values))
		{
			values = array;
			AppHost.RunOnMainThread(delegate
			{
				RaiseValuesChanged(array);
			});
		}
	}
}
