internal sealed class Fnv1aHasher
{
    /// <summary>
    /// A null string gives 0, unlike an empty string, which gives the offset basis; each 16-bit
    /// char is mixed in whole.
    /// </summary>
    internal static uint ComputeHash(string value)
    {
        uint hash = 0;

        if (value != null)
        {
            hash = 2166136261u;

            for (int i = 0; i < value.Length; i++)
            {
                hash = (value[i] ^ hash) * 16777619u;
            }
        }

        return hash;
    }
}
