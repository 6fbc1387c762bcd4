/*
 * Two message processors answer request frames by their first byte and pass unmatched bytes to the
 * inherited ProcessMessage. SessionProtocolHandler serves identifier reads from text, fixed
 * buffers and a four-byte store, writes into that store, and runs a timed routine. Its routine and
 * write requests are served only while RecentStatus is 192, and MarkReady is called before they go
 * on. ExtendedProtocolHandler runs a routine whose status byte grows with elapsed seconds. Each
 * instance keeps its own routine start time.
 */
using System;

internal abstract class SessionProtocolHandler : MessageProcessor
{
	const int StatusTimeoutMs= 5000;
	protected override string ProtocolLabel { get { return ResourceText.GetString(10417);} }

	/// <summary>
	/// The service byte is message[0]. Some services go to handlers declared in this class and
	/// others to inherited ones. An empty array throws before any dispatch.
	/// </summary>
	public override void ProcessMessage (byte[] message)
	{
		if (message [0] == 16) {
			{
				HandleSessionControl(message);
				return;
			}
		} else{ if (message [0] == 20) {
				{
					HandleClearDiagnostics(message);
					return;
				}
			} else{ if (message [0] == 25) {
					{
						HandleReadDiagnostics(message);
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
											HandleTesterPresent(message);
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
		base.ProcessMessage (message);
	}
	private void HandleSessionControl(byte[] request){
		// Sub-function 135 is refused with negative code 18. Every other sub-function falls
		// through to base processing.
		if (request [1] == 135)
		{
			SendNegativeResponse (request, 18);
			return;
		}

		base.ProcessMessage (request);
	}
	private void HandleReadLocalIdentifier(byte[] request){
		// Ids 2 and 12 return zero-filled buffers of 80 and 3 bytes with the id first. Id 15 is
		// six bytes: the id, the four stored values, then a trailing zero. Any id not listed
		// throws SettingsDataException.
		var id = request [1];
		if (id == 1)
		{
			var data = ReadLocalData (id);
			SendResponse (request, data);
			return;
		}
		if (id == 2)
		{
			//enumerate subsystems
			var outBuffer = new byte[80];
			outBuffer [0] = id;
			SendResponse (request, outBuffer);
			return;
		}
		if (id == 12)
		{
			var outBuffer = new byte[3];
			outBuffer [0] = id;
			SendResponse (request, outBuffer);
			return;
		}
		if (id == 15)
		{
			var outBuffer = new byte[6];
			outBuffer [0] = id;
			localIdentifierValues.CopyTo (outBuffer, 1);
			SendResponse (request, outBuffer);
			return;
		}
		if (id == 131)
		{
			var outBuffer = new byte[8];
			outBuffer [0] = id;
			// The text lands after the id byte in the eight-byte buffer, so any bytes it does not
			// fill stay zero.
			System.Text.Encoding.ASCII.GetBytes (SecondaryText, 0, SecondaryText.Length, outBuffer, 1);
			SendResponse (request, outBuffer);
			return;
		}
		throw new SettingsDataException (request);
	}
	private void HandleReadInfo(byte[] request){
		var id = request [1];
		// Id 65 returns PrimaryText as ASCII with no id prefix. Id 66 returns eight bytes holding
		// two zero words.
		if (id == 65)
		{
			var data = System.Text.Encoding.ASCII.GetBytes (PrimaryText);
			SendResponse (request, data);
			return;
		}
		if (id == 66)
		{
			var outBuffer = new byte[8];
			EndianConverter.WriteUInt32Alt (0u, EvbeFen.Endian.Big, outBuffer, 0);
			EndianConverter.WriteUInt32Alt (0u, EvbeFen.Endian.Big, outBuffer, 4);
			SendResponse (request, outBuffer);
			return;
		}

		throw new SettingsDataException (request);
	}
	/// <summary>
	/// This field stays at MinValue until a start request arrives, so a status query before any
	/// start sees a huge elapsed time and reports 2.
	/// </summary>
	System.DateTime routineStartTime = System.DateTime.MinValue;
	private void HandleRoutineControl(byte[] request){
		// Any RecentStatus other than 192 gets negative code 127.
		switch (RecentStatus)
		{
		default:
			{
				SendNegativeResponse (request,127);// request not supported
				return;
			}
		case 192:
			{
				MarkReady ();
			}
			break;
		}
		var routine = request [1];
		var b = request [2];
		if (routine != 7)
		{
			throw new SettingsDataException (request);
		}
		// Sub-function 0 records the start time. Sub-function 1 reports 1 until more than 5000 ms
		// have passed, then 2: for example, 3000 ms gives 1 and 6000 ms gives 2.
		if (b == 0)
		{
			routineStartTime = System.DateTime.Now;

			SendResponse (request, new byte[]{ routine, 1 });
			return;
		}
		if (b == 1)
		{
			var now = System.DateTime.Now;
			var totalms = now.Subtract (routineStartTime).TotalMilliseconds;
			bool timedOut = totalms > StatusTimeoutMs;

			var v = (byte)(timedOut ? 2 : 1);

			SendResponse (request, new byte[]{ routine, v });
			return;
		}
		throw new SettingsDataException (request);
	}

	private void HandleWriteLocalIdentifier(byte[] request){
		switch (RecentStatus)
		{
		default:
			{
				SendNegativeResponse (request,127);// request not supported
				return;
			}
		case 192:
			{
				MarkReady ();
			}
			break;
		}
		var id = request [1];
		// Id 7 is acknowledged without storing anything. Ids 33 to 36 store request[2] into slot
		// id minus 33.
		if (id == 7)
		{
			SendResponse (request, new byte[]{ id });
			return;
		}
		switch (id)
		{
		case 33:
			localIdentifierValues [0] = request [2];
			SendResponse (request, new byte[]{ id });
			break;
		case 34:
			localIdentifierValues [1] = request [2];
			SendResponse (request, new byte[]{ id });
			break;
		case 35:
			localIdentifierValues [2] = request [2];
			SendResponse (request, new byte[]{ id });
			break;
		case 36:
			localIdentifierValues [3] = request [2];
			SendResponse (request, new byte[]{ id });
			break;
		default:
			throw new SettingsDataException (request);
		}
	}
	/// <summary>
	/// Holds the four values written by ids 33 to 36 and returned by a read of id 15. Each starts
	/// at 8.
	/// </summary>
	byte[] localIdentifierValues = new byte[]{ 8, (byte)8,(byte)8,(byte)8 };
	private byte[] ReadLocalData(byte id){
		// Waits 20 ms and refreshes parameters before reading. The result is copied after a
		// leading 1 into a 202-byte buffer.
		System.Threading.Thread.Sleep (20);
		RefreshParameters ();
		var values = ReadParameter (ParameterNames.NameFor513, id, 2);
		var data = new byte[202];
		data [0] = 1;
		values.CopyTo (data, 1);
		return data;
	}
}

internal class ExtendedProtocolHandler : MessageProcessor
{
	public override void ProcessMessage (byte[] message)
	{
		if (message [0] == 20)
		{
			{
				// Service 20 clears the fixed group 0xFF00 whatever the request carries.
				ClearDiagnosticGroup(message, (ushort)0xFF00);
				return;
			}
		} else{ if (message [0] == 23)
			{ 
				{
					HandleReadDtcStatus(message);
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
							HandleTesterPresent(message);
							return;
						}
					}
				}
			}
		}
		base.ProcessMessage (message);
	}
	/// <summary>
	/// This start time is separate from SessionProtocolHandler's. It also starts at MinValue, so an
	/// early status query lands on the last table entry.
	/// </summary>
	System.DateTime routineStartTime = System.DateTime.MinValue;
	private void HandleRoutineControl(byte[] request){
		var req = request [1];
		var b = request [2];
		if (req != 1)
		{
			throw new SettingsDataException (request);
		}
		if (b == 0)
		{
			routineStartTime = System.DateTime.Now;

			SendResponse (request, new byte[]{ req, 0x01 });//ready
			return;
		}
		if (b == 1)
		{
			var elapsed = System.DateTime.Now.Subtract (routineStartTime);
			// The cast applies before the division, so whole seconds are capped at 12 and divided
			// by 3. For example, 7.5 s gives 7 / 3 = 2, which selects 0xC0, and 12 s or more gives
			// 4, which selects 0xF0.
			int count = (int)Math.Min (elapsed.TotalSeconds, 12) / 3;
			if (count > 4)
			{
				count = 4;
			}
			// Each step sets one more high bit, from 0x00 to 0xF0.
			byte[] data_buffer = new byte[] { 0x00, 0x80, 0xC0, 0xE0, 0xF0 };
			var channel_data = data_buffer [count];
			SendResponse (request, new byte[]{ req,0x01,channel_data });
			return;
		}
		throw new SettingsDataException (request);
	}
}
