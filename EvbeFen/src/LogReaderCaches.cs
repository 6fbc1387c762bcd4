/*
 * Two subclasses that only configure inherited readers. ReversedCache switches on the probing path
 * of ReversedlessCache and narrows its read methods, while MaskedCache gives TransferProtocol
 * fixed address bounds and a single read method.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class ReversedCache : ReversedlessCache
{
    public override string[] AllowedReadMethods => allowedReadMethods;

    protected override bool IsAlternate => true;

    private readonly string[] allowedReadMethods = new string[1] { ErrorMessages.Message8706 };

    public ReversedCache(Message message)
        : base(message)
    {
    }
}
internal class MaskedCache : TransferProtocol
{
    public override string[] AllowedReadMethods => allowedReadMethods;

    protected override uint FirstAddress => 2046u;

    protected override uint LastAddress => 1696u;

    private readonly string[] allowedReadMethods = new string[1] { ErrorMessages.Message29440 };

    public MaskedCache(Message message)
        : base(message)
    {
    }
}
