/// <summary>
/// Branches on data's first byte: 20 calls HandleBlockRequest, 62 calls SendEmpty, and other values
/// are ignored.
/// </summary>
internal class StateMachineDecoder : MessageHandlerBase
{
	public StateMachineDecoder()
	{
	}

	public override void Decode(byte[] data)
	{
		byte messageType = data[0];
		if (messageType == 20)
		{
			HandleBlockRequest(data);
		}
		else if (messageType == 62)
		{
			SendEmpty(data);
		}
	}
}
