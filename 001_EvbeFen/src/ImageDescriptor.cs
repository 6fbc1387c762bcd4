/// <summary>
/// What was read from a module's ROM image.
/// </summary>
internal class ImageDescriptor
{
    public static readonly ImageDescriptor Empty = new ImageDescriptor();
}
