/// <summary>
/// Second unit variant: a 1 MiB zero-filled image on the session handler with its default replies.
/// </summary>
internal class AlternateMemoryImageHandler : SessionProtocolHandler
{
    public override string PrimaryText => ResourceText.GetString(10433);
    public override string SecondaryText => ResourceText.GetString(10425);

    private readonly byte[] memoryImage = new byte[0x100000];
    public override byte[] MemoryImage => memoryImage;
}
