/// <summary>
/// Sets up the base transfer protocol with fixed address values: offset 1, first address 2047 and
/// last address 1512. It offers one entry as its allowed read method.
/// </summary>
class AlternateEcuProfile : TransferProtocol
{
	protected override int AddressOffset
	{
		get
		{
			return 1;
		}
	}
	protected override uint FirstAddress
	{
		get
		{
			return 2047;
		}
	}
	protected override uint LastAddress
	{
		get
		{
			return 1512;
		}
	}

	public override string[] AllowedReadMethods
	{
		get
		{
			return SupportedEcus;
		}
	}

	readonly string[] SupportedEcus = new string[]
	{
		ErrorMessages.Message21248
	};

	public AlternateEcuProfile(Message comm_manager)
		: base(comm_manager)
	{
	}
}
