using System;

/// <summary>
/// Simulated unit answering session control, clears, reads, local identifiers, info, routine 7
/// and identifier writes (the twin of SessionProtocolHandler); anything else goes to ChannelSession.
/// </summary>
internal abstract class RequestHandlerBase : ChannelSession
{
	const int StatusTimeoutMs= 5000;

	public override void ProcessRequest (byte[] message)
	{
		// Only these service bytes are handled here. Anything else goes to the base processor,
		// which is also reached when an empty message makes message[0] throw.
		if (message [0] == 16) {
			{
				HandleSessionControl(message);
				return;
			}
		} else{ if (message [0] == 20) {
				{
					HandleBlockRequest(message);
					return;
				}
			} else{ if (message [0] == 25) {
					{
						HandleWriteFlags(message);
						return;
					}
				} else{ if (message [0] == 33) {
						{
							HandleReadLocalIdentifier(message);
							return;
						}
					} else{ if (message [0] == 35) {
							{
								HandleReadInfo(message);
								return;
							}
						} else{ if (message [0] == 49) {
								{
									HandleRoutineControl(message);
									return;
								}
							} else{ if (message [0] == 59) {
									{
										HandleWriteLocalIdentifier(message);
										return;
									}
								} else{ if (message [0] == 62) {
										{
											SendEmpty(message);
											return;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		base.ProcessRequest (message);
	}
	private void HandleSessionControl(byte[] request){
		// Sub-function 135 is refused with code 18. Every other session request falls through to
		// the base handler.
		if (request [1] == 135)
		{
			SendCommand (request, 18);
			return;
		}

		base.ProcessRequest (request);
	}
	private void HandleReadLocalIdentifier(byte[] request){
		var id = request [1];
		if (id == 1)
		{
			var data = ReadLocalData (id);
			SendPayload (request, data);
			return;
		}
		if (id == 2)
		{
			//enumerate subsystems
			var outBuffer = new byte[80];
			outBuffer [0] = id;
			SendPayload (request, outBuffer);
			return;
		}
		if (id == 12)
		{
			var outBuffer = new byte[3];
			outBuffer [0] = id;
			SendPayload (request, outBuffer);
			return;
		}
		if (id == 15)
		{
			var outBuffer = new byte[6];
			outBuffer [0] = id;
			localIdentifierValues.CopyTo (outBuffer, 1);
			SendPayload (request, outBuffer);
			return;
		}
		if (id == 131)
		{
			var outBuffer = new byte[8];
			outBuffer [0] = id;
			// ServiceName is copied from offset 1 of an 8-byte buffer, so it must be at most 7
			// characters or GetBytes throws.
			System.Text.Encoding.ASCII.GetBytes (ServiceName, 0, ServiceName.Length, outBuffer, 1);
			SendPayload (request, outBuffer);
			return;
		}
		throw new ProtocolException (request);
	}
	private void HandleReadInfo(byte[] request){
		var id = request [1];
		if (id == 65)
		{
			var data = System.Text.Encoding.ASCII.GetBytes (AccessCode);
			SendPayload (request, data);
			return;
		}
		if (id == 66)
		{
			var outBuffer = new byte[8];
			EndianConverter.WriteUInt32Alt (0u, EvbeFen.Endian.Big, outBuffer, 0);
			EndianConverter.WriteUInt32Alt (0u, EvbeFen.Endian.Big, outBuffer, 4);
			SendPayload (request, outBuffer);
			return;
		}

		throw new ProtocolException (request);
	}
	System.DateTime routineStartTime = System.DateTime.MinValue;
	private void HandleRoutineControl(byte[] request){
		// Routine and write requests are accepted only when RecentValue is 192. Any other status
		// gets negative code 127 before the request bytes are read.
		switch (RecentValue)
		{
		default:
			{
				SendCommand (request,127);// request not supported
				return;
			}
		case 192:
			{
				RequestStatus ();
			}
			break;
		}
		var routine = request [1];
		var b = request [2];
		if (routine != 7)
		{
			throw new ProtocolException (request);
		}
		if (b == 0)
		{
			routineStartTime = System.DateTime.Now;

			SendPayload (request, new byte[]{ routine, 1 });
			return;
		}
		if (b == 1)
		{
			var now = System.DateTime.Now;
			// If no start request has been seen, routineStartTime is still MinValue, so the
			// elapsed time is huge and the status reads as timed out at once.
			var totalms = now.Subtract (routineStartTime).TotalMilliseconds;
			// After 5000 ms the status changes from 1 to 2, and it stays 2 until the next start
			// request resets the clock.
			bool timedOut = totalms > StatusTimeoutMs;

			var v = (byte)(timedOut ? 2 : 1);

			SendPayload (request, new byte[]{ routine, v });
			return;
		}
		throw new ProtocolException (request);
	}

	private void HandleWriteLocalIdentifier(byte[] request){
		switch (RecentValue)
		{
		default:
			{
				SendCommand (request,127);// request not supported
				return;
			}
		case 192:
			{
				RequestStatus ();
			}
			break;
		}
		var id = request [1];
		// Identifier 7 is acknowledged without storing anything.
		if (id == 7)
		{
			SendPayload (request, new byte[]{ id });
			return;
		}
		switch (id)
		{
		case 33:
			localIdentifierValues [0] = request [2];
			SendPayload (request, new byte[]{ id });
			break;
		case 34:
			localIdentifierValues [1] = request [2];
			SendPayload (request, new byte[]{ id });
			break;
		case 35:
			localIdentifierValues [2] = request [2];
			SendPayload (request, new byte[]{ id });
			break;
		case 36:
			localIdentifierValues [3] = request [2];
			SendPayload (request, new byte[]{ id });
			break;
		default:
			throw new ProtocolException (request);
		}
	}
	/// <summary>
	/// Holds the four bytes written through identifiers 33 to 36 in that order. Identifier 15 reads
	/// them back at offsets 1 to 4 of its reply, and the remaining byte stays zero.
	/// </summary>
	byte[] localIdentifierValues = new byte[]{ 8, (byte)8,(byte)8,(byte)8 };
	private byte[] ReadLocalData(byte id){
		System.Threading.Thread.Sleep (20);
		UpdateSampling ();
		var values = BuildReadPayload (ParameterNames.NameFor513, id, 2);
		// The reply has a fixed length of 202 bytes. The marker byte goes first, then the
		// parameter values, and the rest is zero, so BuildReadPayload must return at most 201 bytes.
		var data = new byte[202];
		data [0] = 1;
		values.CopyTo (data, 1);
		return data;
	}
}
