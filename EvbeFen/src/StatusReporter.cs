using System;
using EvbeFen;

/// <summary>
/// Keeps the last status read from the module and reports changes to it; polling runs only while
/// the session is entered.
/// </summary>
internal class StatusReporter : SmartCardSessionBase
{
	public event EventHandler<StatusSnapshot> StatusChanged;

	public StatusReporter(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
	{
	}

	protected override void OnEntered()
	{
		base.OnEntered();
		// The first read happens before the worker starts, so listeners get a status straight away
		// and later polls compare against it.
		status = this.ReadStatus();
		EventHandler<StatusSnapshot> evt = StatusChanged;
		bool flag = evt == null;
		if (!flag)
		{
			evt(this, status);
		}
		StartWorker();
	}

	protected override void OnLeft()
	{
		StopWorker();
		base.OnLeft();
	}

	public StatusSnapshot GetStatus()
	{
		return status;
	}

	public void SetPrimaryState(DataSource primaryState)
	{
		Enqueue(() =>
		{
			this.SendPrimaryState(primaryState);
			// The cached status is updated only after the send returns, so a send that throws
			// leaves the old value in place.
			this.status.PrimaryState = primaryState;
		}, ResourceText.GetString(25991));
	}

	public void SetSecondaryState(PollMode secondaryState)
	{
		Enqueue(delegate()
		{
			this.SendSecondaryState(secondaryState);
			this.status.SecondaryState = secondaryState;
		}, ResourceText.GetString(25965));
	}

	protected override void HandleResponse()
	{
		new SegmentTransform(5, 0).Apply(new Session(SessionConfiguration, SessionChannel));
	}

	private StatusSnapshot ReadStatus()
	{
		ushort identifier = 4878;
		Request cmd = new Request(34, EndianConverter.UInt16ToBytes(identifier, Endian.Big));
		Reply frame;
		RegisterId err = this.Transmit(cmd, out frame);
		bool flag = err != 0;
		if (flag)
		{
			throw ProtocolSession.CreateError(err);
		}
		// The status byte is at index 2 of the payload, so a shorter reply cannot be read.
		bool flag2 = frame.Payload.Length < 3;
		if (flag2)
		{
			throw new Exception(ResourceText.GetString(25936));
		}
		byte value = frame.Payload[2];
		StatusSnapshot snapshot = default(StatusSnapshot);
		// Bits 0 to 2 are tested in order, so bit 0 wins when several are set; with none set the
		// source is Unknown.
		bool flag3 = EndianConverter.TestBit(value, 0);
		if (flag3)
		{
			snapshot.PrimaryState = DataSource.Disabled;
		}
		else
		{
			bool flag4 = EndianConverter.TestBit(value, 1);
			if (flag4)
			{
				snapshot.PrimaryState = DataSource.Logged;
			}
			else
			{
				bool flag5 = EndianConverter.TestBit(value, 2);
				if (flag5)
				{
					snapshot.PrimaryState = DataSource.Live;
				}
				else
				{
					snapshot.PrimaryState = DataSource.Unknown;
				}
			}
		}
		snapshot.SecondaryState = PollMode.Single;
		bool flag6 = EndianConverter.TestBit(value, 3);
		if (flag6)
		{
			snapshot.SecondaryState = PollMode.Continuous;
		}
		return snapshot;
	}

	private void SendPrimaryState(DataSource primaryState)
	{
		byte[] command = new byte[]
		{
			40,
			32,
			(byte)primaryState
		};
		this.SendCommand(command);
	}

	private void SendSecondaryState(PollMode secondaryState)
	{
		byte[] command = new byte[]
		{
			45,
			128,
			(byte)secondaryState
		};
		this.SendCommand(command);
	}

	protected override void OnRun()
	{
		StatusSnapshot current = this.ReadStatus();
		bool flag = !current.Equals(status);
		// While not active, every poll posts an event even if nothing changed.
		if (flag || !IsActive2)
		{
			status = current;
			Dispatcher.Post(() =>
			{
				EventHandler<StatusSnapshot> evt = StatusChanged;
				bool flag2 = evt == null;
				if (!flag2)
				{
					// The captured snapshot is raised rather than the field, which a later poll
					// may already have replaced.
					evt(this, current);
				}
			});
		}
	}

	private StatusSnapshot status;
}
