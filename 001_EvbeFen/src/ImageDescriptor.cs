using System;

/// <summary>
/// What was read from a module's ROM image.
/// </summary>
internal class ImageDescriptor
{
    public static readonly ImageDescriptor Empty = new ImageDescriptor();

    public string Name { get; set; }
    public bool IsCompressed { get; set; }
    public int Size { get; set; }
    public byte[] Data { get; set; }
    public ImageHeader Header { get; set; }

    /// <summary>
    /// The header of the image: null when the image has none.
    /// </summary>
    public class ImageHeader
    {
        public uint Checksum { get; set; }
        public DateTime Timestamp { get; set; }
        public int Version { get; set; }
        public string Label { get; set; }
    }
}
