/*
 * Handles a smaller request set. 0x14 sets an address with 0xFF00, 0x17 writes parameters, 0x31
 * runs a timed routine and 0x3E gets an empty reply. Any other first byte goes to the base class.
 */
using System;

namespace DrareTo.Droid
{
	class TimerRequestHandler : ChannelSession
	{
		private DateTime routineStartTime = DateTime.MinValue;

	
		public override void ProcessRequest(byte[] request)
		{
			switch (request[0])
			{
				case 0x14:
					{
						HandleSetAddress(request, 0xFF00);
					}
					return;
				case 0x17:
					{
						HandleWriteParams(request);
					}
					return;
				case 0x31:
					{
						HandleRoutine(request);
					}
					return;
				case 0x3E:
					{
						SendEmpty(request);
					}
					return;
			}
			base.ProcessRequest(request);
		}

        private void HandleRoutine(byte[] request)
        {
            switch (request[1])
            {
				case 0x01:
					{
						var routineId = request[1];
						var mode = request[2];
						if (mode == 0x00)
						{
							routineStartTime = DateTime.Now;
							SendPayload(request, new byte[] { routineId, 0x01 });
						}
						else if (mode == 0x01)
						{
							var elapsed = DateTime.Now.Subtract(routineStartTime);
							int seconds = (int)elapsed.TotalSeconds;
							// Progress moves up one step every 3 s. For example, 7 s gives step 2
							// and byte 0xC0, while 12 s or more caps at step 4 and byte 0xF0.
							int step = seconds / 3;
							if (step > 4)
								step = 4;
							// If the clock moves back, elapsed can be negative, and clamping at 0
							// keeps the progress index in range.
							if (step < 0)
								step = 0;
							var progress = new byte[] { 0x00, 0x80, 0xC0, 0xE0, 0xF0 };
							SendPayload(request, new byte[] { routineId, 0x01, progress[step] });
						}
						else
						{
							throw new ProtocolException(request);
						}
						break;
					}
				default:
					throw new ProtocolException(request);
			}
        }
    }
}
