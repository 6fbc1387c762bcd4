/// <summary>
/// Simulated unit answering clears, DTC status, a timed routine 1 and tester present (the twin of
/// ExtendedProtocolHandler); anything else goes to ChannelSession.
/// </summary>
internal class TimerRequestHandler : ChannelSession
{
	public override void ProcessRequest (byte[] message)
	{
		if (message [0] == 20)
		{
			{
				// Clears are always sent with group 0xFF00, whatever the request contains.
				HandleSetAddress(message, (ushort)0xFF00);
				return;
			}
		} else{ if (message [0] == 23)
			{ 
				{
					HandleWriteParams(message);
					return;
				}
			} else{ if (message [0] == 49)
				{
					{
						HandleRoutineControl(message);
						return;
					}
				} else{ if (message [0] == 62)
					{
						{
							SendEmpty(message);
							return;
						}
					}
				}
			}
		}
		base.ProcessRequest (message);
	}
	System.DateTime routineStartTime = System.DateTime.MinValue;
	private void HandleRoutineControl(byte[] request){
		var req = request [1];
		var b = request [2];
		// Only routine 1 is simulated. The routine's status is reported with a 1 in the second
		// byte of every reply.
		if (req != 1)
		{
			throw new ProtocolException (request);
		}
		if (b == 0)
		{
			routineStartTime = System.DateTime.Now;

			SendPayload (request, new byte[]{ req, 0x01 });//ready
			return;
		}
		if (b == 1)
		{
			var elapsed = System.DateTime.Now.Subtract (routineStartTime);
			// Whole seconds divided by 3, capped at 4, index the table below. For example, 7.9 s
			// gives 7 / 3 = 2, so 0xC0 is sent, and 12 s or more always gives 0xF0.
			int count = (int)elapsed.TotalSeconds / 3;
			if (count > 4)
			{
				count = 4;
			}
			// Each step sets one more high bit, so the reported channel mask fills from the top as
			// time passes.
			byte[] data_buffer = new byte[] { 0x00, 0x80, 0xC0, 0xE0, 0xF0 };
			var channel_data = data_buffer [count];
			SendPayload (request, new byte[]{ req,0x01,channel_data });
			return;
		}
		throw new ProtocolException (request);
	}
}
