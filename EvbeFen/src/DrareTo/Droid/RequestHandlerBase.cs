/*
 * Routes incoming requests by their first byte to per-service handlers, which reply through the
 * ChannelSession send helpers. First bytes not listed here go to the base class. Four local bytes
 * start at 8 and are kept per instance. Service 0x3B overwrites them from request byte 2, and the
 * 0x21/0x0F read returns them, so a write shows up in later reads. Services 0x31 and 0x3B first
 * require RecentValue to be 0xC0, otherwise replying with command 0x7F, and then call
 * RequestStatus before acting. Unknown subcommands of the handled services throw
 * ProtocolException.
 */
using System;
using EvbeFen;

namespace DrareTo.Droid
{
	abstract class RequestHandlerBase : ChannelSession
	{

		/// <summary>
		/// A mode-1 poll reports state 2 once more than this many milliseconds have passed since
		/// mode 0, otherwise state 1.
		/// </summary>
		private const int RoutineTimeoutMs = 5000;
		/// <summary>
		/// Stays MinValue until mode 0 runs, so a poll before any start sees a huge elapsed time
		/// and reports state 2.
		/// </summary>
		private DateTime routineStartTime = DateTime.MinValue;
		/// <summary>
		/// Indexes 0 to 3 are set by write identifiers 0x21 to 0x24.
		/// </summary>
		private byte[] localValues = new byte[] { 8, 8, 8, 8 };
		
		protected override string ParamFileName { get { return StringTable.GetString(27496); } }

		public override void ProcessRequest(byte[] request)
		{
			switch (request[0])
			{
				case 0x10:
					{
						HandleStartSession(request);
					}
					return;
				case 0x14:
					{
						HandleBlockRequest(request);
					}
					return;
				case 0x19:
					{
						HandleWriteFlags(request);
					}
					return;
				case 0x21:
					{
						HandleReadLocalIdentifier(request);
					}
					return;
				case 0x23:
					{
						HandleReadIdentifier(request);
					}
					return;
				case 0x31:
					{
						HandleStartRoutine(request);
					}
					return;
				case 0x3B:
					{
						HandleWriteLocalIdentifier(request);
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
		private void HandleStartSession(byte[] request)
		{
			switch (request[1])
			{
				case 0x87:
					{
						SendCommand(request, 18);
					}
					return;
			}

			// Any subcommand other than 0x87 sends the whole request to the base dispatcher.
			base.ProcessRequest(request);
		}

		private void HandleReadLocalIdentifier(byte[] request)
		{
			switch (request[1])
			{
				case 0x01:
					{
						byte[] response = BuildBlockResponse(0x01);
						SendPayload(request, response);
					}
					break;
				case 0x02:
					{
						var response = new byte[80];
						response[0] = request[1];
						SendPayload(request, response);
					}
					break;
				case 0x0C:
					{
						byte[] response = new byte[3];
						response[0] = request[1];
						SendPayload(request, response);
					}
					break;
				case 0x0F:
					{
						byte[] response = new byte[6];
						response[0] = request[1];
						// The reply is the identifier at index 0, then the four local values at 1
						// to 4, and index 5 stays zero.
						localValues.CopyTo(response, 1);
						SendPayload(request, response);
					}
					break;
				case 0x83:
					{
						byte[] response = new byte[8];
						response[0] = request[1];
						// There is room for 7 characters after the identifier, and the encoder
						// throws if ServiceName is longer.
						System.Text.Encoding.ASCII.GetBytes(ServiceName, 0, ServiceName.Length, response, 1);
						SendPayload(request, response);
					}
					break;
				default: throw new ProtocolException(request);
			}
		}

		private void HandleReadIdentifier(byte[] request)
		{
			switch (request[1])
			{
				case 0x41:
					{
						var response = System.Text.Encoding.ASCII.GetBytes(ProtocolName);
						SendPayload(request, response);
					}
					break;
				case 0x42:
					{
						var response = new byte[8];
						// The array starts zeroed, so these two big-endian writes leave eight zero
						// bytes.
						EndianBitConverter.WriteUInt32(0u, Endian.Big, response, 0);
						EndianBitConverter.WriteUInt32(0u, Endian.Big, response, 4);
						SendPayload(request, response);
					}

					break;
				
				default:
					throw new ProtocolException(request);
			}
		}

		private void HandleStartRoutine(byte[] request)
		{
			if (RecentValue != 0xC0)
			{
			SendCommand(request, 127);
			return;
			}

			RequestStatus();

			switch (request[0x01])
			{
				case 0x07:
					{
						// This is request byte 1, which is always 0x07 in this case, so replies
						// echo it back.
						var routineId = request[0x01];
						var mode = request[0x02];
						if (mode == 0x00)
						{
							routineStartTime = DateTime.Now;
							SendPayload(request, new byte[] { routineId, 0x01 });
						}
						else if (mode == 0x01)
						{
							var elapsed = DateTime.Now.Subtract(routineStartTime);
							// For example, a poll 6000 ms after start gives 2, while a poll at
							// 3000 ms gives 1.
							byte state = (byte)(elapsed.TotalMilliseconds > RoutineTimeoutMs ? 2 : 1);
							SendPayload(request, new byte[] { routineId, state });
						}
						else
						{
							throw new ProtocolException(request);
						}
					}
					break;
				
				default:
					throw new ProtocolException(request);
			}
		}

		private void HandleWriteLocalIdentifier(byte[] request)
		{
			if (RecentValue != 0xC0)
			{
			SendCommand(request, 0x7F);
			return;
			}

			RequestStatus();

			var identifier = request[0x01];
			switch (identifier)
			{
				case 0x07:
					SendPayload(request, new byte[] { identifier });
					break;
				case 0x21:
					localValues[0] = request[0x02];
					SendPayload(request, new byte[] { identifier });
					break;
				case 0x22:
					localValues[1] = request[0x02];
					SendPayload(request, new byte[] { identifier });
					break;
				case 0x23:
					localValues[2] = request[0x02];
					SendPayload(request, new byte[] { identifier });
					break;
				case 0x24:
					localValues[3] = request[0x02];
					SendPayload(request, new byte[] { identifier });
					break;
				default: throw new ProtocolException(request);
			}
		}

		private byte[] BuildBlockResponse(byte identifier)
		{
			// The 20 ms pause and UpdateSampling both run before BuildReadPayload, so the block is
			// read after sampling is refreshed.
			System.Threading.Thread.Sleep(20);

			UpdateSampling();
			var block = BuildReadPayload(ErrorMessages.Message513, identifier, 2);

			// The reply is 202 bytes, with marker 1 at index 0 and the block copied from index 1.
			// CopyTo throws if the block exceeds 201 bytes.
			var response = new byte[0xCA];
			response[0] = 1;
			block.CopyTo(response, 1);

			return response;
		}
	}
}
