/*
 * Runs a read of the module that profile.FindModule returns for EcuType.Tpms, over a session
 * created for that module. Entering runs a probe and leaving runs the finally step. ReadTpmsAsync
 * must come before ReadStatusAsync, because it picks the sub-function that status polls reuse.
 */
using System;
using System.Threading.Tasks;

internal class TpmsReader : DeviceCommandBase
{
	/// <summary>
	/// Stays 0 until StartReading sets it, so a status poll made before a read is sent with
	/// sub-function 0.
	/// </summary>
	private byte subFunction;

	private readonly ProtocolSession session;

	private readonly EcuDefinition definition;

	private ProtocolSession Session => session;

	private EcuDefinition Definition => definition;

	public TpmsReader(IEcuConnection connection, EcuProfile profile)
		: base(connection, profile)
	{
		definition = profile.FindModule(EvbeFen.EcuType.Tpms);
		session = CreateHandler(Definition);
	}

	protected override void OnEntered()
	{
		base.OnEntered();
		ExecuteProbe(Definition, Session);
	}

	protected override void OnLeft()
	{
		ExecuteFinally(Definition, Session);
		base.OnLeft();
	}

	public async Task ReadTpmsAsync()
	{
		await Task.Run(() => StartReading());
	}

	public async Task<StepKind> ReadStatusAsync()
	{
		return await Task.Run(() => ReadStatus());
	}

	private void StartReading()
	{
		Session.WriteValue16OrThrow(192);
		SendEnable(Session);
		subFunction = 1;
		Request request = new Request(49, new byte[2] { subFunction, 0 });
		Reply reply;
		RegisterId result = Session.SendAndReceive(request, out reply);
		// A Reg06 result switches to sub-function 17 and resends. A zero result returns normally,
		// and any other result throws.
		if (result == RegisterId.Reg06)
		{
			subFunction = 17;
			request = new Request(49, new byte[2] { subFunction, 0 });
			Session.Exchange(request);
			return;
		}
		if (result != 0)
		{
			throw ProtocolSession.CreateError(result);
		}
	}

	private StepKind ReadStatus()
	{
		Request request = new Request(49, new byte[2] { subFunction, 1 });
		Reply reply = Session.Exchange(request);
		// The status byte is at index 2, so at least 3 bytes are required.
		if (reply.Payload.Length < 3)
		{
			throw new Exception(ResourceText.GetString(27319));
		}
		byte b = reply.Payload[2];
		// Above 128, only 192, 224 and 240 map to specific steps, so 200 gives Init. At or below
		// 128, only 0 and 128 are specific, so 5 gives Init.
		if (b > 128)
		{
			if (b == 192)
			{
				return StepKind.Write;
			}
			if (b == 224)
			{
				return StepKind.Commit;
			}
			if (b == 240)
			{
				return StepKind.Complete;
			}
			return StepKind.Init;
		}
		if (b == 0)
		{
			return StepKind.Idle;
		}
		if (b == 128)
		{
			return StepKind.Run;
		}
		return StepKind.Init;
	}
}
