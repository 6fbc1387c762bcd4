using System;

internal static class ArrayExtensions
{
    /// <summary>
    /// Returns a copy without the first count items. For example, a length-5 array with count 2
    /// gives items 2 to 4. A count equal to Length gives an empty array, and a negative count is
    /// rejected by Slice.
    /// </summary>
    public static T[] SkipFirst<T>(this T[] array, int count)
    {
        if (count > array.Length)
        {
            throw new ArgumentOutOfRangeException();
        }
        // The remaining length is always non-negative here, because count was checked against
        // Length above.
        return Slice<T>(array, count, (array.Length - count));
    }

    public static T[] Slice<T>(this T[] array, int start, int length)
    {
        // The end is exclusive, so start + length may equal Length. For example, start 3 and
        // length 2 on 5 items is accepted.
        if (start < 0 || ((start + length) > array.Length))
        {
            throw new ArgumentOutOfRangeException();
        }
        T[] result = new T[length];
        Array.Copy(array, start, result, 0, length);
        return result;
    }

    public static T[] DeepClone<T>(this T[] array)
    {
        if (!((array is ICloneable) != false))
        {
            throw new Exception("Type param is not clonable");
        }
        T[] result = new T[array.Length];
        int index = 0;
        while ((index < array.Length))
        {
            result[index] = (T)((ICloneable)(array[index])).Clone();
            index++;
        }
        return result;
    }

    /// <summary>
    /// Sets items start to start + count - 1 and leaves the rest untouched. A count of 0 changes
    /// nothing, even when start equals Length.
    /// </summary>
    public static void FillRange<T>(this T[] array, T value, int start, int count)
    {
        if ((start < 0) || (start > array.Length))
        {
            throw new ArgumentOutOfRangeException("Please provide numbers that are in the range of the array");
        }
        if ((count < 0) || (count > array.Length))
        {
            throw new ArgumentOutOfRangeException("Please provide numbers that aren't negative or out of size");
        }
        // The two bounds above pass on their own. For example, start 4 and count 4 on 5 items
        // would still run past the end.
        if (((start + count) > array.Length))
        {
            throw new ArgumentOutOfRangeException("Please provide numbers that aren't negative or out of size");
        }
        int end = (start + count);
        int index = start;
        while (((index < end)))
        {
            array[index] = value;
            index++;
        }
    }

    /// <summary>
    /// A start greater than Length makes the count negative, and FillRange then throws.
    /// </summary>
    public static void FillFrom<T>(this T[] array, T value, int start)
    {
        array.FillRange<T>(value, start, (array.Length - start));
    }

    public static void FillAll<T>(this T[] array, T value)
    {
        // Starting at 0 covers the whole array, and an empty array is left as is.
        array.FillFrom<T>(value, 0);
    }

    public static bool ContainsByte(this byte[] bytes, byte value)
    {
        int index = 0;
        byte[] data = bytes;
        while (((index < data.Length)))
        {
            if ((data[index] != value))
            {
                return false;
            }
            index++;
        }
        return true;
    }
}
