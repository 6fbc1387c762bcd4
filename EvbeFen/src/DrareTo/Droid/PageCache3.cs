/*
 * Keeps a polled snapshot of float values for a set of numbered register keys taken from a module,
 * and tells subscribers when it changes. SelectModule fixes the keys, reads them once and starts
 * the worker. OnEntered probes the session and builds the patcher; if a module was already
 * selected it rereads, raises the event and restarts the worker. OnRun rereads all keys and posts
 * a notification through Dispatcher. SetValue queues a write through the patcher that also updates
 * the cached snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace DrareTo.Droid
{
	internal class PageCache3 : QueuedWorker
	{
		private RomPatcher patcher;
		private Dictionary<Int32, Single> values;
		/// <summary>
		/// Distinct key numbers; ReadValues and ValuesEqual walk this array, so the snapshot holds
		/// exactly these keys.
		/// </summary>
		private Int32[] selectedKeys;
		/// <summary>
		/// Set by SelectModule; after that SelectModule throws and OnEntered resumes polling.
		/// </summary>
		private Boolean started;
		private readonly ProtocolSession session;
		private readonly EcuDefinition definition;
		private EventHandler<IReadOnlyDictionary<Int32, Single>> valuesChanged;

		private ProtocolSession Session => session;

		private EcuDefinition Definition => definition;

		public event EventHandler<IReadOnlyDictionary<Int32, Single>> ValuesChanged
		{
			// Lock-free subscribe: if another thread swapped the delegate since it was read,
			// CompareExchange fails and the loop retries, so no handler is lost.
			add
			{
				EventHandler<IReadOnlyDictionary<Int32, Single>> oldEventHandler;
				EventHandler<IReadOnlyDictionary<Int32, Single>> currentEventHandler = valuesChanged;

				do
				{
					oldEventHandler = currentEventHandler;

					EventHandler<IReadOnlyDictionary<Int32, Single>> newEventHandler =
						(EventHandler<IReadOnlyDictionary<Int32, Single>>) Delegate.Combine(oldEventHandler, value);

					currentEventHandler =
						Interlocked.CompareExchange(ref valuesChanged, newEventHandler, oldEventHandler);
				}
				while (oldEventHandler != currentEventHandler);
			}
			// Same retry loop as add, using Delegate.Remove.
			remove
			{
				EventHandler<IReadOnlyDictionary<Int32, Single>> oldEventHandler;
				EventHandler<IReadOnlyDictionary<Int32, Single>> currentEventHandler = valuesChanged;

				do
				{
					oldEventHandler = currentEventHandler;

					EventHandler<IReadOnlyDictionary<Int32, Single>> newEventHandler =
						(EventHandler<IReadOnlyDictionary<Int32, Single>>) Delegate.Remove(oldEventHandler, value);

					currentEventHandler =
						Interlocked.CompareExchange(ref valuesChanged, newEventHandler, oldEventHandler);
				}
				while (oldEventHandler != currentEventHandler);
			}
		}

		public PageCache3(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
		{
			definition = profile.Ecm;
			session = CreateHandler(Definition);
		}

		protected override void OnEntered()
		{
			base.OnEntered();

			// The probe runs before the patcher is built over the session; OnLeft undoes these
			// steps in reverse order.
			ExecuteProbe(Definition, Session);

			patcher = new RomPatcher(Definition, Session);

			// Before SelectModule there are no keys, so nothing is read or polled.
			if (!started)
				return;

			values = ReadValues();
			var e = valuesChanged;
			if (e != null)
				e(this, values);
			StartWorker();
		}

		protected override void OnLeft()
		{
			// Polling stops first, before the patcher it reads through is dropped.
			StopWorker();

			patcher = null;

			ExecuteFinally(Definition, Session);

			base.OnLeft();
		}

		public void SelectModule(ModuleDescriptor module, UInt32 mask)
		{
			if (module is null)
				throw new ArgumentNullException(nameof(module));

			if (started)
				throw new InvalidOperationException("You can't switch if emulation has already ended.");

			// For example, items numbered 5, 7 and 5 that permit the mask give [5, 7]; without
			// Distinct, Dictionary.Add in ReadValues would throw on the repeated 5.
			selectedKeys = module.Items.Where(item => item is NumberedItem && item.Permits(mask))
				.Select(item => ((NumberedItem) item).Number)
				.Distinct()
				.ToArray();

			values = ReadValues();
			started = true;
			StartWorker();
		}

		public IReadOnlyDictionary<Int32, Single> GetValues() => values;

		public void SetValue(Int32 key, Single value)
		{
			if (!IsActive)
				throw new InvalidOperationException("You can't set registers after emulation has ended.");

			// The write runs later on the queue, and the cache is updated only after
			// WriteFloatBlock returns.
			Enqueue(() =>
			{
				patcher.WriteFloatBlock(key, value);
				values[key] = value;
			}, "Returns false if can't find specified register (wrong_register).");
		}

		protected override void OnRun()
		{
			var newdata = ReadValues();
			// While IsActive2 is false, the snapshot is replaced and posted even when nothing
			// changed.
			if (!ValuesEqual(newdata, values) || !IsActive2)
			{
				values = newdata;

				Dispatcher.Post(RaiseValuesChanged);
			}
		}

		/// <summary>
		/// Reads the current values of the selected keys.
		/// </summary>
		private Dictionary<Int32, Single> ReadValues()
		{
			Dictionary<Int32, Single> cpu = new Dictionary<Int32, Single>();
			Int32 j = default;

			// Samples are treated as parallel to the keys: sample j belongs to selectedKeys[j].
			var samples = patcher.ConvertToFloats(selectedKeys);

			for (; j < selectedKeys.Length; j++) cpu.Add(selectedKeys[j], samples[j]);

			return cpu;
		}

		private Boolean ValuesEqual(IReadOnlyDictionary<Int32, Single> current, IReadOnlyDictionary<Int32, Single> previous)
		{
			Int32 cpu = default;
			Int32 idx = default;
			var needle = selectedKeys;

			if (idx < needle.Length)
				for (; idx < needle.Length; idx++)
				{
					// Uses exact float equality; a key missing from previous throws
					// KeyNotFoundException.
					if (current[cpu = needle[idx]] != previous[cpu])
						return false;
				}

			return true;
		}

		private void RaiseValuesChanged()
		{
			// The local copy keeps a concurrent remove from nulling the delegate between the check
			// and the call.
			var e = valuesChanged;
			if (e != null)
				e(this, values);
		}
	}
}
