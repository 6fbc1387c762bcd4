/*
 * Emulates replies for one channel. TryRead succeeds with two zero bytes only when command and
 * subcommand are both 0x19. HandleResponse answers payload bytes 0x14, 0x3E and 0x82 with an empty
 * frame and passes others to the base class.
 */
namespace DrareTo.Droid
{
	class FrameHandler : EcuProtocol
	{
		public override bool TryRead(int command, int subCommand, out byte high, out byte low)
		{
			switch (command)
			{
				case 0x19:
					{
						switch (subCommand)
						{
							case 0x19:
								{
									high = 0x00;
									low = 0x00;
									return true;
								}
						}
					}
					break;
			}

			// Failing reads still assign zeros, because C# requires out parameters to be set on
			// every path.
			high = 0x00;
			low = 0x00;
			return false;
		}

		public override void HandleResponse(Packet header)
		{
			switch (header.Payload[0])
			{
				
				case 0x14:
					{
						SendFrameWithData(header, new byte[0]);
						return;
					}
				case 0x3E:
					{
						SendFrameWithData(header, new byte[0]);
						return;
					}
				case 0x82:
					{
						SendFrameWithData(header, new byte[0]);
						return;
					}
			}
			base.HandleResponse(header);
		}
	}
}
