namespace EvbeFen;

/// <summary>
/// A fix-up run over a ROM image in memory before it is written (a block checksum table, a
/// section's sums).
/// </summary>
internal abstract class BufferProcessor {
    /// <summary>
    /// Patches the image in place.
    /// </summary>
    public abstract void ApplyPatch(SegmentedMemory memory);
}
